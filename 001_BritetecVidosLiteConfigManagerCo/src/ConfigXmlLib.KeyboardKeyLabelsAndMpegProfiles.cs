/*
 * Event handlers for a device configuration form, each named for the form event it handles. They
 * work only through inherited helpers that read, write, flag, save and reload named configuration
 * values, some of them on other pages reached by relative paths. Two-line keyboard key labels are
 * split into two edit fields when values arrive and joined again on save; a GUI action on the
 * fields flags the label changed so that the save handler does the join. Other handlers map packed
 * device values onto single controls and back, fill choice lists by firmware version or system
 * values, and reset image or encoder settings. The MPEG-2 and MPEG-4 handlers split saving across
 * two pages: when the encoder page reports changes, the profile selection page clears the changed
 * flag on its active-profile values, and the encoder page saves them in its OnValuesSended
 * handler.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        /// <summary>
        /// Passes the new Value together with the monitor's line and coder paths to DeviceChanged
        /// on the IP matrix monitors page; the final true is passed through unchanged.
        /// </summary>
        private void HK_77025EA0EFA7319F28DDB7166B80C427E299F7B1__OnGuiAction()
        {
            ExecMethod("../IP_MATRIX_MONITORS_1_1", "DeviceChanged",  Value, "CONF_KBD_CONFIG_MONITOR10", "cm:CONF_KBD_CONFIG_MONITOR10:Line", "cm:CONF_KBD_CONFIG_MONITOR10:Coder", true);
        }

        /// <summary>
        /// Forwards a line change for monitor 10 to that page's LineChanged, with CID as the source
        /// and the coder path it should update.
        /// </summary>
        private void HK_A0A6692E588C75648465B60D967665BA690E75C4__OnGuiAction()
        {
            ExecMethod("../IP_MATRIX_MONITORS_1_1", "LineChanged",  "CONF_KBD_CONFIG_MONITOR10", CID, "cm:CONF_KBD_CONFIG_MONITOR10:Coder");
        }

        /// <summary>
        /// Opens the kbd_cameras.htm page under the device's HTTP base URL taken from the system
        /// value $device_http_url.
        /// </summary>
        private void HK_4366A1472EF6AD3B0584F8A2587D65B24C44320F__OnGuiAction()
        {
            OpenInBrowser(GetSysVal("$device_http_url"), "kbd_cameras.htm");
        }

        /// <summary>
        /// Joins the two edit lines into the one stored label, converting each from unicode to utf8
        /// and separating them with a newline, so KEY1L1 "F1" and KEY1L2 "Cam" are stored as
        /// "F1\nCam". The join runs only when CONF_KBD_KEY_LABEL1 is flagged changed, which the
        /// matching GUI action does.
        /// </summary>
        private void HK_13AFE4FF5F0BDE7E1ECC8A892F889094DEF75476__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL1"))
            {
                string newValue = ConvertTo(Get("KEY1L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY1L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL1");
            }
        }

        /// <summary>
        /// When MultipleValue reports differing values for CONF_KBD_KEY_LABEL1, both line fields
        /// are shown as multiple values; otherwise this handler does not touch them.
        /// </summary>
        private void HK_4A4330EFA6F3A6FEF7EC7D91C14B45C0C1C7F9EC__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL1"))
            {
                SetMultipleValue("KEY1L1", "KEY1L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Any edit of a label line enables the $buttonset controls and flags the whole label
        /// changed; without the flag the OnSave handler skips the join and the edit is not written
        /// back.
        /// </summary>
        private void HK_EDC24AE333F8CCB9A96DEF8EE4B6B3BA7430808B__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL1");
        }

        /// <summary>
        /// Same unicode-to-utf8 join as label 1, from KEY2L1 and KEY2L2 into CONF_KBD_KEY_LABEL2,
        /// run only when that label is flagged changed.
        /// </summary>
        private void HK_D2FCBB04440E26B2F22ECB5A5AF3A120D404324F__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL2"))
            {
                string newValue = ConvertTo(Get("KEY2L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY2L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL2");
            }
        }

        /// <summary>
        /// Shows both label-2 lines as multiple values when CONF_KBD_KEY_LABEL2 differs across the
        /// selection.
        /// </summary>
        private void HK_75BFC87D4D1734315684AA066588706F8D11B379__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL2"))
            {
                SetMultipleValue("KEY2L1", "KEY2L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 2 changed so its OnSave join runs.
        /// </summary>
        private void HK_21D7F2090F881641E4C0CB769E6E420F1C742058__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL2");
        }

        /// <summary>
        /// Joins KEY3L1 and KEY3L2 into CONF_KBD_KEY_LABEL3 on save when that label is flagged
        /// changed.
        /// </summary>
        private void HK_C9DD14AFCD7874F0502C934AEC606B9CE5687E05__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL3"))
            {
                string newValue = ConvertTo(Get("KEY3L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY3L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL3");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-3 lines.
        /// </summary>
        private void HK_671AF55ED072056CB4D70D3E8496D9EB39DAE518__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL3"))
            {
                SetMultipleValue("KEY3L1", "KEY3L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 3 changed and enables the $buttonset controls.
        /// </summary>
        private void HK_912E7B8FFC3611C6E12CE2378CFAC2A87907A5A7__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL3");
        }

        /// <summary>
        /// Joins KEY4L1 and KEY4L2 into CONF_KBD_KEY_LABEL4 when that label is flagged changed.
        /// </summary>
        private void HK_639F232846900C51B40ADD4BC3F3ABD672AF1686__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL4"))
            {
                string newValue = ConvertTo(Get("KEY4L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY4L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL4");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-4 lines.
        /// </summary>
        private void HK_3107D512CD9ACA32816B3000F8B331002BD0716B__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL4"))
            {
                SetMultipleValue("KEY4L1", "KEY4L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 4 changed for its save handler.
        /// </summary>
        private void HK_BC559BD88DE7CD9B1BAEE19B2BB4873CBDD6CF16__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL4");
        }

        /// <summary>
        /// Joins KEY5L1 and KEY5L2 into CONF_KBD_KEY_LABEL5 when that label is flagged changed.
        /// </summary>
        private void HK_C538950544CB2FA2CD45F0AB72FA9CEFCC366761__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL5"))
            {
                string newValue = ConvertTo(Get("KEY5L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY5L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL5");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-5 lines.
        /// </summary>
        private void HK_1676201C03E7D9FE4E02394F73117142ABBF09CF__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL5"))
            {
                SetMultipleValue("KEY5L1", "KEY5L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 5 changed for its save handler.
        /// </summary>
        private void HK_C043D44D44D5A415A848505FDBACC4531D27E704__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL5");
        }

        /// <summary>
        /// Joins KEY6L1 and KEY6L2 into CONF_KBD_KEY_LABEL6 when that label is flagged changed.
        /// </summary>
        private void HK_F5B9D11597819E53BFD71F6D14FB01CA19E754BC__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL6"))
            {
                string newValue = ConvertTo(Get("KEY6L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY6L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL6");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-6 lines.
        /// </summary>
        private void HK_13692FC35E1A4AF50AD65A75EB5C4B40F9C29423__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL6"))
            {
                SetMultipleValue("KEY6L1", "KEY6L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 6 changed for its save handler.
        /// </summary>
        private void HK_7E5A653F7C37C7D101AECF7B01A6F29557C04B6F__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL6");
        }

        /// <summary>
        /// Joins KEY7L1 and KEY7L2 into CONF_KBD_KEY_LABEL7 when that label is flagged changed.
        /// </summary>
        private void HK_BCC69CBAB0A35407E7A543FDE4DDA155EF56CCCD__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL7"))
            {
                string newValue = ConvertTo(Get("KEY7L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY7L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL7");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-7 lines.
        /// </summary>
        private void HK_5E08E491823B0D8CDF62112DF280DDC579880421__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL7"))
            {
                SetMultipleValue("KEY7L1", "KEY7L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 7 changed for its save handler.
        /// </summary>
        private void HK_626FFC25E8E6BE0F2789F6E48595D67D88072382__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL7");
        }

        /// <summary>
        /// Joins KEY8L1 and KEY8L2 into CONF_KBD_KEY_LABEL8 when that label is flagged changed.
        /// </summary>
        private void HK_F92B308AA22B4288A71D6F1DEC0290CB013CFB33__OnSave()
        {
            if (Changed("CONF_KBD_KEY_LABEL8"))
            {
                string newValue = ConvertTo(Get("KEY8L1"), "unicode", "utf8") + "\n" + ConvertTo(Get("KEY8L2"), "unicode", "utf8");
                Set(newValue, "CONF_KBD_KEY_LABEL8");
            }
        }

        /// <summary>
        /// Multiple-value display for the two label-8 lines.
        /// </summary>
        private void HK_C6DB3D90B2619061DCE187F81CF60AA32157AA06__OnValuesReceived()
        {
            if (MultipleValue("CONF_KBD_KEY_LABEL8"))
            {
                SetMultipleValue("KEY8L1", "KEY8L2");
            }
            else
            {
            }
        }

        /// <summary>
        /// Flags label 8 changed for its save handler.
        /// </summary>
        private void HK_ABB2264E076E11E02B820E95FDD4C7944AD96677__OnGuiAction()
        {
            Enable(true, "$buttonset");
            SetChanged(true, "CONF_KBD_KEY_LABEL8");
        }

        /// <summary>
        /// PlaybackCtrl shows only bit 0 of the integer value of CID; the other bits are not
        /// displayed here.
        /// </summary>
        private void HK_C0D191E78A608CAE1119E8DCAB77ADB43D03F269__OnValuesReceived()
        {
            if (MultipleValue(CID))
            {
                SetMultipleValue("PlaybackCtrl");
            }
            else
            {
                Set(GetBitFromIntValue(CID, 0), "PlaybackCtrl");
            }
        }

        /// <summary>
        /// Writes the checkbox state into bit 0 of DECPermissions. If DECPermissions is 6 and the
        /// box is ticked, bit 0 is set and the value becomes 7. Clearing the changed flag on CID
        /// and setting it on DECPermissions means DECPermissions is the value flagged for the next
        /// save.
        /// </summary>
        private void HK_9E418135F030648234E6B2B3A213E981E7ABA10B__OnGuiAction()
        {
            SetBitToIntValue("DECPermissions", 0, ConvertToBool(Value));
            SetChanged(false, CID);
            SetChanged(true, "DECPermissions");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// The checkbox is ticked only when LoggingDuration is above 1, so both 1 and 0 show as off
        /// and 1440 shows as on; nothing is set when LoggingDuration does not exist.
        /// </summary>
        private void HK_FC90C587B21CF846E27D8AA81B86A8FB184CBF61__OnValuesReceived()
        {
            if (Exists("LoggingDuration"))
            {
                bool activated = false;

                if (GetInt("LoggingDuration") > 1)
                {
                    activated = true;
                }

                Set(activated, "LoggingDurationCtrl");
            }
        }

        /// <summary>
        /// Turning logging on writes 1440, which is 24 × 60 and matches the 24 hours in the
        /// message, while turning it off writes 1. The value is saved at once rather than through
        /// the button set: the buttons are disabled, CID is no longer flagged changed, and the page
        /// reloads after 1000 so the checkbox is derived again from the stored value.
        /// </summary>
        private void HK_D3BE06F2024CA270B8808F324A0266C013861232__OnGuiAction()
        {
            if (GetBool("LoggingDurationCtrl"))
            {
                ShowDialog("MessageBox", tr("Logging active for 24 hours"), tr("Logging"), "OK", "Information");
                Set(1440, "LoggingDuration");
            }
            else
            {
                ShowDialog("MessageBox", tr("Logging deactivated"), tr("Logging"), "OK", "Information");
                Set(1, "LoggingDuration");
            }

            SetChanged(false, CID);
            Enable(false, "$buttonset");
            Save("LoggingDuration");
            Reload(1000, "PAGE");
        }

        /// <summary>
        /// Derives VideoFormat from two bytes of CONF_VIDEO_INPUT_FORMAT_EX. If byte 0 is 1, the
        /// format shows as 0; otherwise byte 1 is shown directly, for example 3. If MultipleBits
        /// reports that either byte differs across the selection, the control shows a multiple
        /// value instead. Tooltips of the restore and factory-default controls are refreshed as
        /// well.
        /// </summary>
        private void HK_E5FC62AFDF09338274DA0FAF3167501122FBE0FF__OnValuesReceived()
        {
            if (MultipleBits("CONF_VIDEO_INPUT_FORMAT_EX", 0, 0, 7))
            {
                SetMultipleValue("VideoFormat");
            }
            else if (GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 0) == 1)
            {
                Set(0, "VideoFormat");
            }
            else if (MultipleBits("CONF_VIDEO_INPUT_FORMAT_EX", 1, 0, 7))
            {
                SetMultipleValue("VideoFormat");
            }
            else
            {
                Set(GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 1), "VideoFormat");
            }

            SetAttribute(GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
            SetAttribute(GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");
        }

        /// <summary>
        /// Reverses the mapping of the values-received handler: choosing 0 writes 1 into byte 0,
        /// and any other choice writes the chosen value into byte 1, so both round-trip to the same
        /// VideoFormat. The first SetByte call uses position -2 and always runs before either
        /// branch.
        /// </summary>
        private void HK_B29F7C935FA5A7E99A026D8BAB5743FDDFF30869__OnGuiAction()
        {
            SetByte(0, "CONF_VIDEO_INPUT_FORMAT_EX", -2);
            
            if (ConvertToInt32(Value) == 0)
            {
                SetByte(1, "CONF_VIDEO_INPUT_FORMAT_EX", 0);
            }
            else
            {
                SetByte(Value, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
            }

            SetChanged(false, CID);
            SetChanged(true, "CONF_VIDEO_INPUT_FORMAT_EX");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Saves CID immediately instead of waiting for the button set.
        /// </summary>
        private void HK_9A24BD2D88BF0DDD14438F6ED8CD86C536C0C668__OnGuiAction()
        {
            Save(CID);
        }

        /// <summary>
        /// Resets brightness, contrast and saturation to 128, saves the three values at once and
        /// reloads the /Image/Color page.
        /// </summary>
        private void HK_3E8944B8DA6990A47525FB38CECFB4D015E791C5__OnGuiAction()
        {
            Set(128, "Brightness", "Contrast", "Saturation");
            Save("Brightness", "Contrast", "Saturation");
            Reload("/Image/Color");
        }

        /// <summary>
        /// The frame-rate list comes from the base frame rate and video format. Its value map is
        /// set before the I-frame distance map is computed, because that computation takes
        /// "FrameRate" as one of its inputs.
        /// </summary>
        private void HK_00EA3689A1ED1EE396776B53492821BAEA381AC0__OnValuesReceived()
        {
            string fps_map = GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE", "/Video/CONF_VIN_FORMAT", null, 30);
            SetValueMap(fps_map, "FrameRate");
            fps_map = GetIFrameDistnaceMap("", "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate", "/Video/CONF_VIN_FORMAT", null, 30);
            SetValueMap(fps_map, "IFrameDistance");
        }

        /// <summary>
        /// Reloads the page after saving so the controls show the values the device now holds.
        /// </summary>
        private void HK_671118B0BDF47B2D3C0CBF81AF4C15E690E1E69C__OnValuesSaved()
        {
            Reload("PAGE");
        }

        /// <summary>
        /// Sets CONF_MPEG4_DEFAULTS to true and saves it in one step.
        /// </summary>
        private void HK_7AB31C278EB3B2A8E24FC21188D87D59E50C0C6E__OnGuiAction()
        {
            Set(true, "CONF_MPEG4_DEFAULTS");
            Save("CONF_MPEG4_DEFAULTS");
        }

        /// <summary>
        /// The longer baud-rate list, with 38400 added, is offered only when $fw_version_be(400)
        /// converts to true. The Keyboard function, stored as 251, is offered only when
        /// $isipmatrixavailable converts to true.
        /// </summary>
        private void HK_DA12D18D10AA1EF73D33AB9FC5A190BF5BB2529B__OnLoad()
        {
            if (ConvertToBool(GetSysVal("$fw_version_be(400)")))
            {
                SetValueMap("600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|38400=38400|57600=57600|115200=115200", "BaudRate");
            }
            else
            {
                SetValueMap("600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|57600=57600|115200=115200", "BaudRate");
            }

            if (ConvertToBool(GetSysVal("$isipmatrixavailable")))
            {
                SetValueMap("0=Terminal|255=Transparent data|251=Keyboard", "Function");
            }
            else
            {
                SetValueMap("0=Terminal|255=Transparent data", "Function");
            }
        }

        /// <summary>
        /// Maps the two stored serial values onto one Mode control. MODE_VAL 1 gives Mode 1;
        /// otherwise HD_MODE_VAL 0 gives Mode 2; any other pair leaves Mode as it was. When either
        /// stored value differs across the selection, Mode shows as multiple and is enabled.
        /// </summary>
        private void HK_42D75F7A139B8932D54D6C69C0BF3DFB4EB639BD__OnValuesReceived()
        {
            if (MultipleValue("CONF_SERIAL_PORT_MODE_VAL") || MultipleValue("CONF_SERIAL_PORT_HD_MODE_VAL"))
            {
                SetMultipleValue("Mode");
                Enable(true, "Mode");
            }
            else if (ConvertToInt32(Get("CONF_SERIAL_PORT_MODE_VAL")) == 1)
            {
                Set(1, "Mode");
            }
            else if (ConvertToInt32(Get("CONF_SERIAL_PORT_HD_MODE_VAL")) == 0)
            {
                Set(2, "Mode");
            }
        }

        /// <summary>
        /// Runs only when Mode holds a single value and is flagged changed. It then clears Mode's
        /// own flag and flags the two stored values instead. Mode 1 writes 1 and 0, and Mode 2
        /// writes 2 and 0; by the values-received mapping these read back as Mode 1 and Mode 2. Any
        /// other Mode writes nothing, but its flag is still cleared.
        /// </summary>
        private void HK_20A7BD3E875F0CA889E8189C4211424F521D718D__OnSave()
        {
            if (!MultipleValue("Mode"))
            {
                if (Changed("Mode"))
                {
                    SetChanged(false, "Mode");
                }
                else
                {
                    return;
                }

                switch (ConvertToInt32(Get("Mode")))
                {
                    case 1:
                        Set(1, "CONF_SERIAL_PORT_MODE_VAL");
                        Set(0, "CONF_SERIAL_PORT_HD_MODE_VAL");
                        SetChanged(true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL");
                        break;

                    case 2:
                        Set(2, "CONF_SERIAL_PORT_MODE_VAL");
                        Set(0, "CONF_SERIAL_PORT_HD_MODE_VAL");
                        SetChanged(true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL");
                        break;
                }
            }
        }

        /// <summary>
        /// Sets Mode to 1 and enables the $buttonset controls, so the Mode save handler maps the
        /// choice to the two stored values.
        /// </summary>
        private void HK_32576CA76418CCB52D6F84642A6A0BD5F7284029__OnGuiAction()
        {
            Set(1, "Mode");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Offers more aspect ratios from higher firmware versions: 9:16 and 3:4 from 00000600, and
        /// 1:1, stored as 100, from 03000622. The stored value is copied into the control after the
        /// map is set.
        /// </summary>
        private void HK_4EF0574EB1243886A10D480E10AFDBD789B80411__OnValuesReceived()
        {
            if (IsFirmwareVersion(">=", "03000622"))
            {
                SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4|100=1:1", "CONF_ASPECT_RATIO_CTRL");
            }
            else if (IsFirmwareVersion(">=", "00000600"))
            {
                SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4", "CONF_ASPECT_RATIO_CTRL");
            }
            else
            {
                SetValueMap("0=4:3|1=16:9", "CONF_ASPECT_RATIO_CTRL");
            }

            if (MultipleValue("CONF_ASPECT_RATIO"))
            {
                SetMultipleValue("CONF_ASPECT_RATIO_CTRL");
            }
            else
            {
                Set(Get("CONF_ASPECT_RATIO"), "CONF_ASPECT_RATIO_CTRL");
            }
        }

        /// <summary>
        /// Resets contrast, saturation and brightness to 127, saves them and reloads with an empty
        /// path.
        /// </summary>
        private void HK_C6733CDE7A22705582C4E1F0B7E8081BF8072DB6__OnGuiAction()
        {
            Set(127, "Contrast", "Saturation", "Brightness");
            Save("Contrast", "Saturation", "Brightness");
            Reload("");
        }

        /// <summary>
        /// Opens the Snapshot dialog with argument 1.
        /// </summary>
        private void HK_45A17EC2B8276C6403A38CD82DBC412452032A3A__OnGuiAction()
        {
            ShowDialog("Snapshot", 1);
        }

        /// <summary>
        /// When the MPEG-2 encoder page reports changes, this clears the changed flag on
        /// ACTIVE_PROFILE_MPEG2 so this save skips it; the encoder page's OnValuesSended handler
        /// saves it instead.
        /// </summary>
        private void HK_ED0046E6D8B8D36F93A5B782139EA6B3B20B1684__OnSave()
        {
            if (ConvertToBool(ExecMethod("../MPEG_2_ENCODER_VJ1000_1_1", "EncoderChanged")))
            {
                SetChanged(false, "ACTIVE_PROFILE_MPEG2");              
            }
        }

        /// <summary>
        /// Copies the received value into the encoder page's MPEG2_ENCODER_PRESET so both pages
        /// show the same preset.
        /// </summary>
        private void HK_86F4F0435BA57808A219C1B34FE71F147F51EA06__OnValuesReceived()
        {
            Set(Value, "../MPEG_2_ENCODER_VJ1000_1_1/MPEG2_ENCODER_PRESET");
        }

        /// <summary>
        /// Copies the chosen value into the encoder page's preset and enables the $buttonset
        /// controls so the change can be saved.
        /// </summary>
        private void HK_07FE783BAB534F15C9590945E835931FE207F003__OnGuiAction()
        {
            Set(Value, "../MPEG_2_ENCODER_VJ1000_1_1/MPEG2_ENCODER_PRESET");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Saves the active MPEG-2 profile on the selection page only when EncoderChanged reports
        /// an edit.
        /// </summary>
        private void HK_8B024E87976E1E14812D4B7EDC7F02CA31A8EB2C__OnValuesSended()
        {
            if (ConvertToBool(ExecMethod("EncoderChanged")))
            {
                Save("../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2");
            }
        }

        /// <summary>
        /// True when any of the listed MPEG-2 encoder values is flagged changed; both the profile
        /// page's save handler and this page's OnValuesSended handler depend on it.
        /// </summary>
        private bool HK_F6F1BFD5D92F33449A0D83E2AC128BBBE7164FFE__EncoderChanged()
        {
            return Changed("CONF_MPEG2_NAME", "CONF_MPEG2_BANDWIDTH_KBPS", "CONF_MPEG2_BITRATE_CTRL", "CONF_MPEG2_GOP_STRUCTURE", "CONF_MPEG2_GOP_LENGTH", "CONF_MPEG2_STREAM_FORMAT", "CONF_MPEG2_RESOLUTION");
        }

        /// <summary>
        /// Sets the MPEG-2 defaults flag and saves it in the same call as the active profile.
        /// </summary>
        private void HK_7B53D8DAA9F2F0F14D7696B9139B0B6DDEAC6D5C__OnGuiAction()
        {
            Set(true, "CONF_MPEG2_DEFAULTS");
            Save("CONF_MPEG2_DEFAULTS", "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2");
        }

        /// <summary>
        /// When the MPEG-4 encoder page reports changes, clears the changed flag on both active
        /// stream profiles so its OnValuesSended handler saves them instead.
        /// </summary>
        private void HK_F03B48A07A5588A92E09D149DBE1F0F679F252FA__OnSave()
        {
            if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1", "EncoderChanged")))
            {
                SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");   
            }
        }

        /// <summary>
        /// Copies the received value into that encoder page's MPEG4_ENCODER_PRESET.
        /// </summary>
        private void HK_DA0C3E098337C04D0002E7AFE7C9D57893E68289__OnValuesReceivedCtrl()
        {
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1/MPEG4_ENCODER_PRESET");
        }

        /// <summary>
        /// Copies the chosen value into the encoder page's preset and enables the $buttonset
        /// controls.
        /// </summary>
        private void HK_71121010B231950776B5C4C99AC9EB65542908F2__OnGuiAction()
        {
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP1000_1_1/MPEG4_ENCODER_PRESET");
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// Saves both active stream profiles on the ProfileSelection page only when EncoderChanged
        /// reports an edit.
        /// </summary>
        private void HK_69755688B03971F57BA90C6B9F80AFD2C353C467__OnValuesSended()
        {
            if (ConvertToBool(ExecMethod("EncoderChanged")))
            {
                Save("../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2");
            }
        }

        /// <summary>
        /// Also counts the G711 audio value on the AudioStream page as an encoder change, so an
        /// edit there alone also triggers the profile save.
        /// </summary>
        private bool HK_41974912F9FFF938648E668D3A28323DE43E9821__EncoderChanged()
        {
            return Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_I_FRAME_QUANT", "CONF_MPEG4_P_FRAME_QUANT", "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION", "CONF_MPEG4_FIELD_MODE", "../AudioStream/CONF_AUDIO_G711");
        }

        /// <summary>
        /// Sets the MPEG-4 defaults flag and saves it in the same call as both active stream
        /// profiles.
        /// </summary>
        private void HK_EC26A2C990DA07425347CAC146AC528C1C1AB182__OnGuiAction()
        {
            Set(true, "CONF_MPEG4_DEFAULTS");
            Save("CONF_MPEG4_DEFAULTS", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2");
        }

        /// <summary>
        /// Same deferral as the other MPEG-4 page: both stream profiles lose their changed flag
        /// when this encoder page's EncoderChanged returns true.
        /// </summary>
        private void HK_5A0858CEFE346923B54C51D2AC373D603B88E4E8__OnSave()
        {
            if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1", "EncoderChanged")))
            {
                SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");  
            }
        }

        /// <summary>
        /// Copies the received value into this encoder page's MPEG4_ENCODER_PRESET.
        /// </summary>
        private void HK_928C487F558DD53995068747247FA76A618D1309__OnValuesReceived()
        {
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1/MPEG4_ENCODER_PRESET");
        }

        /// <summary>
        /// Copies the chosen value into this encoder page's preset and enables the $buttonset
        /// controls.
        /// </summary>
        private void HK_E996B09E5BA2CD7CFCAD2F8CC6C270088B5D4F99__OnGuiAction()
        {
            Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_GEN4_VIPX1_1_1/MPEG4_ENCODER_PRESET");
            Enable(true, "$buttonset");
        }
    }
}
