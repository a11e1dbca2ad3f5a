/*
 * Event hooks for the network, security and image pages of the configuration UI, each reached
 * through a hashed method name under a region path. They read device and system values (Get,
 * GetSysVal, GetByte, GetInt) and then enable, lock, hide or relabel controls, build value maps,
 * or ask for confirmation before saving, reloading or sending commands. The ambient CID and Value
 * members identify the control being handled. Some hooks call others by name through ExecMethod,
 * so their order matters: for example, the AGC hook refreshes the shutter value maps before it
 * sets which shutter controls are enabled.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{

#region HK
#region HK/PAGE
	#region HK/PAGE/NETWORK
	#region HK/PAGE/NETWORK/BICOM
#region HK/PAGE/NETWORK/BICOM/SuperiorMasterIP
#region HK/PAGE/NETWORK/BICOM/SuperiorMasterIP/OnValuesReceived
		/// <summary>
		/// With one device selected, the control shows that device's MAC system value; with several
		/// selected, it is marked as holding differing values.
		/// </summary>
		private void HK_9D5025A63797CC5FF90E9EFBE609D1B701943D0F__OnValuesReceived()
		{
			if (ConvertToBool(GetSysVal("$onedeviceselected")))
				Set(GetSysVal("$device_mac"), this.CID);
			else
				SetMultipleValue(this.CID);
		}
#endregion HK/PAGE/NETWORK/BICOM/SuperiorMasterIP/OnValuesReceived
		#region HK/PAGE/NETWORK/BICOM/SuperiorMasterIP/OnValuesReceiveError
		/// <summary>
		/// Does the same as the values-received hook, so the field is still filled when reading
		/// from the device fails.
		/// </summary>
		private void HK_2675986483C9B36B506720EED3C2721808FEB00F__OnValuesReceiveError()
		{
			if (ConvertToBool(GetSysVal("$onedeviceselected")))
				Set(GetSysVal("$device_mac"), this.CID);
			else
				SetMultipleValue(this.CID);
		}
	#endregion HK/PAGE/NETWORK/BICOM/SuperiorMasterIP/OnValuesReceiveError
		#endregion HK/PAGE/NETWORK/BICOM/SuperiorMasterIP

		#endregion HK/PAGE/NETWORK/BICOM
	#endregion HK/PAGE/NETWORK

	#region HK/PAGE/SECURITY
#region HK/PAGE/SECURITY/GENERAL
	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX4
	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX4/Enabled
	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX4/Enabled/OnValuesReceived
		/// <summary>
		/// Only devices with the DEC platform are affected. There, Authentication stays locked with
		/// an explanatory message until the extended configuration mode system value is true. On
		/// other platforms nothing is locked.
		/// </summary>
		private void HK_FE8D6DD3899BFBED515041C5325A58EB5219FDB7__OnValuesReceived()
		{
			if (ContainsDevicePlatform("DEC"))
			{
				if (!GetSysValBool("$ExtendedConfigurationMode"))
				{
					Lock(true, tr("Enable \"Extended (Security) configuration mode\" to configure this settings"), "Authentication");
				}
			}
		}
#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX4/Enabled/OnValuesReceived

		#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX4/Enabled
#region HK/PAGE/SECURITY/GENERAL/GROUPBOX4/CERTIFICATES_LINKLABEL
#region HK/PAGE/SECURITY/GENERAL/GROUPBOX4/CERTIFICATES_LINKLABEL/OnGuiAction
		private void HK_9088767829F51A22BBBCBD4977DEAB19A520522C__OnGuiAction()
		{
			SelectPage("Certificates");
		}
#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX4/CERTIFICATES_LINKLABEL/OnGuiAction
		#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX4/CERTIFICATES_LINKLABEL
	#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX4

	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX3
	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX3/Port
	#region HK/PAGE/SECURITY/GENERAL/GROUPBOX3/Port/OnValuesReceived
		/// <summary>
		/// Does nothing unless the $fw_version_be(552) system value is true. It then gathers three
		/// signals: bit 0 of byte 23 of the application option array, the NTCIP capability flag
		/// (read only when $fw_version_be(590) is true), and device type 149, which counts as
		/// supported. Port and Address are disabled only when all three signals are false, and the
		/// capability flag is checked directly again so firmware below 590 still honours it.
		/// Example: bit 0 clear, no capability, type not 149 gives both fields disabled.
		/// </summary>
		private void HK_513D57B73D2CC222AA1A9B436D371B580925C0CA__OnValuesReceived()
		{
			byte AppOptByte = 0;
			bool NTCIP_Supported = false;
			bool NTCIP_Enabled = false;
			bool isFirmwareCandidate = ConvertToBool(GetSysVal("$fw_version_be(552)"));
			if(isFirmwareCandidate)
			{
				AppOptByte = GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION", 23);
				NTCIP_Enabled = BitSet(AppOptByte, 0);
				if(GetSysValBool("$fw_version_be(590)"))
				{
					NTCIP_Supported = ConvertToBool(GetSysVal("$DevCap.NTCIP"));
				}
				if(ContainsDeviceTypeID(149))
				{
					NTCIP_Supported = true;
				}
				if(!NTCIP_Enabled && !NTCIP_Supported && !ConvertToBool(GetSysVal("$DevCap.NTCIP")))
				{
					Enable(false, "Port", "Address");
				}
			}
		}
#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX3/Port/OnValuesReceived
		#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX3/Port
#region HK/PAGE/SECURITY/GENERAL/GROUPBOX3/CID_MEMORYUSAGE
#region HK/PAGE/SECURITY/GENERAL/GROUPBOX3/CID_MEMORYUSAGE/Settings/mem_Max/OnValuesReceived
		private void HK_887E5EDC1D8CCA7EC53EC4DEEB4D2EC205917112__OnValuesReceived()
		{
			// The warning appears only when the value is exactly 0.0. Any nonzero reading, however
			// small, shows no warning.
			if (GetDouble("Allocated") == 0.0) 
				SetWarningMessage(tr("Possibly not supported"), "Allocated");
		}
	#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX3/CID_MEMORYUSAGE/Settings/mem_Max/OnValuesReceived
		#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX3/CID_MEMORYUSAGE
	#endregion HK/PAGE/SECURITY/GENERAL/GROUPBOX3
#endregion HK/PAGE/SECURITY/GENERAL

	#region HK/PAGE/SECURITY/NETWORKACCESS
		#region HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING
#region HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING/EnableIPFilter
#region HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING/EnableIPFilter/OnSave
		private void HK_89271C6DC8C0158636FFE5C9FA77641B418B3147__OnSave()
		{
			// On Cancel the save is aborted, so the filter settings are not written. On OK the
			// save continues unchanged.
			if(ShowDialog("MessageBox", tr("Note:\n\nNo IPv4 addresses other than the defined and no IPv6 addresses may connect to this device. Double-check the entries and click 'OK' if you want to set these addresses."), tr("Warning"), "OKCancel", "Warning") == System.Windows.Forms.DialogResult.Cancel)
			    Abort("SAVE");
				}
#endregion HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING/EnableIPFilter/OnSave
		#endregion HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING/EnableIPFilter
		#endregion HK/PAGE/SECURITY/NETWORKACCESS/ADDRESSFILTERING
	#endregion HK/PAGE/SECURITY/NETWORKACCESS
	#region HK/PAGE/SECURITY/ENCRYPTION
	#region HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION
#region HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSet
#region HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSet/OnValuesReceived
		/// <summary>
		/// The branches are tried in order. The RCP UDP payload encryption capability enables both
		/// controls. Otherwise a true MultipleBits result on bit 2 of the option byte disables
		/// them, and only after that is bit 2 itself tested. A status other than Ok always disables
		/// both controls.
		/// </summary>
		private void HK_4272CD16F715D9932D615D7A9E963D4BC0621EBD__OnValuesReceived(ConfigXmlLibBase.Status status)
		{
			if (status == ConfigXmlLibBase.Status.Ok)
			{
				if(GetSysValBool("$DevCap.RcpUdpPayloadEncryption"))
				{
					Enable(true, "Enabled", "AutoKeyInterchange");
				}
				else if(MultipleBits("CONF_APP_OPTION", -1, 2, 1))
				{
					Enable(false, "Enabled", "AutoKeyInterchange");
				}
				else if(BitSet(GetByte("CONF_APP_OPTION", -1), 2))
				{
					Enable(true, "Enabled", "AutoKeyInterchange");
				}
				else 
				{
					Enable(false, "Enabled", "AutoKeyInterchange");
				}
			}
			else
			{
				Enable(false, "Enabled", "AutoKeyInterchange");
			}
		}
	#endregion HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSet/OnValuesReceived
#endregion HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSet
#region HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSetTrigger
#region HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSetTrigger/OnGuiAction
		private void HK_E443364A5121182AD2E7242693901835C1C8AF58__OnGuiAction()
		{
			// Turning encryption on turns automatic key interchange on with it and enables the set
			// button, with no confirmation.
			if(ConvertToBool(Get("Enabled")))
			{
				Set(true, "AutoKeyInterchange");
				Enable(true, "$buttonset");
			}
			else
			{// disable encryption
				// Turning encryption off needs a Yes. Otherwise the page is reloaded so the
				// checkbox returns to the device value and nothing is changed.
				if(ShowDialog("MessageBox", tr("All keys which are currently saved in the device will be deleted if encryption is turned off. Do you want to turn off encryption now?"), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.No)
					Reload("PAGE");		// set back checkbox to status of device (on)
				else
				{
					Set(false, "AutoKeyInterchange");
					Enable(true, "$buttonset");
				}
			}
		}
#endregion HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSetTrigger/OnGuiAction
#endregion HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION/RCPEncryptionSetTrigger
		#endregion HK/PAGE/SECURITY/ENCRYPTION/ENCRYPTION
	#endregion HK/PAGE/SECURITY/ENCRYPTION

	#region HK/PAGE/SECURITY/ACCESSPROTECTION
	#region HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection
	#region HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection/OnSave
		/// <summary>
		/// Answering No clears the changed flags of Enable and Password before aborting, so these
		/// edits are not left pending for a later save.
		/// </summary>
		private void HK_D98CFABD794C4F56814C5C142C9EC2E348086904__OnSave()
		{
			if(ShowDialog("MessageBox", tr("To change this setting the device must be rebooted. Do you want to change the setting and reboot the device now?"), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.No)
			{
				SetChanged(false, "Enable", "Password");
				Abort("SAVE");
			}
				}
	#endregion HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection/OnSave
#region HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection/OnValuesSaved
		/// <summary>
		/// Any status except a communication error reboots the device, including Ok and other
		/// non-communication failures. This matches the reboot the save dialog warned about.
		/// </summary>
		private void HK_AE66675A22212BD5508CC977B45E6F2F2650E434__OnValuesSaved(ConfigXmlLibBase.Status status)
				{
			if (status != ConfigXmlLibBase.Status.CommunicationError)
			{
				ResetDevice(0);
					}
				}
#endregion HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection/OnValuesSaved
		#endregion HK/PAGE/SECURITY/ACCESSPROTECTION/EnableAccessProtection
	#endregion HK/PAGE/SECURITY/ACCESSPROTECTION
#region HK/PAGE/SECURITY/INSTALLATIONCODE
#region HK/PAGE/SECURITY/INSTALLATIONCODE/InstallationCode
#region HK/PAGE/SECURITY/INSTALLATIONCODE/InstallationCode/OnValuesReceivedCtrl
		private void HK_48B9188E0AF451BDDB32BF26601C2E50F19FD68F__OnValuesReceivedCtrl()
		{
			// The copy button is enabled only when a single installation code is shown, not a
			// multiple-value placeholder.
			Enable(!MultipleValue(this.CID), "CopyInstCode");
				}
#endregion HK/PAGE/SECURITY/INSTALLATIONCODE/InstallationCode/OnValuesReceivedCtrl
		#endregion HK/PAGE/SECURITY/INSTALLATIONCODE/InstallationCode
#region HK/PAGE/SECURITY/INSTALLATIONCODE/CopyInstCode
#region HK/PAGE/SECURITY/INSTALLATIONCODE/CopyInstCode/OnGuiAction
		private void HK_A6D25B096EAC67253FE22F1B34E42F975650D7BC__OnGuiAction()
			{
			string InstallationCode = Get("InstallationCode");
			// A null or empty code leaves the clipboard untouched.
			if (!string.IsNullOrEmpty(InstallationCode)) System.Windows.Forms.Clipboard.SetText(InstallationCode);
		}
#endregion HK/PAGE/SECURITY/INSTALLATIONCODE/CopyInstCode/OnGuiAction
#endregion HK/PAGE/SECURITY/INSTALLATIONCODE/CopyInstCode
		#endregion HK/PAGE/SECURITY/INSTALLATIONCODE

#region HK/PAGE/SECURITY/ACCESSMANAGEMENT
#region HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection
#region HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection/OnValuesReceived
		/// <summary>
		/// The password policy checkbox follows the enforcement setting, and only if that node
		/// exists on the page.
		/// </summary>
		private void HK_BB42136308C26B3962DBE025D94D2D092A74E95F__OnValuesReceived()
		{
			string[] nodes = { "EnforcePasswordPolicy" };
			if (Exists(nodes))
				Enable(GetBool("EnforceAccessProtection"), nodes);
		}
	#endregion HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection/OnValuesReceived
#region HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection/OnGuiAction
		private void HK_AB7BB4C7D164A5D41517C5DBF9CE09E405E4C13A__OnGuiAction()
		{
			if (!GetBool("EnforceAccessProtection"))
			{
				// Only clearing the checkbox asks for acknowledgement. Setting it goes straight
				// on.
				if (ShowDialog("MessageBox", tr("Removing password enforcement significantly lowers the security barrier of your system. Please acknowledge that you are aware of the risk and consequences as well as potential vulnerabilities."), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.No)
				{
					Reload("PAGE");		// set back checkbox to current status of device (disabled)
					// Returning here keeps the set button and the policy node unchanged after the
					// page reload.
					return;
				}
			}

			Enable(true, "$buttonset");

			string[] nodes = { "EnforcePasswordPolicy" };
			if (Exists(nodes))
			{
				// The Compatibility hook is run first. The policy node is then set to the inverse
				// of the enforcement checkbox: enforcement on gives policy false.
				ExecMethod("../Compatibility", "OnValuesReceived");
				Set(!GetBool("EnforceAccessProtection"), nodes);
			}

		}
#endregion HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection/OnGuiAction
		#endregion HK/PAGE/SECURITY/ACCESSMANAGEMENT/EnforceAccessProtection
		#endregion HK/PAGE/SECURITY/ACCESSMANAGEMENT

#region HK/PAGE/SECURITY/MEMORYMANAGEMENT
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings/OnValuesReceived
		private void HK_0E7C5370E7CFB74939FD19A3C8C248B59F398860__OnValuesReceived()
		{
			// Tooltips for both memory management buttons are filled from the tooltip helper
			// methods each time values arrive.
			SetAttribute(this.GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
			SetAttribute(this.GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");
		}
#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings/OnValuesReceived
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings/OnGuiAction
		private void HK_C9C520D7254BE21CA0090CFA32F6E7ABE7407BE3__OnGuiAction()
		{
			if(ShowDialog("MessageBox", tr("Reset all settings?"), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.Yes)
			{
				// The reset command sent depends on whether FwVersionBE(1808) is true. Either
				// command is sent only after a Yes answer.
				if (FwVersionBE(1808))
				{
					Send("bicom:0002017082a");
				}
				else
				{
					Send("bicom:000201B080a 070128");
				}
			}
		}
#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings/OnGuiAction
		#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/RestoreSettings

#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/ClearMemory
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/ClearMemory/OnGuiAction
		private void HK_9A44B30F4156FBE106620BD3E15CB07614226F35__OnGuiAction()
		{
			if(ShowDialog("MessageBox", tr("Clear all memory?"), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.Yes)
			{
				// Sent only after the user confirms with Yes. A No answer sends nothing.
				Send("bicom:000201B080a 077403");
			}
		}
	#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/ClearMemory/OnGuiAction
		#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/ClearMemory
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/PixelCounter
#region HK/PAGE/SECURITY/MEMORYMANAGEMENT/PixelCounter/OnGuiAction
		private void HK_AD7692B31A64C7A893A544BC7905980A360BD031__OnGuiAction()
		{
			string PixelCounterPageSpec = "pixelcount.htm";
			// Firmware at or above version 00000780 opens the settings page anchor instead of the
			// older standalone page. Either path is opened relative to the device HTTP URL.
			if (IsFirmwareVersion(">=", "00000780"))
			{
				PixelCounterPageSpec = "Settings.html#pixel_counter";
			}
			OpenInBrowser(GetSysVal("$device_http_url"), PixelCounterPageSpec);
		}
#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/PixelCounter/OnGuiAction
#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT/PixelCounter
	#endregion HK/PAGE/SECURITY/MEMORYMANAGEMENT
	#endregion HK/PAGE/SECURITY

	#region HK/PAGE/IMAGE
#region HK/PAGE/IMAGE/FrequencyCompensation/OnValuesReceived
		private void HK_0C7027089324FC5EFB21C83B30BB78B2353DAA34__OnValuesReceived()
		{
			// Derives the combined Mode from two device values. If BANDING_MODE differs across
			// devices, Mode is multiple. If BANDING_MODE is 0, Mode takes the mains frequency
			// value, or becomes multiple if that differs. Any other banding mode gives 2. Example:
			// BANDING_MODE 1 gives Mode 2.
			if (MultipleValue("BANDING_MODE"))
				SetMultipleValue("FrequencyCompensation/Mode");
			else if ((GetInt("BANDING_MODE")==0))
				if (MultipleValue("MAINS_FREQUENCY")) 
					SetMultipleValue("FrequencyCompensation/Mode");
				else Set(Get("MAINS_FREQUENCY"), "FrequencyCompensation/Mode");
			else 
				Set(2, "FrequencyCompensation/Mode");

			// Re-runs the exposure and day/night hooks so their dependent controls match the
			// freshly received values.
			ExecMethod("", "OnExposureChanged");
			ExecMethod("OnDayNightModeChanged");

			// PIrisMode 0 enables the F-stop and 1 enables iris priority. Any other mode disables
			// both, and controls not loaded are skipped.
			if (IsLoaded("PIrisFStop"))
				Enable(GetInt("PIrisMode") == 0, "PIrisFStop");
			if (IsLoaded("IrisPriority"))
				Enable(GetInt("PIrisMode") == 1, "IrisPriority");
	}
#endregion HK/PAGE/IMAGE/FrequencyCompensation/OnValuesReceived
#region HK/PAGE/IMAGE/OnExposureChanged
		private void HK_A8AEAFAE969173A832728998AA754624CF42A428__OnExposureChanged()
		{
			bool ManualMode = GetInt("Mode") == 0;
		}
#endregion HK/PAGE/IMAGE/OnExposureChanged
#region HK/PAGE/IMAGE/OnDayNightModeChanged
		private void HK_1BC96B7FDAE44DE296EA1DF64D90FB9FD3387313__OnDayNightModeChanged()
		{
			// Pages without a day/night mode node are skipped entirely.
			if (!Exists("DayNight/Mode"))
				return;
			// Both thresholds are editable only in mode 2. In any other mode they are disabled.
			bool ThresholdsEnabled = GetInt("DayNight/Mode") == 2;
			if (Exists("DayNight/Threshold"))
				Enable(ThresholdsEnabled, "DayNight/Threshold");
			if (Exists("DayNight/SwitchBackThreshold"))
				Enable(ThresholdsEnabled, "DayNight/SwitchBackThreshold");
		}
#endregion HK/PAGE/IMAGE/OnDayNightModeChanged
#region HK/PAGE/IMAGE/FrequencyCompensation/OnGuiAction
		private void HK_A8B6CA293CC07CCAA66854936774B639497BB2E3__OnGuiAction()
		{
			// Inverse of the values-received mapping. Mode "2" sets BANDING_MODE to 1 and leaves
			// the mains frequency as it is. Any other mode sets BANDING_MODE to 0 and copies the
			// mode into MAINS_FREQUENCY. Example: "50" gives banding 0 and mains frequency "50".
			string Mode = Get(this.CID);
			if (Mode == "2")
				Set(1, "BANDING_MODE");
			else
			{
				Set(0, "BANDING_MODE");
				Set(Mode, "MAINS_FREQUENCY");
			}
			// Both nodes are saved at once, then the page reloads so the combined Mode is derived
			// again from the device.
			Save("MAINS_FREQUENCY", "BANDING_MODE");
			Reload("");
		}
#endregion HK/PAGE/IMAGE/FrequencyCompensation/OnGuiAction
#region HK/PAGE/IMAGE/ExposureMode/OnGuiAction
		private void HK_9E50FA4F2C9AFAB1513788DEF6BACDBE0C2DDC74__OnGuiAction()
		{
			ExecMethod("", "OnExposureChanged");
		}
#endregion HK/PAGE/IMAGE/ExposureMode/OnGuiAction
#region HK/PAGE/IMAGE/DayNightMode/OnGuiAction
		private void HK_0B0B501664711CE81DE366D4F59EFF2398477021__OnGuiAction()
		{
			// The threshold controls are updated before the save, and the reload afterwards shows
			// the values the device stored.
			ExecMethod("", "OnDayNightModeChanged");
			Save(this.CID);
			Reload("");
		}
#endregion HK/PAGE/IMAGE/DayNightMode/OnGuiAction
#region HK/PAGE/IMAGE/HighDynamicRange/OnValuesReceived
		private void HK_7A2531E033C34B2974956868E12B5C2C890E5331__OnValuesReceived()
		{
			// For product ID 89 the Defog mode control is relabelled, and only when that node
			// exists.
			SetValueMap(GetValueMap("HighDynamicRange"), "HighDynamicRange");
			if (Exists("Defog/Mode") && ContainsProductID(89))
				SetLabel("Defog", "Defog/Mode");
		}
#endregion HK/PAGE/IMAGE/HighDynamicRange/OnValuesReceived
#region HK/PAGE/IMAGE/ActiveProfile/OnValuesReceived
		private void HK_20267BD27B987E36A5DAFBCDA00B7BABB31E5716__OnValuesReceived()
		{
			// A device-reported profile map takes precedence. The built-in lists are used only
			// when it is null or empty.
			string Profiles = GetValueMap("BiComDeviceCapabilities.PictureProfiles");
			if (string.IsNullOrEmpty(Profiles))
			{
				// These device types list General instead of Outdoor as profile 1 and always
				// include Illuminator.
				if (ContainsDeviceTypeID(158, 153, 150, 156, 157))
					Profiles = tr("1=General|2=Motion|3=Low light|4=Indoor|5=Vibrant|6=Illuminator");
				else
				{
					Profiles = tr("1=Outdoor|2=Motion|3=Low light|4=Indoor|5=Vibrant");
					// Other devices get Illuminator only on firmware 00000611 or later and when
					// they are not device type 72. Example: type 72 on newer firmware keeps five
					// profiles.
					if (IsFirmwareVersion(">=", "00000611") && !ContainsDeviceTypeID(72))
						Profiles = Profiles + "|" + tr("6=Illuminator");
				}
			}
			SetValueMap(Profiles, "ActiveProfile");
		}
#endregion HK/PAGE/IMAGE/ActiveProfile/OnValuesReceived
#region HK/PAGE/IMAGE/WhiteBalance/OnValuesReceived
		private void HK_D0E0CA1B6BFD626337EBE8DCB51A508CC186ADFD__OnValuesReceived()
		{
			// Differing modes across devices become -1, which keeps all four flags false, so the
			// gain and sodium controls are disabled and hidden.
			int Mode = MultipleValue("WhiteBalance/Mode") ? -1 : GetInt("WhiteBalance/Mode");
			bool ManualGainEnabled = false;
			bool ManualGainVisible = false;
			bool ManualSodiumLevelEnabled = false;
			bool SodiumLevelVisible = false;
			switch (Mode)
			{
				case -1:
					break;
				// Mode 5 is the only case where the R/B gains are editable.
				case 5:
					ManualGainEnabled = true;
					ManualGainVisible = true;
					break;
				// Mode 7 shows the sodium levels read-only. Mode 8 shows them editable. Both hide
				// the gains.
				case 7:
					ManualGainVisible = false;
					SodiumLevelVisible = true;
					break;
				case 8:
					ManualGainVisible = false;
					ManualSodiumLevelEnabled = true;
					SodiumLevelVisible = true;
					break;
				// Any other mode shows the gains read-only. Example: mode 0 gives visible but
				// disabled R/B gains and hidden sodium levels.
				default:
					ManualGainVisible = true;
					break;
			}

			Enable(ManualGainEnabled, "WhiteBalance/RGain", "WhiteBalance/BGain");
			Visible(ManualGainVisible, "WhiteBalance/RGain", "WhiteBalance/BGain");


			Enable(ManualSodiumLevelEnabled, "WBSodiumRedLevel", "WBSodiumBlueLevel");
			Visible(SodiumLevelVisible, "WBSodiumRedLevel", "WBSodiumBlueLevel");

			// The hue range map is applied only when a Hue control exists.
			if(Exists("Hue"))
				SetValueMap(GetValueMap("ColorHueRange"), "Hue");
		}
	#endregion HK/PAGE/IMAGE/WhiteBalance/OnValuesReceived
#region HK/PAGE/IMAGE/WhiteBalance/OnValuesReceivedCtrl
		private void HK_713C1FEB45B3D96665B048C48B895F6FAD872C2A__OnValuesReceivedCtrl()
					{
			// The mode list is replaced only when the device reports a positive white balance mode
			// capability. Otherwise the existing map stays.
			if (GetSysValInt("$DevCap.BiComDeviceCapabilities.WhiteBalanceMode") > 0)
				SetValueMap(GetWhiteBalanceModesMap(), this.CID);
		}
	#endregion HK/PAGE/IMAGE/WhiteBalance/OnValuesReceivedCtrl
#region HK/PAGE/IMAGE/AGC/OnValuesReceived
		private void HK_E0D72342D6C90C1397A0A1A708461E4CA52AB0E9__OnValuesReceived()
		{
			int AGCMode = GetInt("AGC");
			// AGC 0 means fixed gain. FixedGain is then editable while MaxGain and response speed
			// are disabled, and any other AGC value reverses this.
			Enable(AGCMode != 0, "MaxGain", "AEResponseSpeed");
			Enable(AGCMode == 0, "FixedGain");
			ExecMethod("UpdateShutterTime");	// also update shutter time as depending on agc
			ExecMethod("EnableShutterTime");
		}
		#endregion HK/PAGE/IMAGE/AGC/OnValuesReceived
#region HK/PAGE/IMAGE/EnableShutterTime
		private void HK_7D46B86558D624862B8231B1368307420CCCDFA9__EnableShutterTime()
		{
			// Manual exposure (Mode 0) allows a fixed shutter time. In automatic modes the maximum
			// exposure is editable instead.
			bool ManualMode = GetInt("Mode") == 0;
			Enable(ManualMode, "ShutterTime");
			if (Exists("MaxExposure"))
				Enable(!ManualMode, "MaxExposure");
		}
#endregion HK/PAGE/IMAGE/EnableShutterTime
#region HK/PAGE/IMAGE/UpdateShutterTime
		/// <summary>
		/// Builds the shutter value maps from the best source present. A device SpeedArray comes
		/// first. If there is none, a multiple-value base frame rate marks the controls multiple.
		/// Otherwise fixed tables are chosen by base frame rate and firmware. Each entry maps the
		/// speed to a "1/speed" label.
		/// </summary>
		private void HK_5F40CA2FB64D9359B11A25E0FEBCAB275FCEAE03__UpdateShutterTime()
		{
			string ShutterMap = string.Empty;
			string MaxExposureMap = string.Empty;

			if (Exists("DefaultAutoSpeedAV"))
			{
				ValueMapCreator DefaultAutoSpeedCreator = new ValueMapCreator();
				List<ushort> DefaultAutoSpeeds = GetUshortList(GetByteArr("DefaultAutoSpeedAV"));
				// The loop starts at index 1, so the first element of the list is not offered.
				// Example: [x, 50, 100] gives entries 1/50 and 1/100.
				for (int i = 1; i < DefaultAutoSpeeds.Count; i++)
					DefaultAutoSpeedCreator.Add("1/" + DefaultAutoSpeeds[i].ToString(), DefaultAutoSpeeds[i].ToString());
				SetValueMap(DefaultAutoSpeedCreator.Create(1), "DefaultShutterTime");
			}

			if (Exists("SpeedArray"))
			{
				if (MultipleValue("SpeedArray"))
				{
					ExecMethod("SetShutterControlsToMultiple");
				}
				else
				{
					ValueMapCreator ShutterCreator = new ValueMapCreator();
					ValueMapCreator DefaultShutterCreator = new ValueMapCreator();
					List<ushort> Speeds = GetUshortList(GetByteArr("SpeedArray"));
					// The current default shutter time is added first, so it stays selectable even
					// if the speed list lacks it.
					if (Exists("DefaultShutterTime"))
					{
						string DefaultShutterTime = Get("DefaultShutterTime");
						DefaultShutterCreator.Add("1/" + DefaultShutterTime, DefaultShutterTime);
					}
					for (int i = 0; i < Speeds.Count; i++)
					{
						ShutterCreator.Add("1/" + Speeds[i].ToString(), Speeds[i].ToString());
						// Without a separate default speed list, the default choices are drawn
						// from speeds of 50 or more, skipping duplicates. Example: speeds 25, 50,
						// 60 with current default 60 gives 1/60 then 1/50.
						if (!Exists("DefaultAutoSpeedAV"))
						{
							string Speed = Speeds[i].ToString();
							if (Speeds[i] >= 50 && !DefaultShutterCreator.KeyExists(Speed))
								DefaultShutterCreator.Add("1/" + Speed, Speed);
						}
					}

					ValueMapCreator MaxExposureCreator = new ValueMapCreator();
					List<ushort> MaxExposures = GetUshortList(GetByteArr("MaxAutoExposureArray"));
					for (int i = 0; i < MaxExposures.Count; i++)
						MaxExposureCreator.Add("1/" + MaxExposures[i].ToString(), MaxExposures[i].ToString());

					SetValueMap(ShutterCreator.Create(1), "ShutterTime");
					// The default shutter map is only overwritten here when it was not already
					// built from DefaultAutoSpeedAV above.
					if (!Exists("DefaultAutoSpeedAV"))
						SetValueMap(DefaultShutterCreator.Create(1), "DefaultShutterTime");
					SetValueMap(MaxExposureCreator.Create(1), "MaxExposure");
				}
			}
			else if (MultipleValue("CONF_VIN_BASE_FRAMERATE"))
			{
				// A base frame rate that differs across devices makes every shutter-related
				// control multiple, as far as each one exists.
				SetMultipleValue("ShutterTime");
				if (Exists("MaxExposure"))
					SetMultipleValue("MaxExposure");
				if (Exists("DefaultShutterTime"))
					SetMultipleValue("DefaultShutterTime");
			}
			else
			{
				int BaseFrameRate = GetInt("CONF_VIN_BASE_FRAMERATE");
				if (GetSysValBool("$fw_version_be(590)"))
				{
					// Rates 25000 and 50000 use the 25/50-based table. Any other rate uses the
					// 30/60-based table.
					switch (BaseFrameRate)
					{
						case 25000:
						case 50000:
							ShutterMap = tr("1=1/1|2=1/2|3=1/3|6=1/6|12=1/12|25=1/25|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
							// The maximum exposure list gains 1/25 only at 50000. Example: 25000
							// gives three entries.
							MaxExposureMap = BaseFrameRate < 50000 ? tr("3=1/3|6=1/6|12=1/12") : tr("3=1/3|6=1/6|12=1/12|25=1/25");
							break;
						default:
							ShutterMap = tr("1=1/1|2=1/2|4=1/4|8=1/8|15=1/15|30=1/30|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
							// At or above 60000 the list gains 1/30. Example: 30000 gives 1/4, 1/8
							// and 1/15.
							MaxExposureMap = BaseFrameRate < 60000 ? tr("4=1/4|8=1/8|15=1/15") : tr("4=1/4|8=1/8|15=1/15|30=1/30");
							break;
					}
					if (Exists("MaxExposure"))
						SetValueMap(MaxExposureMap, "MaxExposure");
				}
				else
				{
					// Older firmware labels the slowest keys as multiples instead of fractions and
					// leaves the maximum exposure map untouched.
					switch (BaseFrameRate)
					{
						case 25000:
						case 50000:
							ShutterMap = tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000");
							break;
						default:
							ShutterMap = tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000");
							break;
					}
				}
				// The default shutter time reuses the same table as the shutter time.
				SetValueMap(ShutterMap, "ShutterTime");
				if (Exists("DefaultShutterTime"))
					SetValueMap(ShutterMap, "DefaultShutterTime");
			}
		}
#endregion HK/PAGE/IMAGE/UpdateShutterTime
#region HK/PAGE/IMAGE/FixedGain/OnValuesReceived
		private void HK_17F2C976210FA40954CC68700FA82FDB1B694317__OnValuesReceived()
		{
			// The gain list is read from the device query, with two-byte items and a dB suffix on
			// each label.
			SetValueMap(GetValueMap("bicom:0004065101a", "ValueArray", "ItemLength", "2", "GUI_Suffix", "dB"), "FixedGain");
		}
		#endregion HK/PAGE/IMAGE/FixedGain/OnValuesReceived
#region HK/PAGE/IMAGE/MaxGain/OnValuesReceived
		private void HK_032D5DDD778ACF639AC69BEA7638BE4D05D79C7B__OnValuesReceived()
		{
			// Built the same way as the fixed gain list, from a different device query.
			SetValueMap(GetValueMap("bicom:0004065301a", "ValueArray", "ItemLength", "2", "GUI_Suffix", "dB"), "MaxGain");
		}
		#endregion HK/PAGE/IMAGE/MaxGain/OnValuesReceived
		#region HK/PAGE/IMAGE/IMAGEINFO
		#region HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO
		#region HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold

#region HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold/OnValuesReceived
		private void HK_7F89874127C0EF96F1ED5F461AFE7835E80E3DC7__OnValuesReceived()
		{
			int Threshold = -11;	
			// Buckets the value into four switch-back levels: below -7 gives -11, -7 to 0 gives
			// -3, 1 to 8 gives 4, and 9 or more gives 12. Example: 5 gives 4.
			if (ConvertToInt32(this.Value) < -7)
				Threshold = -11;	// Low
			else if (ConvertToInt32(this.Value) < 1)
				Threshold = -3;
			else if (ConvertToInt32(this.Value) < 9)
				Threshold = 4;
			else
				Threshold = 12;		// High
			Set(Threshold, "DayNight/SwitchBackThreshold");
		}
	#endregion HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold/OnValuesReceived
#region HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold/OnGuiAction
		private void HK_2A5CDED8812CC9B7B1083BBFB4CBE28AB83A2260__OnGuiAction()
		{
			// The control's own changed flag is cleared, so only the threshold node it is copied
			// into is saved. The page reload then shows the stored value.
			SetChanged(false, this.CID);
			Set(this.Value, "DayNightTreshold");
			Save("DayNightTreshold");
			Reload("PAGE");
		}
#endregion HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold/OnGuiAction
		#endregion HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO/NightOperationDayThreshold
		#endregion HK/PAGE/IMAGE/IMAGEINFO/IMAGEINFO
		#endregion HK/PAGE/IMAGE/IMAGEINFO
	#endregion HK/PAGE/IMAGE
#endregion HK/PAGE
#endregion HK
	}
}
