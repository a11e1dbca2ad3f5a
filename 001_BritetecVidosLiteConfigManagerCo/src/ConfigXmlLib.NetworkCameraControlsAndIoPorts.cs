/*
 * Event handlers for a camera configuration page set. Each method reacts to values arriving, to a
 * user action or to a save, and works only through base-class calls that read, set, enable, save
 * and reload named elements. Recording retention arrives as seconds, is split into a count and an
 * hours/days range for display, and is recombined into seconds on save; the two action handlers
 * keep both fields concrete in between. MPEG-4 profile handlers coordinate two sibling elements so
 * the active-profile selection is saved after changed encoder settings are sent. Other handlers
 * build dropdown value maps from device capabilities, block saves that would switch off both web
 * ports, and copy FTP and alarm values into other elements.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    using System.Windows.Forms;

    /// <summary>
    /// ConfigXmlLib
    /// </summary>
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {

        #region GUI Handlers

        private void HK_E8A3A3C06274C63FD653499DD2358D6D30B98783__OnValuesReceived()
        {
            // When the received retention seconds are a multiple value, both display fields show a
            // multiple value too and no split is attempted.
            if (MultipleValue("CONF_RECORDING_RETENTION_TIME_C16R2"))
            {
                SetMultipleValue(new string[] { "RRT_C16R2", "RRT_RANGE_C16R2" });
                return;
            }
            
            // The tests run from largest unit down. Days must be checked before hours because
            // every multiple of 86400 is also a multiple of 3600; otherwise 86400 would show as 24
            // hours instead of 1 day.
            if (ConvertToInt32(Value) == 0)
            {
                // the retention time is switched off
                Set(0, "RRT_C16R2");
                // Zero is shown as a count of 0 with range 0, so saving it unchanged writes 0 *
                // 3600 = 0 back.
                Set(0, "RRT_RANGE_C16R2");
            }
            else if ((ConvertToInt32(Value) % 86400 == 0))
            {
                // the retention time is only days
                Set((ConvertToInt32(Value) / 86400), "RRT_C16R2");
                // Example: 172800 seconds gives 172800 / 86400 = 2 with range 1, shown as 2 days.
                Set(1, "RRT_RANGE_C16R2");
            }
            else if (ConvertToInt32(Value) % 3600 == 0)
            {
                // retention time is only hours
                Set((ConvertToInt32(Value) / 3600), "RRT_C16R2");
                // Example: 7200 seconds is not a whole number of days, so it becomes 7200 / 3600 =
                // 2 with range 0, shown as 2 hours.
                Set(0, "RRT_RANGE_C16R2");
            }
            else
            {
                // Values that are neither whole days nor whole hours, such as 5400 seconds, cannot
                // be shown in the two fields, so both are marked as multiple values.
                SetMultipleValue("RRT_C16R2", "RRT_RANGE_C16R2");
            }
        }

        private void HK_33265040B7452F89340997F4F95CADC0B00290AA__OnSave()
        {
            // Without a concrete count and a concrete range the seconds cannot be computed, so the
            // stored retention time is left as it was.
            if (MultipleValue("RRT_C16R2") || MultipleValue("RRT_RANGE_C16R2"))
            {
                return;
            }
            
            // Only range values 0 and 1 are handled; any other range falls out of the switch and
            // writes nothing.
            switch (ConvertToInt32(Get("RRT_RANGE_C16R2")))
            {
                case 0:
                    // retention period in hours
                    Set(ConvertToInt32(Get("RRT_C16R2")) * 3600, "CONF_RECORDING_RETENTION_TIME_C16R2");
                    SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C16R2");
                    return;
                case 1:
                    // retention period in days
                    Set(ConvertToInt32(Get("RRT_C16R2")) * 86400, "CONF_RECORDING_RETENTION_TIME_C16R2");
                    SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C16R2");
                    return;
            }

        }

        private void HK_63975406204C58927E49F09C80885EF4CC37B633__OnGuiAction()
        {
            // The save handler skips the conversion while either field is a multiple value.
            // Forcing the range to 0 (hours) once the other field is edited lets the save combine
            // both fields.
            if (MultipleValue("RRT_RANGE_C16R2"))
            {
                Set(0, "RRT_RANGE_C16R2");
            }
            // Marking the seconds element changed makes it part of the save even though the user
            // edited only a display field.
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C16R2");
            Enable(true, "$buttonset");
        }

        private void HK_62BD7FB98D1FE9455133E540A1EF0F925135F5C1__OnGuiAction()
        {
            // This is the counterpart of the previous handler: a multiple-value count is reset to
            // 0 so the save handler has two concrete fields to combine.
            if (MultipleValue("RRT_C16R2"))
            {
                Set(0, "RRT_C16R2");
            }
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C16R2");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// OnValuesReceived: 
        /// UnConditionChildrenEnabilty
        /// </summary>    
        private void HK_24885B986FDAFB97220E3B7555126C9087986716__OnValuesReceived()
        {
            // Pages without a DHCP element get no enable/disable logic at all.
            if (!Exists("DHCP/1"))
            {
                return;
            }

            bool enable;
            // A multiple DHCP value is treated like DHCP on (1), so the static address fields stay
            // locked whenever any selected value may be automatic.
            if (MultipleValue("DHCP/1") || GetInt("DHCP/1") == 1)
            {
                enable = false;
            }
            else
            {
                enable = true;
            }

            // The paths start with "../", so the fields are looked up from the parent of this
            // element rather than among its children.
            Enable(enable, "../IP/1/Address", "../IP/1/Mask", "../IP/1/Gateway");
            // The DNS element is optional and is toggled together with the address fields only
            // when it exists.
            if (Exists("../DNS/1"))
            {
                Enable(enable, "../DNS/1");
            }
        }

        /// <summary>
        /// OnRefresh: 
        /// SubtreeRefresh, ButtonsetEnabled
        /// </summary>
        private void HK_29042E55425BF8AC0BE152D33FA2AFB9044A9D10__OnGuiAction()
        {
            // Runs this element's own values-received handler again, so the enable states it
            // computes are refreshed after the action.
            ExecMethod("OnValuesReceived");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// OnSave: 
        /// If there is at least one port switched off, check if HTTPS port is on, so that the user is not locked out
        /// </summary>
        private void HK_7425D009951E79BA2B5FE418E64ABDA31BA91F8E__OnSave()
        {
            bool exists = (Exists("Port/HTTP") && Exists("Port/HTTPS"));
            // If either port element is missing, no check is made and the save goes ahead.
            if (!exists) return;

            // A value of 0 on both ports leads to the warning; any nonzero value on either port
            // lets the save continue.
            if (GetInt("Port/HTTP") == 0 && GetInt("Port/HTTPS") == 0)
            {
                ShowDialog("MessageBox", tr("You can switch off the HTTP port only if you have activated an HTTPS port."), tr("Warning"), "OK", "Warning");
                // Abort("SAVE") is called after the dialog is closed, so the user sees the reason
                // before the save stops.
                Abort("SAVE");
                return;
            }           
        }
        #endregion

        private void HK_FA0D140FF1FACD85003075810A6935EA29C19D73__OnValuesReceived()
        {
            // Maps the numeric state to a status text. Codes that share a meaning fall through to
            // one case, for example 2, 3 and 4.
            switch (ConvertToInt32(Get("CONF_DYNDNS_STATE")))
            {
                case 0:
                    Set(tr("Registration successful"), "Status");
                    break;
                case 1:
                    Set(tr("Registration successful without change"), "Status");
                    break;
                case 2:
                case 3:
                case 4:
                    Set(tr("Registration failed: please verify supplied user name, password and host name"), "Status");
                    break;
                case 5:
                case 7:
                case 253:
                    Set(tr("Registration failed: system error"), "Status");
                    break;
                case 6:
                    Set(tr("Registration failed: account is blocked"), "Status");
                    break;
                case 8:
                case 9:
                    Set(tr("Registration failed: server error, please try again later"), "Status");
                    break;
                case 252:
                    Set(tr("Registration failed: please check network configuration"), "Status");
                    break;
                case 254:
                    Set(tr("Registration in progress"), "Status");
                    break;
                case 255:
                    Set(tr("DynDNS function switched off"), "Status");
                    break;
                default:
                    // Unknown codes keep their raw value, for example state 10 gives "Registration
                    // failed (code: 10)".
                    Set(tr("Registration failed") + " (code: " + Get("CONF_DYNDNS_STATE") + ")", "Status");
                    break;
            }
        }

        private void HK_A568F9DA1C816E3335BF93290559DE3401B5CE6B__OnGuiAction()
        {
            // Sends the value 1 to the given address with false as the third argument, then
            // reloads the sibling DynDNS element.
            SendVal(1, "rcpp:0A5C0130n0", false);
            Reload("../DynDNS");
        }


        private void HK_3B87041D30ABB5D1D7F94CB33F8B31173471770E__OnValuesReceived()
        {
            byte appOptionMask = 0;
            bool appOptionLicensed = false;
            bool NTCIP_support = false;

            // Nothing is disabled unless this system value check is true; otherwise Port and
            // Address keep their current enable state.
            if (ConvertToBool(GetSysVal("$fw_version_be(552)")))
            {
                appOptionMask = GetByte("../ENCRYPTION_1_1/CONF_APP_OPTION", 23);
                // Bit 0 of the byte read from the encryption element decides whether the option
                // counts as licensed.
                appOptionLicensed = BitSet(appOptionMask, 0);

                // NTCIP support comes from the device capability only when this second system
                // value check holds. A matching device type ID turns it on in either case.
                if (GetSysValBool("$fw_version_be(590)"))
                {
                    NTCIP_support = ConvertToBool(GetSysVal("$DevCap.NTCIP"));
                }
                if (ContainsDeviceTypeID(149))
                {
                    NTCIP_support = true;
                }

                // Port and Address are locked only when the option is neither licensed nor
                // supported through NTCIP.
                if (!appOptionLicensed && !NTCIP_support)
                {
                    Enable(false, "Port", "Address");
                }
            }
        }

        private void HK_9F27518F3E7F0E9BF207997D489AA227DA46DA92__OnLoad()
        {
            // Builds a value map string of "value=label" pairs joined by "|", which is applied to
            // Format at the end.
            string stringCollection = "";

            if (!AllDeviceTypeIDsMatch(141))
            {
                // Unless every device matches one of 36, 37 or 84, the list starts with Small, and
                // Small becomes the default; otherwise Medium is the default and Small is left
                // out.
                if (!AllDeviceTypeIDsMatch(36, 37, 84))
                {
                    stringCollection = tr("Small=Small");
                    SetAttribute("Small", "defval", "Format");
                }
                else
                {
                    SetAttribute("Medium", "defval", "Format");
                }

                // The separator is added only when Small is already present, so the Medium-first
                // list does not start with "|".
                if (stringCollection.Length > 0)
                {
                    stringCollection = stringCollection + "|";
                }

                // Example: a device that matches none of the listed IDs and has only the 720
                // capability ends with "Small=Small|Medium=Medium|Large=Large|720P=720p".
                stringCollection = stringCollection + tr("Medium=Medium|Large=Large");

                if (ConvertToBool(GetSysVal("$caplist_video_res_hd720")))
                {
                    stringCollection = stringCollection + "|" + tr("720P=720p");
                }

                if (ConvertToBool(GetSysVal("$caplist_video_res_hd1080")))
                {
                    // The 1080 entry is skipped when all devices match 127 or 128, even if they
                    // report the 1080 capability.
                    if (!AllDeviceTypeIDsMatch(127, 128))
                    {
                        stringCollection = stringCollection + "|" + tr("1080P=1080p");
                    }
                }
            }
            else
            {
                // When every device matches 141, the list holds only Large and 5MP, with Large as
                // the default.
                stringCollection = tr("Large=Large|5MP=5MP");
                SetAttribute("Large", "defval", "Format");
            }

            // map the resulting string to the actual variable coming from the server
            SetValueMap(stringCollection, "Format");
        }

        /// <summary>
        /// OnSave: 
        /// Copy member variables to ftp configuration group, so we can preserve configuration created in previous version of firmware that doesn't support multiple ftp settings
        /// </summary>
        private void HK_5DB2005395E338D6FFBA347E7AC531B862C96826__OnSave()
        {
            // Each of the four fields is copied into its CONF_FTP_* element on its own. A field
            // that shows a multiple value is skipped, so the older element keeps each device's own
            // value.
            if (!MultipleValue("Address"))
            {
                Set(Get("Address"), "CONF_FTP_SERVER_IP_STR");
                SetChanged(true, "CONF_FTP_SERVER_IP_STR");

            }
            if (!MultipleValue("Login"))
            {
                Set(Get("Login"), "CONF_FTP_SERVER_LOGIN");
                SetChanged(true, "CONF_FTP_SERVER_LOGIN");
            }
            if (!MultipleValue("Password"))
            {
                Set(Get("Password"), "CONF_FTP_SERVER_PASSWORD");
                SetChanged(true, "CONF_FTP_SERVER_PASSWORD");
            }
            if (!MultipleValue("Path"))
            {
                Set(Get("Path"), "CONF_FTP_SERVER_PATH");
                SetChanged(true, "CONF_FTP_SERVER_PATH");
            }

        }

        /// <summary>
        /// OnGuiAction: 
        /// Factory defaults
        /// </summary>
        private void HK_717D13336A993E5E9F1295096B77C3360E23E6AC__OnGuiAction()
        {
            // The four commands go out only after the user answers Yes. Any other answer returns
            // without sending anything.
            if (ShowDialog("MessageBox", tr("Are you sure you want to reset the device to the factory defaults? All current settings will be lost."), tr("Warning"), "YesNo", "Warning") == DialogResult.Yes)
            {
                // The commands are passed in one call, in this order.
                Send("bicom:0002000001us&80",
                     "bicom:0004000001us&80",
                     "bicom:0006000001us&80",
                     "bicom:000A000001us&80");

                // This dialog is shown after the commands are sent and does not wait for the
                // device.
                ShowDialog("MessageBox", tr("Please wait while the device is initializing..."), tr("Information"), "OK", "Information");
            }
        }


        private void HK_DE4FA91D0198FD3514F1D8AAE3D190E2E501DDDD__OnValuesReceived()
        {
            // enable only in MANUAL mode
            Enable(!MultipleValue("WhiteBalance/Mode") && GetInt("WhiteBalance/Mode") == 5, "WhiteBalance/RGain", "WhiteBalance/BGain");
        }

        private void HK_8DD89C1CFC3060AE9A1198580BF1FBE0CEA983C4__OnGuiAction()
        {
            // This action and the next one do the same thing: save everything under CID.
            Save(CID);
        }

        private void HK_B0143D74DA7F0ABBB6D5E2657717AB7AFA9CF6FD__OnGuiAction()
        {
            Save(CID);
        }

        #region Image color

        private void HK_A6A3C4D5FE387F3F7ACB4F98D3542A3FA3B6C034__OnGuiAction()
        {
            // reset values
            Set(128, "Brightness", "Contrast", "Saturation");

            // Mode 0 differs from 5, so the white-balance handler above would keep the gain
            // controls disabled after this reset.
            Set(0, "WhiteBalance/RGain", "WhiteBalance/BGain", "WhiteBalance/Mode");

            // save changes
            Save("Brightness", "Contrast", "Saturation", "WhiteBalance/RGain", "WhiteBalance/BGain", "WhiteBalance/Mode"); 
        }

        #endregion //Image color
        #region Exposure time

        private void HK_6E736FEBB9BAA326D03DB366089CC5FD78A33488__OnLoad()
        {

            // The system value picks one of two key sets. Each MaxExposure map uses a subset of
            // the keys in the matching ShutterTime map.
            if (ConvertToBool(GetSysVal("$g4ad_isntsc"))) //NTSC cameras
            {
                // sets all dropdown lists for ShutterTime variable simultaneously
                SetValueMap("1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000", "ShutterTime");
                SetValueMap("4=15x|8=7.5x|15=4x|30=2x", "MaxExposure");
            }
            else //non-NTSC cameras
            {
                // sets the dropdown lists for ShutterTime variable
                SetValueMap("1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000", "ShutterTime");
                SetValueMap("3=16.7x|6=8.3x|12=4x|25=2x", "MaxExposure");
            }
        }
        #endregion //Exposure time

        #region Control Parameters
        private void HK_56532453C10E5CB57DAA4BC607312B38CD1C8A9C__OnGuiAction()
        {
            // This action and the next two each save one control parameter right away, with no
            // reload afterwards.
            Save("AUTO_LEVEL_ADJUST");
        }

        private void HK_1AFAA247733A1A4035C224A0099F25050E23E752__OnGuiAction()
        {
            Save("AUTO_PAN_SPEED");
        }

        private void HK_FF90F66289591BD0B82742EFB3F800F09A9D772C__OnGuiAction()
        {
            Save("PTZ_FIXED_SPEED");
        }
        #endregion //Control Parameters
        #region Inactivity Function

        private void HK_BCFB9617BCE2A851253FCBFB8FB6587D9663E87C__OnGuiAction()
        {
            // Each inactivity and pivot setting is saved on its own, and then CID is reloaded so
            // the page shows the values stored afterwards.
            Save("INACTIVITY");
            Reload(CID);
        }

        private void HK_EB4F602BE62F1B734B71048F03BE249BBE3464AC__OnGuiAction()
        {
            Save("INACTIVITY_PERIOD");
            Reload(CID);
        }

        private void HK_3D42C560943E2EC5E9C03AAAD30C623D3BFEB136__OnGuiAction()
        {
            Save("AUTO_PIVOT");
            Reload(CID);
        }
        #endregion //Inactivity Function
        #region Freeze Frame

        private void HK_B3622DD9C40BD089F30FD6CD7192ECA75C17FA2E__OnGuiAction()
        {
            // Freeze frame follows the same pattern: save the one setting, then reload CID.
            Save("FREEZE_FRAME");
            Reload(CID);
        }
        #endregion //Freeze Frame
        #region Video Overlay

        private void HK_E16AD468B53BB5E3F241D5F6F51B62EE943776E3__OnGuiAction()
        {
            // The overlay fields are saved and then reloaded one element at a time. Location is
            // the one that is saved without a reload.
            Save("Title");
            Reload("Title");
        }

        private void HK_62398D0A4F7B9243B3DF685A37B5F3B5C4B44FB3__OnGuiAction()
        {
            Save("Camera");
            Reload("Camera");
        }

        private void HK_F0965CCF18206C4B7C948FA95215858AE75568C4__OnGuiAction()
        {
            Save("Language");
            Reload("Language");
        }

        private void HK_EF11B0237A2ED48FB4F364996AB54DA59E015DA6__OnGuiAction()
        {
            Save("Location");
        }
        #endregion //Video Overlay

        #region Pixel count

        private void HK_0D528F8FCD74E2AC2611F3268AD20DEC6B20A350__OnGuiAction()
        {
            // Saving Brightness here sends that single setting as soon as the action fires.
            Save("Brightness");
        }

        private void HK_82D75DD587D304E3DFC03AED71BFEB4B542D0A15__OnGuiAction()
        {
            // Opens the page on the device's URL, which is taken from a system value.
            OpenInBrowser(GetSysVal("$device_http_url"), "pixelcount.htm");
        }
        #endregion

        #region IO ports

        /////////////////////////////////digital output Alarms/////////////////////////////////
        private void HK_50D67BECF52F1A35E744474BDBA415A0FC974DA5__OnValuesReceived()
        {
            // Only a state of exactly 1 shows "On"; 0 and any other number show "Off". The eleven
            // handlers below repeat this for IO_STATE_2 to IO_STATE_12 and Alarm/2 to Alarm/12.
            if (ConvertToInt32(Get("IO_STATE_1")) == 1)
            {
                Set("On", "Alarm/1");
            }
            else
            {
                Set("Off", "Alarm/1");
            }
        }

        private void HK_B1F6C6F259F27899D80D8F3227B516283B46E712__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_2")) == 1)
            {
                Set("On", "Alarm/2");
            }
            else
            {
                Set("Off", "Alarm/2");
            }
        }

        private void HK_3E6221657A8DB217C8B9425CDCD5CF516C9A8737__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_3")) == 1)
            {
                Set("On", "Alarm/3");
            }
            else
            {
                Set("Off", "Alarm/3");
            }
        }

        private void HK_D794F609DF503B8582619543F7B5320A16327AA8__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_4")) == 1)
            {
                Set("On", "Alarm/4");
            }
            else
            {
                Set("Off", "Alarm/4");
            }
        }

        private void HK_7426E9C9269F7D01E2AEA73E0A7FB1BE8CCBDB61__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_5")) == 1)
            {
                Set("On", "Alarm/5");
            }
            else
            {
                Set("Off", "Alarm/5");
            }
        }

        private void HK_89DDE28D431DBAE6A63277BACD185B7728B0F132__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_6")) == 1)
            {
                Set("On", "Alarm/6");
            }
            else
            {
                Set("Off", "Alarm/6");
            }
        }

        private void HK_6C1188475942877FBA7F762C443C7213415CD4C2__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_7")) == 1)
            {
                Set("On", "Alarm/7");
            }
            else
            {
                Set("Off", "Alarm/7");
            }
        }

        private void HK_CD0C31927C52C92D86F50D6DFB5230C32F2408E9__OnValuesReceived()
        {
            // Same rule for output 8: state 1 shows "On", anything else "Off".
            if (ConvertToInt32(Get("IO_STATE_8")) == 1)
            {
                Set("On", "Alarm/8");
            }
            else
            {
                Set("Off", "Alarm/8");
            }
        }

        private void HK_B8C775C0FCEB4EC4BA555C55BA9914824E97CC31__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_9")) == 1)
            {
                Set("On", "Alarm/9");
            }
            else
            {
                Set("Off", "Alarm/9");
            }
        }

        private void HK_66F77446B800C1C16234DBECDF61CE23AE8517BD__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_10")) == 1)
            {
                Set("On", "Alarm/10");
            }
            else
            {
                Set("Off", "Alarm/10");
            }
        }

        private void HK_ECC0BDB02091F7ECA39FEA4CB1A08CBFFF63814D__OnValuesReceived()
        {
            if (ConvertToInt32(Get("IO_STATE_11")) == 1)
            {
                Set("On", "Alarm/11");
            }
            else
            {
                Set("Off", "Alarm/11");
            }
        }

        private void HK_57C9A2385336D1165FBC3D78628B136571115A2A__OnValuesReceived()
        {
            // Last of the twelve: IO_STATE_12 drives Alarm/12 the same way.
            if (ConvertToInt32(Get("IO_STATE_12")) == 1)
            {
                Set("On", "Alarm/12");
            }
            else
            {
                Set("Off", "Alarm/12");
            }
        }

        #endregion //IO Ports

        #region MPEG-4 profiles


        private void HK_9553F10F74A1B9DC8B3FB4C1C23C96323CBF6B0D__OnSave()
        {
            // When the encoder settings changed, the selection is taken out of this save. The
            // encoder element's values-sent handler saves it once those settings have gone out.
            if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_ADEIP_1_0", "EncoderChanged")))
            {
                SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
            }

        }

        private void HK_48F781D2323B66900B266A1C5579068ACDBC726E__OnValuesReceived()
        {
            // fill the profile dropdown list
            SetValueMap(Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_1_ACTIVE_PROFILE_STREAM_1");

            // The hidden _VC element holds the selection. The visible dropdown mirrors it, showing
            // a multiple value when the devices differ.
            if (MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1_VC"))
            {
                SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1");
            }
            else
            {
                Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_1_VC"), "ENC_1_ACTIVE_PROFILE_STREAM_1");
                // After the dropdown is set, Value is copied to the encoder element's preset field
                // so both elements point at the same profile.
                Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_ADEIP_1_0/MPEG4_ENCODER_PRESET");
            }
        }

        private void HK_718C09231637CF3F65F02344C85E3B085D7C2896__OnGuiAction()
        {
            // A new dropdown choice is passed to the encoder element first. It is then copied into
            // the _VC element and marked changed, so the next save picks it up.
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_ADEIP_1_0/MPEG4_ENCODER_PRESET");

            Enable(true, "$buttonset");

            Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_1"), "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
            SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
        }

        /// <summary>
        /// OnValuesSended: 
        /// SaveElement
        /// </summary>
        private void HK_ED6D37964BC90D961BB8A00EC8AEB9C7311230A4__OnValuesSended()
        {
            // Runs after values have been sent. The selection that the save handler left out is
            // saved now, and only if the encoder settings changed.
            if (ConvertToBool(ExecMethod("EncoderChanged")))
            {
                Save("../MPEG_4_ENCODER_PROFILE_SEL_ADEIP_1_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
            }
        }

        /// <summary>
        /// EncoderChanged: 
        /// Returns:Changed
        /// </summary>
        private bool HK_C894BE5352D6E0D0304F51DC0A808DA56A4A729D__EncoderChanged()
        {
            // Returns the result of Changed over the eight encoder settings listed here. The save
            // handler and the values-sent handler both use it.
            return Changed("CONF_MPEG4_NAME",
                    "CONF_MPEG4_BANDWIDTH_KBPS",
                    "CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT",
                    "CONF_MPEG4_AVC_P_FRAME_QUANT",
                    "CONF_MPEG4_INTRA_FRAME_DISTANCE",
                    "CONF_MPEG4_FRAME_SKIP_RATIO",
                    "CONF_MPEG4_RESOLUTION",
                    "CONF_MPEG4_AVC_DEBLOCKING_ENABLE");
        }

        /// <summary>
        /// OnValuesSaved: 
        /// ReloadElement
        /// </summary>
        private void HK_253289EC43D76DD9C0E027D39B1475811FC3356A__OnValuesSaved()
        {
            // Reloads the whole page after a save, so every element shows the stored values.
            Reload("PAGE");
        }

        /// <summary>
        /// OnGuiAction: 
        /// SetElement, SaveElement
        /// </summary>
        private void HK_2A8E7F580ABA08DA319DE059863C0424B407EE6B__OnGuiAction()
        {
            // The defaults flag and the active-profile selection are saved in a single call.
            Set(true, "CONF_MPEG4_DEFAULTS");
            Save("CONF_MPEG4_DEFAULTS", "../MPEG_4_ENCODER_PROFILE_SEL_ADEIP_1_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
        }
        #endregion


        #region Network Configuration

        /// <summary>
        /// OnSave: 
        /// If there is at least one port switched off, check if HTTPS port is on, so that the user is not locked out
        /// </summary>
        private void HK_79FBEBC4A2A98D7D346F44A1185D84FEFAFDF73E__OnSave()
        {
            // Same check as the earlier save handler: both port elements must exist, and at least
            // one of them must be nonzero.
            bool exists = (Exists("Port/HTTP") && Exists("Port/HTTPS"));
            if (!exists) return;

            if (GetInt("Port/HTTP") == 0 && GetInt("Port/HTTPS") == 0)
            {
                ShowDialog("MessageBox", tr("You can switch off the HTTP port only if you have activated an HTTPS port."), tr("Warning"), "OK", "Warning");
                Abort("SAVE");
                return;
            }
        }

        /// <summary>
        /// OnValuesReceived: 
        /// UnConditionChildrenEnabilty
        /// </summary>
        private void HK_9E207148D2BCCBC8C15956B494D6787656EDE249__OnValuesReceived()
        {
            if (!Exists("DHCP/1"))
            {
                return;
            }

            bool enable;
            // As above, a multiple DHCP value counts as DHCP on and disables the static fields.
            if (MultipleValue("DHCP/1") || GetInt("DHCP/1") == 1)
            {
                enable = false;
            }
            else
            {
                enable = true;
            }

            // These paths have no "../", so the IP and DNS fields are children of this element.
            Enable(enable, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway");
            if (Exists("DNS/1"))
            {
                Enable(enable, "DNS/1");
            }
        }

        #endregion
    }
}
