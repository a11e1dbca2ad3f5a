/*
 * Script hooks for a device configuration page. Each private handler reads named controls through
 * base-class helpers such as Get, GetInt, GetBool and Exists, then changes visibility, enablement,
 * value maps, labels or attributes, and writes back with Set, Save, SendVal or Reload. Handlers
 * share no fields; they share state only through the named controls and CID, the control in
 * context. Several handlers call helpers by name through ExecMethod, and those names match the
 * suffix of a later handler, such as "ShowUsbStatus". Confirmation dialogs guard disruptive
 * choices: No usually reloads the page and drops the edit, while Yes enables saving or sends the
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
	public partial class ConfigXmlLib : ConfigXmlLibBase {
		/// <summary>
		/// Returns a constant string, and nothing else in this class reads it.
		/// </summary>
		public override string Signature { get { return "79F289B5EE73DF408EE28C584140F7BC83064752"; } }

		public ConfigXmlLib() {
		}

		/// <summary>
		/// Sends the current Value to a fixed device address, but only when no "UnitName/1" control
		/// exists.
		/// </summary>
		private void HK_581588AFDAD44A4EAA7CEF40250B1D7382AF2D0F__OnSave() {
			if (!Exists("UnitName/1")) SendVal(Value, "rcpp:00241430n0");
		}

		/// <summary>
		/// Acts only when the option control exists and has been edited. The H263_ONLY value picks
		/// one of two fixed option strings, and any value other than 0 or 1 falls through the
		/// switch and writes nothing.
		/// </summary>
		private void HK_4270E89863F8AB22A6A2F90A0959B5946A2CF69C__OnSave() { // XProtect-Konformität: CONF_APP_OPTION_SET_H263_ONLY
			if (Exists("CONF_APP_OPTION_SET_H263_ONLY") && Changed("CONF_APP_OPTION_SET_H263_ONLY")) {
				switch (ConvertToInt32(Get("H263_ONLY"))) {
				case 0:
					Set("02-01.07.00-7E1A4E1F-66C7C121-F209EE55-BDA8EC2F-7B940823", "CONF_APP_OPTION_SET_H263_ONLY"); // enable H264 support
					break;
				case 1:
					Set("02-01.07.01-DCFB1690-079D8698-1B24850E-D6D12788-DF56F350", "CONF_APP_OPTION_SET_H263_ONLY"); // H264 support disabled (for XProtect compatibility)
					break;
                }
			}
		}

		/// <summary>
		/// When bit 7 differs across several selected devices, the control shows the mixed-value
		/// state. Otherwise bit 7 of the APP_OPTION byte, as counted by BitSet, becomes 1 or 0.
		/// </summary>
		private void HK_37A186528EFED0E6C445972A9E7EAA4AE4F929DF__OnValuesReceived() { // XProtect-Konformität: APP_OPTION.7
			if (MultipleBits("APP_OPTION", ~0, 7, 1)) SetMultipleValue(CID);
			else if (BitSet(GetByte("APP_OPTION"), 7)) Set(1, CID);
			else Set(0, CID);
		}

		/// <summary>
		/// Moves the pending edit from CID onto the option control, so that the save hook above
		/// finds Changed true for it and writes the option string.
		/// </summary>
		private void HK_EB8A31BE260ADE7520376CC1EA760C7FFF3D3318__OnGuiAction() { // XProtect-Konformität: donothing
			SetChanged(false, CID); // save H263 with save of SSH
			SetChanged(true, "CONF_APP_OPTION_SET_H263_ONLY"); // save H263 without save of SSH
			Enable(true, "$buttonset"); // enable "Save"-Button
		}

		/// <summary>
		/// Runs each time values arrive, so DeviceAccess is enabled again after every refresh.
		/// </summary>
		private void HK_BF0953DC847EF5D6D7CEBC18C30C6ADE9326D74A__OnValuesReceived() {
			Enable(true, "DeviceAccess");
		}

		/// <summary>
		/// Any edit to the access settings enables the save buttons.
		/// </summary>
		private void HK_B3474EB3E408AD96972FCB129668EE1ECC30F4DF__OnGuiAction() { // DeviceAccess - Set/Change Password
			Enable(true, "$buttonset");
			if (Exists("/Security/Access/User/1")) Enable(false, "/Security/Access/User/1"); // user name is fixed - but available
		}

		/// <summary>
		/// Reconnects after every save of these values.
		/// </summary>
		private void HK_39372870C9C9C740DE1F6570BD578EE078450CEF__OnValuesSaved() {
			Reconnect();
		}
      
        /// <summary>
        /// Toggles the subjectDetailsVisible attribute on the sibling keyStore node. It reads the
        /// attribute as a bool, negates it and writes back the string form, so true is written as
        /// "False".
        /// </summary>
        private void HK_FD5D09F46F683791ECA61F1734DD3885AA9D80CE__OnAction() {
            var check = GetBool("../keyStore", "subjectDetailsVisible");
            String val = (!check).ToString();
            string temp = "subjectDetailsVisible";
            SetAttribute(val, temp, "../keyStore");
        }

        /// <summary>
        /// Renames the wizard control only for the listed device type IDs or product ID; on other
        /// devices the control keeps its existing name.
        /// </summary>
        private void HK_BCF5B34DEFBA10F2BDBAD1F4017F372944B5D68D__OnLoad() {
			if (Exists("CTRL_LENS_WIZARD") && (ContainsDeviceTypeID(101, 100, 276) || ContainsProductID(120))) SetAttribute("Camera View Wizard...", "name", "CTRL_LENS_WIZARD");
		}

		/// <summary>
		/// Refreshes optional controls after values arrive. Each block checks Exists first, so
		/// controls missing from the page are skipped.
		/// </summary>
		private void HK_582C8C3B745DF35D238DF63C3A3FC0451096F6D1__OnValuesReceived() {
			string map;
			if (Exists("CodingStandard") && Exists("CodingStandard_OPTIONS")) {
				// Builds a value map from the options value with a fixed second argument and
				// applies it to the coding standard selector.
				map = CreateValueMap(Get("CodingStandard_OPTIONS"), "0x0CA3");
				SetValueMap(map, "CodingStandard");
			}

			if (Exists("CameraLED") && Exists("rcpp:09A60130n")) {
				// Copies the LED selector's value map from the device-side entry.
				// InitCustomLedModeControls then shows or hides the custom mode rows for the
				// current selection.
				SetValueMap(GetValueMap("rcpp:09A60130n"), "CameraLED");
				ExecMethod("InitCustomLedModeControls");
			}

			// The output line selector reuses the value map of the video input line names.
			if (Exists("OutputLine") && Exists("VideoInputLineNameI0")) {
				SetValueMap(GetValueMap("VideoInputLineNameI0"), "OutputLine");
			}

            string tooltipRestoreSettings = GetTooltipStringRestoreSettings();
            SetAttribute(tooltipRestoreSettings, "tooltiptext", "RestoreSettings");

            string tooltipFactoryDefault = GetTooltipStringFactoryDefault();
            SetAttribute(tooltipFactoryDefault, "tooltiptext", "FactoryDefault");
            
            // These helpers are run here so that the USB status and the blurring colour control
            // match the values just received.
            ExecMethod("ShowUsbStatus");
            ExecMethod("ShowHideBlurringColorCtrl");
            
            // lock Stealth Mode option
            if (Exists("StealthMode")) {
                // While stealth mode is on, the control is locked, and its tooltip says that only
                // a factory reset turns it off.
                var isStealthMode = GetBool("StealthMode");
                string tooltipText = tr("Perform factory reset to disable stealth mode");
                Lock(isStealthMode, tooltipText, "StealthMode");
            }

            if (Exists("DeviceOptimizationProfile"))
            {
                // The map is read from the plural-named entry and applied only when it is
                // non-empty; otherwise the control keeps the map it already has.
                map = GetValueMap("DeviceOptimizationProfiles");

                if (!string.IsNullOrEmpty(map))
                {
                    SetValueMap(map, "DeviceOptimizationProfile");
                }
            }
        }

        private void HK_36954055EC1B337F710A3044D3D086987301BA6B__ShowUsbStatus()
        {
            // Returns at once when the device reports no external USB ports, leaving the status
            // line untouched.
            if (GetSysValInt("$DevCap.NumberOfExternalUsbPorts") == 0)
                return;

            // A UsbPort value of 0 hides the status line. Any other value shows it with text
            // chosen by the plug status code, and codes outside 0 to 3 leave the previous text in
            // place.
            if (GetInt("UsbPort") == 0)
            {
                Visible(false, "InfoUsbPortStatus");
            }
            else // detect port plug status of first usb port
            { 
                Visible(true, "InfoUsbPortStatus");

                switch (GetInt("CONF_USB_PORT_PLUG_STATUS"))
                {
                    case 0: // none
                        Set("No supported USB device detected", "InfoUsbPortStatus"); 
                        break;
                    case 1: // unsupported
                        Set("Unsupported USB device detected", "InfoUsbPortStatus"); 
                        break;
                    case 2: // wlan
                        Set("WLAN device detected", "InfoUsbPortStatus"); 
                        break;
                    case 3: // wlan timeout
                        Set("WLAN device disabled by timeout", "InfoUsbPortStatus");
                        break;
                }
            }
        }

        private void HK_737CFEB4433EC369BA58326FDA0CEB0C031502C1__ShowHideBlurringColorCtrl()
        {
            // BlurringColor is shown only while Blurring equals 1.
            if (Exists("BlurringColor"))
            {
                bool bShow = (GetInt("Blurring") == 1);
                Visible(bShow, "BlurringColor");
            }
        }

        private void HK_021FEBB73E7FA076E8E26908DD060B3C3F2AF657__InitCustomLedModeControls()
        {
            // CameraLED value 3 is the custom mode. Only in that mode are the three per-state
            // selectors and the info line shown and given the shared map.
            bool bShow = (GetInt("CameraLED") == 3); // custom mode
            Visible(bShow, "CustomLedModeIdle", "CustomLedModeLive", "CustomLedModeRecording", "CustomLedModeLiveInfo");

            if (bShow)
            { 
                // Map entries are value=label pairs separated by "|". Choosing "Blinking red"
                // therefore stores 8, and "Green" stores 1.
                string ledModeMap = tr("0=Off|1=Green|4=Blinking green|2=Red|8=Blinking red");
                SetValueMap(ledModeMap, "CustomLedModeIdle");
                SetValueMap(ledModeMap, "CustomLedModeLive");
                SetValueMap(ledModeMap, "CustomLedModeRecording");
            }
        }

        private void HK_A86647F07E5FF548A72AD56D10A054EAC8B5AB47__SaveCustomLedMode()
        {
            // Saves the whole CustomLedMode group, then reloads the page with the same 1000 delay
            // used after registration.
            Save("CustomLedMode");
            Reload(1000, "PAGE");
        }

        private void HK_824FADCA9C3023992FA2AE708137E69FB424EA3F__OnGuiAction()
        {
            // On the listed device types, and only when FwVersionBE accepts the given value,
            // choosing "3" raises a warning unless the base framerate's rotation list contains
            // "90".
            if (ContainsDeviceTypeID(101, 276, 100) && FwVersionBE(0x00000785)) //  101= C5A_VER1, 276= C5A2_VER1, 100= C3069V2
            {
                string baseFps = Get("BaseFramerate");
                // The rotation list is an attribute named after the base framerate, split on dots.
                // For example, base framerate 25 reads rotationsForId_25, and "0.180" becomes
                // ["0","180"], so the warning appears.
                String rotationsForFps = Get("VideoInputFormat", "rotationsForId_" + baseFps);
                List<String> rotations = new List<String>(rotationsForFps.Split('.'));
                var fps = Get(CID);
                if (fps == "3" && !rotations.Contains("90"))
                {
                    var sfps = Get("VideoInputFormat", "fps");
                    string msg = tr("{0} together with H.265 will limit the maximum resolution to 1080p. Do you want to continue?");
                    // The placeholder {0} is filled with the fps attribute of VideoInputFormat.
                    msg = string.Format(msg, sfps);
                    DialogResult result = ShowDialog("MessageBox", msg, tr("Warning"), "YesNo", "Warning");

                    // Any answer other than Yes reloads CID, discarding the choice; Yes marks it
                    // changed so it is saved with the page.
                    if (result != DialogResult.Yes)
                    {
                        Reload(CID);
                    } else
                    {
                        SetChanged(true, CID);
                    }
                } else
                {
                    SetChanged(true, CID);
                }
            } else
            {
                SetChanged(true, CID);
            }   
        }

        private void HK_0344B30DF15DA90910C4EB7256194A2E9C40F9BA__OnGuiAction()
        {
            // Saves this control on its own and reloads it at once, bypassing the save buttons.
            Save(CID);
            Reload(CID);
        }

        private void HK_8B38953A6DB0F7A5E307E9679DB013121C71715D__OnGuiAction()
        {
            // Delegates to the SaveCustomLedMode handler above, which saves the group and reloads
            // the page.
            ExecMethod(".", "SaveCustomLedMode");
        }

        private void HK_8B6F8696BBD5E83D3226F765A8AAFF19053FE615__OnGuiAction()
        {
            Save(CID);
            Reload(CID);
            // The status helper runs after the reload, so it reads the refreshed plug status.
            ExecMethod("ShowUsbStatus");
        }

        private void HK_BC2F8CCA3E35E1FA9454F24E5BE12BBA92285C93__OnGuiAction()
        {
            Save(CID);
            Reload(CID);
            // Re-evaluates the colour control's visibility from the Blurring value just saved.
            ExecMethod("ShowHideBlurringColorCtrl");
        }

        private void HK_D16A67047D3CB93365405634C23D8D881F454CBA__OnGuiAction()
        {
            // Disables the save buttons before saving, because this control is written directly.
            Enable(false, "$buttonset");
            Save(CID);
            Reload(CID);
        }

        private void HK_CF47FFE4FECF2D515ECD4DA85FAB771EAAE5AB7E__OnGuiAction()
        {
            // Only switching stealth mode on asks for confirmation. A No reloads the page, which
            // drops the edit and leaves the save buttons as they were.
            if (GetBool("StealthMode"))
            {
                DialogResult result = ShowDialog("MessageBox",
                    tr("Warning: Activating Stealth Mode will render the camera invisible to device discovery protocols, including VMSs and other systems.\n" +
                    "This should not impact already established connections, but it will make establishing new connections more difficult.\n" +
                    "Proceed only if you understand and accept this consequence.\n\n" +
                    "To revert Stealth Mode, a factory reset or applying a configuration file will be necessary."),
                    tr("Warning"), "YesNo", "Warning");
                if (result == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            // Reached when stealth mode is off, or when any dialog answer other than No was given.
            Enable(true, "$buttonset");
        }

        private void HK_95F621554CFAEC70E0CE11CB641CB07321C5A262__OnGuiAction()
        {
            // A false value of DisableWebInterface means the web interface is off, matching the
            // lens wizard and pixel counter handlers below. Only turning it off asks for
            // confirmation.
            if (!GetBool("DisableWebInterface"))
            {
                DialogResult result = ShowDialog("MessageBox",
                    tr("Warning: The Web-UI and Lens Wizard pages will no longer be accessible after this action "),
                    tr("Warning"), "YesNo", "Warning");
                if (result == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }

        private void HK_E1002AE2EC4B089229D8A73D6450F0FD2470837B__OnGuiAction()
        {
            // Only turning the ONVIF service off is confirmed; a No reloads the page.
            if (!GetBool("OnvifService"))
            {
                DialogResult result = ShowDialog("MessageBox",
                    tr("Do you really want to disable ONVIF service?"),
                    tr("Warning"), "YesNo", "Warning");
                if (result == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }
        /// <summary>
        /// If the control exists and reads false, only an information box appears. If the control
        /// is missing or true, the lens wizard URL opens in the browser.
        /// </summary>
        private void HK_70EE94F72B9D82DD63CA7142695DA9C63F00A84E__OnGuiAction()
        {

            //  disabling web interface check (CONF_APP_OPTION_DISABLE_WEBINTERFACE)
            if (Exists("DisableWebInterface") && (!GetBool("DisableWebInterface")))
                ShowDialog("MessageBox", tr("Re-enable web interface to access this page"), tr("Lens Wizard"), "OK", "Information");
            else
                OpenInBrowser(GetLensWizardURL());

        }

        private void HK_A5753A3CE7ADF9EB9198405B7CF0E135725912C5__OnGuiAction()
        {
            // Sends the value 1 to a fixed device address, with no confirmation and no reload.
            SendVal(1, "bicom:000401C902us");
        }

        private void HK_2818752B30E1D41D9E6A921375110A67F6D79BF2__OnGuiAction()
        {
            //  disabling web interface check (CONF_APP_OPTION_DISABLE_WEBINTERFACE)
            if (Exists("DisableWebInterface") && (!GetBool("DisableWebInterface")))
            {
                ShowDialog("MessageBox", tr("Re-enable web interface to access this page"), tr("Pixel Counter"), "OK", "Information");
            }
            else
            {
                var url = "pixelcount.htm";
                // Picks the page path by firmware, checking the newest first. At or above 00001070
                // it opens the main.html route, at or above 00000780 Settings.html, and otherwise
                // pixelcount.htm; for example, 00000900 gets Settings.html#pixel_counter.
                if (IsFirmwareVersion(">=", "00001070"))
                {
                    url = "main.html#/settings/pixelcounter";
                } else if (IsFirmwareVersion(">=", "00000780"))
                {
                    url = "Settings.html#pixel_counter";
                }

                // The path is passed together with the device HTTP URL read from the system
                // values.
                OpenInBrowser(GetSysVal("device_http_url"), url);
            }            
        }

        private void HK_B91C4ECD66D7F53CC572FA1AF9F10DC564F5090F__OnGuiAction()
        {
            DialogResult result = ShowDialog("MessageBox", tr("Do you really want to reboot the device?"), tr("Warning"), "YesNo", "Warning");

            if (result == DialogResult.Yes)
            {
                // Resets the device with argument 0, and only after an explicit Yes.
                ResetDevice(0);
            }
        }

        private void HK_C1F9DD15C1D5F7FDB9BFA5255FA94A7B90ADE90F__OnGuiAction()
        {
            DialogResult result = ShowDialog("MessageBox", InfoText.SettingToDefaults, tr("Warning"), "YesNo", "Warning");

            if (result == DialogResult.Yes)
            {
                // Runs only after the user confirms the text held in InfoText.SettingToDefaults.
                SetDeviceToDefaults();
            }
        }

        private void HK_5E24FDAA0A13C4813E17B08C0A67C3E3E4B9FEA1__OnGuiAction()
        {
            AskFactoryDefault();
        }

        private void HK_3FDBD0ADF42ED94FEA511CF7A1262DF32CE19D68__OnGuiAction()
        {
            // Clears the changed flag so that edits to this control are never written by a page
            // save.
            SetChanged(false, CID);
        }

        private void HK_A7D482E2BC71BA8D6148F6B94B0188749FFF8A4B__OnValuesReceivedCtrl()
        {
            // Starts empty, so a state code outside 0 to 3 writes an empty string to State.
            string state = "";

            if (Exists("CONF_STRATOCAST_STATE"))
            {
                switch (GetInt("CONF_STRATOCAST_STATE"))
                {
                    case 0:
                        state = "Inactive";
                        break;
                    case 1:
                        state = "Connecting";
                        break;
                    case 2:
                        state = "Registering";
                        break;
                    case 3:
                        state = "Connected";
                        break;
                }

                Set(state, "State");
            }
        }

        private void HK_50A800E82CC1F083611E30A9438CB6604CC5F102__OnGuiAction()
        {
            // Sends the entered registration code directly to the device. The changed flag is then
            // cleared, so a later page save does not write it again.
            SendVal(Get("RegistrationCode"), "rcpp:0CAD1031n0");

            SetChanged(false, CID);

            Reload(1000, "PAGE");         // 1 second delay until registration completed and status attribute written
        }
        
        private void HK_74A4A7A63317E1304435B8113FD2E94C09D4D189__OnLoad()
        {
            // The third provider entry is added only when FwVersionBE(0x1060) is false. The result
            // then reads "0=...|1=...|2=...".
            string map = tr("0=dyn.com|1=no-ip.com");
            if (!FwVersionBE(0x1060))
            {
                map = map + "|" + tr("2=selfhost.de");
            }
            SetValueMap(map, "Provider");
        }

        private void HK_B133BB230FD864B27C26BB9A0312132FEA29A069__OnValuesReceived()
        {
            // Both this hook and the message hook below route to SetMessege, so arriving values
            // and device messages refresh the same status text.
            ExecMethod("SetMessege");
        }

        private void HK_0876342B07097E3AC092F7A669208DDD17850C69__OnMessageReceived(object success)
        {
            ExecMethod("SetMessege");
        }

        private void HK_F0F9E9A6D34792F8D4BD99D7A98CCB3E79AC30E6__SetMessege()
        {   //DynDNS - Context message
            string text = "";
            // The Message attribute of CID picks the text, and several codes share one text. Any
            // unlisted code shows a generic failure with Get(CID) appended.
            switch (ConvertToInt32(Get(CID, "Message")))
            {
                case 0: // success
                    text = tr("Registration successful");
                    break;
                case 1: // success there is no change
                    text = tr("Registration successful without change");
                    break;
                case 2: // fail user name
                case 3: // fail invalid reply
                case 4: // fail password
                    text = tr("Registration failed: please verify supplied user name, password and host name");
                    break;
                case 5: // network error
                case 7: // internal error
                case 253: // fatal system error
                    text = tr("Registration failed: system error");
                    break;
                case 6: // block modified
                    text = tr("Registration failed: account is blocked");
                    break;
                case 8: // server error
                case 9: // dynamic dns provider response error
                    text = tr("Registration failed: server error, please try again later");
                    break;
                case 252: // no internet connection
                    text = tr("Registration failed: please check network configuration");
                    break;
                case 254: // no response from server -> registration is in progress
                    text = tr("Registration in progress");
                    break;
                case 255: // default -> service is deactivated
                    text = tr("DynDNS function switched off");
                    break;
                default:
                    text = tr("Registration failed") + " (code: " + Get(CID) + ")";
                    break;
            }

            SetAttribute(text, "text", "Status");
        }

        private void HK_4EA72B328A8A012FBABA97739BD0806790F547A1__OnGuiAction()
        {   // Registration start
            // Starts registration by sending 1, then reloads the sibling DynDNS_NM node so the
            // status can be refreshed.
            SendVal(1, "rcpp:0A5C0130n0");
            Reload("../DynDNS_NM");
        }

        private void HK_E2E12C3131EE8576A29F6336477DF359E9C43D8F__OnValuesReceived() {
			if (Exists("CopyModeTo")) Set(1, "CopyModeTo"); // default is '2' which makes little sense in cam2cam config
			// With an ItemsCount of "0" or "1" there is at most one mode, and the parent Mode
			// group is hidden.
			string count = Get("VCOL_MODENAME", "ItemsCount");
			if (count == "0" || count == "1") Visible(false, "../Mode");
		}

		private void HK_E513E528FCBFD8D9DCAC13B3AB1F2343451C0AA1__OnGuiAction() {
			Save(CID);
			// Saves this control, then reloads SEL_DEVICES after a 2000-shorter delay of 1000.
			Reload(1000, "SEL_DEVICES");
		}

		private void HK_0155134A3278A287108E8CECD64B46682C8D6099__OnGuiAction() {
			// Target 1 does nothing. Any other target asks before overwriting that mode and names
			// it by its selected text.
			int target = GetInt("CopyModeTo");
			if (target != 1) {
				DialogResult result = ShowDialog("MessageBox", string.Format(tr("Do you really want to overwrite scene mode '{0}'?"), Get("CopyModeTo", "selectedtext")), tr("Warning"), "YesNo", "Warning");
				// Yes sends the target index and reloads the page after 2000; No reloads at once
				// and drops the selection.
				if (result == DialogResult.Yes) {
					SendVal(target, "bicom:0004020202us&80"); // true if source and dest are equal
					Reload(2000, "PAGE");
				} else Reload("PAGE");
			}
		}

		private void HK_603A19FC93ACC39DF68F7057C2D1104875E74977__OnGuiAction() {
			DialogResult result = ShowDialog("MessageBox", tr("Do you want to set the settings of the current scene mode to their default values?"), tr("Restore Mode Defaults"), "YesNo", "Warning");
			// Only a Yes sends the restore command and reloads after 2000; a No leaves everything
			// unchanged.
			if (result == DialogResult.Yes) {
				Send("bicom:0004020080us"); // restore default values
				Reload(2000, "PAGE");
			}
        }
        private void HK_8D6C837B4E9924A23554F956C199BC3175311029__OnValuesReceived()
        {
            // Stays empty unless a branch below sets "GAIN" or "WEIGHT", and only then are the
            // stored values copied into the three gain controls.
            string property = string.Empty;

            // When several devices disagree on the mode, the gain controls show the mixed state
            // and are hidden.
            if (MultipleValue("WhiteBalance/Mode"))
            {
                SetMultipleValue("WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
            }
            else
            {
                // Mode 5 shows the gains as raw gains, sets the range to -250..250 when the
                // firmware system value is true, and disables the Weighted switch.
                if (GetInt("WhiteBalance/Mode") == 5) // "Manual" mode
                {
                    Visible(true, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");

                    if (GetSysValBool("$fw_version_be(592)"))
                    {   //  reset min and max values for old manual mode (#65360 #66316)
                        SetMin("-250", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                        SetMax("250", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    }

                    // disable Weighted
                    if ( Exists("WhiteBalance/Weighted") )
                    {
                        Enable(false, "WhiteBalance/Weighted");
                    }

                    SetLabel(tr("R-gain"), "WhiteBalance/RGain");
                    SetLabel(tr("G-gain"), "WhiteBalance/GGain");
                    SetLabel(tr("B-gain"), "WhiteBalance/BGain");

                    property = "GAIN";
                }
                else     // show weighted values, static or dynamic
                {

                    // Without a Weighted control, the gains are hidden and the method returns
                    // before copying any values.
                    if (!Exists("WhiteBalance/Weighted"))  // #68417: We are not allowed to enable weighting in current driver release)
                    {
                        Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                        return;
                    }

                    if (GetSysValBool("$fw_version_be(592)"))
                    {   //  reset min and max values for old weighted mode (#65360 #66316)
                        // In weighted mode the range narrows to -50..50 under the same firmware
                        // system value.
                        SetMin("-50", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                        SetMax("50", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    }

                    SetLabel(tr("R-weight"), "WhiteBalance/RGain");
                    SetLabel(tr("G-weight"), "WhiteBalance/GGain");
                    SetLabel(tr("B-weight"), "WhiteBalance/BGain");

                    Enable(true, "WhiteBalance/Weighted");

                    // The weights stay hidden while Weighted is mixed or 0; only a value other
                    // than 0 shows them and selects "WEIGHT".
                    if (MultipleValue("WhiteBalance/Weighted") || GetInt("WhiteBalance/Weighted") == 0)
                    {
                        Visible(false, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
                    }
                    else
                    {
                        Visible(true, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");

                        property = "WEIGHT";
                    }
                }
            }

            if (!string.IsNullOrEmpty(property))  // g.g. properties RGAIN or RWEIGHT are saved to device
            {
                // The property name is prefixed per channel. With "WEIGHT", RWEIGHT fills RGain,
                // GWEIGHT fills GGain and BWEIGHT fills BGain, and a mixed property shows the
                // mixed state instead.
                if (!MultipleValue("R" + property))
                    Set(Get("R" + property), "WhiteBalance/RGain");
                else
                    SetMultipleValue("WhiteBalance/RGain");

                if (!MultipleValue("G" + property))
                    Set(Get("G" + property), "WhiteBalance/GGain");
                else
                    SetMultipleValue("WhiteBalance/GGain");

                if (!MultipleValue("B" + property))
                    Set(Get("B" + property), "WhiteBalance/BGain");
                else
                    SetMultipleValue("WhiteBalance/BGain");
            }
        }

        private void HK_0C5F9CD9286B6ABB7F3D5997E00C465EBA2585F5__OnValuesReceivedCtrl()
        {
        }

        private void HK_FF9CBFF9C930EE02515A39D2C5F419795B1B57EE__OnGuiAction()
        {   //  execute 'one shot balance with save'
            // Sends 3 to the white balance address to run a one-shot balance with save, then
            // reloads.
            SendVal(3, "bicom:0004019103us");
            Reload("");
        }
        
        private void HK_68724E7DDD5668A8DB43ED9563CC2498C4E18481__OnGuiAction()
        {
            // Clears this control's changed flag, because the edit is written through a stored
            // property instead.
            SetChanged(false, CID);

            // In manual mode 5 the value goes to RGAIN, otherwise to RWEIGHT, and that property is
            // saved at once.
            if (GetInt("WhiteBalance/Mode") == 5)
            {
                Set(Value, "RGAIN");
                Save("RGAIN");
            }
            else
            {
                Set(Value, "RWEIGHT");
                Save("RWEIGHT");
            }
        }
    }
}
