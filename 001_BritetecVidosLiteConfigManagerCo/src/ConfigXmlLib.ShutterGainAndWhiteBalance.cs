/*
 * Handlers for one device settings page: encoder profile, shutter, gain, day/night, white balance,
 * relay, network and multicast streaming. OnValuesReceived handlers run as values arrive and set
 * which controls are enabled, plus their labels, ranges and shown values, based on mode fields.
 * OnGuiAction handlers write user edits back with Set and Save, then Reload the affected items.
 * Several pairs share one display control: the received handler copies the active mode's backing
 * key into it, and the GUI handler writes it back to the key the current mode selects. Each such
 * pair must keep the same mode-to-key mapping.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib {
    public partial class ConfigXmlLib : ConfigXmlLibBase {
        private void HK_7F427349A796E0DB3F73095E892EDDECEA165746__OnValuesReceived() {
            // The value map method on the autodetect profile item runs first, then the value is
            // copied into the target. When CID holds multiple values, SetMultipleValue is used
            // instead of copying a single Value.
            ExecMethod("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT", "SetCoderVideoOperationModeValueMap", "CTRL_CODER_VIDEO_OPERATION_MODE_S2");
            if (MultipleValue(CID))
                SetMultipleValue("CTRL_CODER_VIDEO_OPERATION_MODE_S2");
            else
                Set(Value, "CTRL_CODER_VIDEO_OPERATION_MODE_S2");
        }

        /// <summary>
        /// Clears the changed flag on this control and marks the backing key as changed instead, so
        /// the edit is tracked on CODER_VIDEO_OPERATION_MODE_S2 rather than on this control.
        /// </summary>
        private void HK_E15356C0635884290D7F5DF7EEAD3D6F4EB6911D__OnGuiAction() {
            SetChanged(false, CID);
            Set(Value, "CODER_VIDEO_OPERATION_MODE_S2");
            SetChanged(true, "CODER_VIDEO_OPERATION_MODE_S2");
            Enable(true, "$buttonset");
        }

        private void HK_DB3CDBAB73C4CB9F7848FD35801756B4E2036D18__OnValuesReceived() {
            // Fills the preset control's value map from a field of the profile collection on the
            // autodetect item.
            SetValueMap(Get("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value"), "MPEG4_ENCODER_PRESET");
        }

        private void HK_FCE7EBBD379A96C7468A476459160FDD29C24E24__OnValuesSended() {
            // Both active stream profile entries are saved only when EncoderChanged reports true.
            if (ConvertToBool(ExecMethod("EncoderChanged")))
                Save("../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_1_VC", "../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_2_VC");
        }

        /// <summary>
        /// Passes eight encoder keys to Changed; the result decides whether the OnValuesSended
        /// handler above saves the profiles.
        /// </summary>
        private bool HK_40DEA9FB40B677062F080EFBBDB332C509BD62AF__EncoderChanged() {
            return Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT", "CONF_MPEG4_AVC_DEBLOCKING_ENABLE", "CONF_VIDEO_QUALITY", "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION");
        }

        private void HK_0768C8B792F02C116F9F38AEDAEB79E9D7F7540E__OnGuiAction() {
            // The defaults flag is set before the Save call so it is stored together with both
            // active profile entries.
            Set(true, "CONF_MPEG4_DEFAULTS");
            Save("CONF_MPEG4_DEFAULTS", "../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_1_VC", "../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT/ACTIVE_PROFILE_STREAM_2_VC");
        }

        private void HK_2E3995D426919F3F38D901CE233AFEC32BDA38FE__OnGuiAction() {
            // Only a Yes answer sends the command and reloads the page; any other answer leaves
            // everything untouched.
            if (ShowDialog("MessageBox", tr("Do you want to set the settings of the current scene mode to their default values?"), tr("Question"), "YesNo", "Question") == System.Windows.Forms.DialogResult.Yes) {
                Send("bicom:0004020080us");
                Reload("PAGE");
            }
        }

        private void HK_3EB8CAD3BAB96E4B221B005977FFA2061FA17A2D__OnGuiAction() {
            // DefaultShutterTime's label and content depend on Mode, so the shutter keys are
            // reloaded after Mode is saved.
            Save("Mode");
            Reload("SHUTTER_SPEED", "SHUTTER_AUTO", "Mode", "DefaultShutterTime", "Sensitivity");
        }

        /// <summary>
        /// Turns a stored shutter value into an index for DefaultShutterTime, with paired values
        /// sharing one index. For example, 50 and 60 both map to 0, and 120 maps to 1. Mode 0 reads
        /// SHUTTER_SPEED and disables Sensitivity. Mode 1 reads SHUTTER_AUTO and enables both
        /// controls. Mode 2 also reads SHUTTER_AUTO but disables both. Any other mode changes
        /// nothing.
        /// </summary>
        private void HK_D7C0D035E154101B8435EA9B0921AC188D39BFF6__OnValuesReceived() {
            if (ConvertToInt32(Value) == 0) {
                Enable(true, "DefaultShutterTime");
                Enable(false, "Sensitivity");
                SetLabel(tr("Fixed shutter"), "DefaultShutterTime");
                Set(GetFromValueMap(Get("SHUTTER_SPEED"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), "DefaultShutterTime");
            }
            else if (ConvertToInt32(Value) == 1) {
                Enable(true, "DefaultShutterTime");
                Enable(true, "Sensitivity");
                SetLabel(tr("Default shutter"), "DefaultShutterTime");
                Set(GetFromValueMap(Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), "DefaultShutterTime");
            }
            else if (ConvertToInt32(Value) == 2) {
                Enable(false, "DefaultShutterTime");
                Enable(false, "Sensitivity");
                SetLabel(tr("Default shutter"), "DefaultShutterTime");
                Set(GetFromValueMap(Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7"), "DefaultShutterTime");
            }
        }

        /// <summary>
        /// Maps the index back to a shutter value, which is not the exact inverse of the read map.
        /// A stored 60 shows as index 0 and is written back as 50. Mode 0 writes SHUTTER_SPEED;
        /// every other mode, including 2, writes SHUTTER_AUTO.
        /// </summary>
        private void HK_1B9A3EAD1E8E1A34A33C18C385B6E811D86F6D4E__OnGuiAction() {
            SetChanged(false, "DefaultShutterTime");
            if (ConvertToInt32(Get("Mode")) == 0) {
                Set(GetFromValueMap(Get("DefaultShutterTime"), "0=50|1=100|2=250|3=500|4=1000|5=2000|6=5000|7=10000"), "SHUTTER_SPEED");
                Save("SHUTTER_SPEED");
            }
            else {
                Set(GetFromValueMap(Get("DefaultShutterTime"), "0=50|1=100|2=250|3=500|4=1000|5=2000|6=5000|7=10000"), "SHUTTER_AUTO");
                Save("SHUTTER_AUTO");
            }
        }

        private void HK_515EC34C098CB7C8B84199C353F49D5D75954B0F__OnGuiAction() {
            Save("Sensitivity");
        }

        /// <summary>
        /// MAX_FIXED_GAIN's label and value follow AGC, so the gain keys are reloaded after AGC is
        /// saved.
        /// </summary>
        private void HK_873E811C05B49D1105274302591AA298C4F560EB__OnGuiAction() {
            Save("AGC");
            Reload("AGC_AUTO_MAX", "AGC_MANUAL", "AGC", "MAX_FIXED_GAIN");
        }

        /// <summary>
        /// With AGC 0, MAX_FIXED_GAIN shows AGC_MANUAL; with AGC 1, it shows AGC_AUTO_MAX. Any
        /// other value leaves the label and value as they were.
        /// </summary>
        private void HK_4A6816482C3A6ABAA5A87F0D4DA42C136233D4FC__OnValuesReceived() {
            if (ConvertToInt32(Value) == 0) {
                SetLabel(tr("Fixed gain"), "MAX_FIXED_GAIN");
                Set(Get("AGC_MANUAL"), "MAX_FIXED_GAIN");
            }
            else if (ConvertToInt32(Value) == 1) {
                SetLabel(tr("Maximum gain"), "MAX_FIXED_GAIN");
                Set(Get("AGC_AUTO_MAX"), "MAX_FIXED_GAIN");
            }
        }

        /// <summary>
        /// Writes back to AGC_MANUAL only when AGC is 0; any other AGC value writes AGC_AUTO_MAX.
        /// </summary>
        private void HK_5ADD19E82EB943F84A97FB113F0B51D9D859BB29__OnGuiAction() {
            SetChanged(false, "MAX_FIXED_GAIN");
            if (ConvertToInt32(Get("AGC")) == 0) {
                Set(Get("MAX_FIXED_GAIN"), "AGC_MANUAL");
                Save("AGC_MANUAL");
            }
            else {
                Set(Get("MAX_FIXED_GAIN"), "AGC_AUTO_MAX");
                Save("AGC_AUTO_MAX");
            }
        }

        private void HK_22787C15C711F72CC6B4739CA6A37C50345E7211__OnGuiAction() {
            // Opens the area selection dialog with "BLC" as its argument; nothing is saved here.
            ShowDialog("PictureAreaSelection", "BLC");
        }

        private void HK_4A77D4E35D00543BA724046A62921E895DC9FCBD__OnGuiAction() {
            // Saves the mode and reloads the whole page.
            Save("Mode");
            Reload("PAGE");
        }

        /// <summary>
        /// Mode 0 disables all three controls, mode 1 enables only IR_CONTRAST, and mode 2 enables
        /// all three. Other values leave them unchanged.
        /// </summary>
        private void HK_F8D83E23F499EB44E42AC5447DE37660DC98410E__OnValuesReceived() {
            if (ConvertToInt32(Value) == 0) {
                Enable(false, "SwitchBackThreshold");
                Enable(false, "DayNight/Priority");
                Enable(false, "IR_CONTRAST");
            }
            else if (ConvertToInt32(Value) == 1) {
                Enable(false, "SwitchBackThreshold");
                Enable(false, "DayNight/Priority");
                Enable(true, "IR_CONTRAST");
            }
            else if (ConvertToInt32(Value) == 2) {
                Enable(true, "SwitchBackThreshold");
                Enable(true, "DayNight/Priority");
                Enable(true, "IR_CONTRAST");
            }
        }

        /// <summary>
        /// Same pattern as the next handlers: save one key, then reload this control so it shows
        /// the stored value.
        /// </summary>
        private void HK_BB2241085DFDCDCB6360A50A3D016EFD5948FDB0__OnGuiAction() {
            Save("SwitchBackThreshold");
            Reload(CID);
        }

        private void HK_9D7AA8CA49AB971A7A432E1D2A38CA6A3C8D1E36__OnGuiAction() {
            Save("DayNight/Priority");
            Reload(CID);
        }

        private void HK_E40D6862B965B3E150EB4EF9B50309CE91798A42__OnGuiAction() {
            Save("IR_CONTRAST");
            Reload(CID);
        }

        /// <summary>
        /// White balance mode starts disabled; the status-aware handler below decides whether it
        /// becomes enabled.
        /// </summary>
        private void HK_EB554AD4E7900459109F07D48A541772CEB88C31__OnLoad() {
            Enable(false, "WhiteBalance/Mode");
        }

        /// <summary>
        /// A failed status, every device type ID matching 0x3f, or WHITE_BALANCE_POSSIBLE being
        /// multiple-valued or 0 each disable all six colour controls. Otherwise only mode, red and
        /// blue are enabled here. COLOUR_SPEED, green and saturation are left to the mode handler
        /// below.
        /// </summary>
        private void HK_F4DB4A85ACCDF0375AF07BF944FCC65ABC567346__OnValuesReceived(ConfigXmlLibBase.Status status) {
            if (status == ConfigXmlLibBase.Status.Ok) {
                if (AllDeviceTypeIDsMatch(0x3f))
                    Enable(false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Color/Saturation");
                else if (MultipleValue("WHITE_BALANCE_POSSIBLE") || ConvertToInt32(Get("WHITE_BALANCE_POSSIBLE")) == 0)
                    Enable(false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Color/Saturation");
                else
                    Enable(true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain");
            }
            else
                Enable(false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Color/Saturation");
        }

        private void HK_6AA9002E32D11B0EB5A36B783E79508079DB5262__OnGuiAction() {
            Save("WhiteBalance/Mode");
            Reload(CID);
        }

        /// <summary>
        /// Bounds are set before values so that each loaded value fits its range. Mode 0 uses ±5
        /// with the AUTO paint keys and enables COLOUR_SPEED. Mode 3 uses ±5 with the HOLD paint
        /// keys. Mode 5 uses ±50 with the gain keys and is the only mode that enables green. Other
        /// modes change nothing.
        /// </summary>
        private void HK_4C01E03CE47A9EF22E870DD4D45C95FBDBD4A8F8__OnValuesReceived() {
            if (ConvertToInt32(Value) == 0) {
                Enable(true, "COLOUR_SPEED");
                Enable(false, "WhiteBalance/GGain");
                Enable(true, "WhiteBalance/Mode");
                Enable(true, "WhiteBalance/RGain");
                Enable(true, "WhiteBalance/BGain");
                Enable(true, "Color/Saturation");
                SetMin(-5, "WhiteBalance/RGain");
                SetMax(5, "WhiteBalance/RGain");
                SetMin(-5, "WhiteBalance/BGain");
                SetMax(5, "WhiteBalance/BGain");
                Set(Get("AUTO_RED_PAINT"), "WhiteBalance/RGain");
                Set(Get("AUTO_BLUE_PAINT"), "WhiteBalance/BGain");
            }
            else if (ConvertToInt32(Value) == 3) {
                Enable(false, "COLOUR_SPEED");
                Enable(false, "WhiteBalance/GGain");
                Enable(true, "WhiteBalance/Mode");
                Enable(true, "WhiteBalance/RGain");
                Enable(true, "WhiteBalance/BGain");
                Enable(true, "Color/Saturation");
                SetMin(-5, "WhiteBalance/RGain");
                SetMax(5, "WhiteBalance/RGain");
                SetMin(-5, "WhiteBalance/BGain");
                SetMax(5, "WhiteBalance/BGain");
                Set(Get("HOLD_RED_PAINT"), "WhiteBalance/RGain");
                Set(Get("HOLD_BLUE_PAINT"), "WhiteBalance/BGain");
            }
            else if (ConvertToInt32(Value) == 5) {
                Enable(false, "COLOUR_SPEED");
                Enable(true, "WhiteBalance/GGain");
                Enable(true, "WhiteBalance/Mode");
                Enable(true, "WhiteBalance/RGain");
                Enable(true, "WhiteBalance/BGain");
                Enable(true, "Color/Saturation");
                SetMin(-50, "WhiteBalance/RGain");
                SetMax(50, "WhiteBalance/RGain");
                SetMin(-50, "WhiteBalance/BGain");
                SetMax(50, "WhiteBalance/BGain");
                Set(Get("RED_GAIN"), "WhiteBalance/RGain");
                Set(Get("BLUE_GAIN"), "WhiteBalance/BGain");
                Set(Get("GREEN_GAIN"), "WhiteBalance/GGain");
            }
        }

        /// <summary>
        /// Saves COLOUR_SPEED and reloads this control.
        /// </summary>
        private void HK_24919073D1AEEE019D6A79A222979EA243B7AF31__OnGuiAction() {
            Save("COLOUR_SPEED");
            Reload(CID);
        }

        /// <summary>
        /// Uses the same mode-to-key mapping as the handler above. For a mode other than 0, 3 or 5,
        /// nothing is saved, but the changed flag is still cleared.
        /// </summary>
        private void HK_93924784AF3C7C37C7FD64E86950F52814A64C88__OnGuiAction() {
            SetChanged(false, "WhiteBalance/RGain");
            if (ConvertToInt32(Get("WhiteBalance/Mode")) == 0) {
                Set(Get("WhiteBalance/RGain"), "AUTO_RED_PAINT");
                Save("AUTO_RED_PAINT");
            }
            else if (ConvertToInt32(Get("WhiteBalance/Mode")) == 3) {
                Set(Get("WhiteBalance/RGain"), "HOLD_RED_PAINT");
                Save("HOLD_RED_PAINT");
            }
            else if (ConvertToInt32(Get("WhiteBalance/Mode")) == 5) {
                Set(Get("WhiteBalance/RGain"), "RED_GAIN");
                Save("RED_GAIN");
            }
        }

        /// <summary>
        /// Green has a backing key only in mode 5, so other modes only clear the flag.
        /// </summary>
        private void HK_0B12F1C932788BBE637F2A072C711F570B90259F__OnGuiAction() {
            SetChanged(false, "WhiteBalance/GGain");
            if (ConvertToInt32(Get("WhiteBalance/Mode")) == 5) {
                Set(Get("WhiteBalance/GGain"), "GREEN_GAIN");
                Save("GREEN_GAIN");
            }
        }

        /// <summary>
        /// Blue follows the same mode-to-key mapping as red.
        /// </summary>
        private void HK_023A9EC8171CAE45D1E7039F8B9850D66310A14C__OnGuiAction() {
            SetChanged(false, "WhiteBalance/BGain");
            if (ConvertToInt32(Get("WhiteBalance/Mode")) == 0) {
                Set(Get("WhiteBalance/BGain"), "AUTO_BLUE_PAINT");
                Save("AUTO_BLUE_PAINT");
            }
            else if (ConvertToInt32(Get("WhiteBalance/Mode")) == 3) {
                Set(Get("WhiteBalance/BGain"), "HOLD_BLUE_PAINT");
                Save("HOLD_BLUE_PAINT");
            }
            else if (ConvertToInt32(Get("WhiteBalance/Mode")) == 5) {
                Set(Get("WhiteBalance/BGain"), "BLUE_GAIN");
                Save("BLUE_GAIN");
            }
        }

        /// <summary>
        /// Saturation, locking, on-screen display and LED handlers all save their key and then
        /// reload this control.
        /// </summary>
        private void HK_923BEF8CE240243F450BE6BF66A6BF947D927172__OnGuiAction() {
            Save("Color/Saturation");
            Reload(CID);
        }

        private void HK_242D86687F9AC1854E85B45C401F3BC99FD16B2D__OnGuiAction() {
            Save("INST_LOCKING");
            Reload(CID);
        }

        private void HK_52FB51D783B764928033F0E8AC34AC000E7FB87F__OnGuiAction() {
            Save("DEVICE_OSD");
            Reload(CID);
        }

        private void HK_9BCE61717130D1736ED94EBB5465EB6510BAE57A__OnGuiAction() {
            Save("CameraLED");
            Reload(CID);
        }

        /// <summary>
        /// Only a Yes answer sends the command; unlike the scene reset above, no reload follows.
        /// </summary>
        private void HK_D4AFF0C459D9173E546A326590A113F703DAD503__OnGuiAction() {
            if (ShowDialog("MessageBox", tr("All settings will be reset including the IP address settings. IP connection will be lost. Are you sure?"), tr("Warning"), "YesNo", "Warning") == System.Windows.Forms.DialogResult.Yes)
                Send("bicom:0002017080us");
        }

        /// <summary>
        /// Copies the output source into the relay idle control and then clears its changed flag,
        /// so loading the value does not count as a user edit.
        /// </summary>
        private void HK_A8CBF5422F69FE30CF5C41F62F38C2913B67548A__OnValuesReceived() {
            Set(Get("IO_OUTPUT_SOURCE"), "relais.OperationMode[1].Idle");
            SetChanged(false, "relais.OperationMode[1].Idle");
        }

        /// <summary>
        /// The reverse direction: the control's value goes to IO_OUTPUT_SOURCE, and that key is
        /// marked changed.
        /// </summary>
        private void HK_6811AD009815BDCE0AEFB0AEBC2157DCF4993752__OnGuiAction() {
            Set(Value, "IO_OUTPUT_SOURCE");
            SetChanged(true, "IO_OUTPUT_SOURCE");
        }

        /// <summary>
        /// Returns without changes when DHCP/1 does not exist. The address fields are editable only
        /// when DHCP/1 has a single value other than 1, so multiple values disable them. DNS/1 is
        /// updated only if it exists.
        /// </summary>
        private void HK_D8E7161A25DEF310CF09B473D86F334E4D989C97__OnValuesReceived() {
            bool enable;
            if (!Exists("DHCP/1"))
                return;
            enable = !MultipleValue("DHCP/1") && GetInt("DHCP/1") != 1;
            Enable(enable, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway");
            if (Exists("DNS/1"))
                Enable(enable, "DNS/1");
        }

        /// <summary>
        /// num is the number of streams per video input: 1, or 2 when either system flag allows it.
        /// The dual stream flag counts only if not every device family matches "nbc".
        /// </summary>
        private void HK_BB1C8CEC19A77CA5A94A1538D3418BC9C455C519__OnValuesReceived() {
            int num = 1;
            if (ConvertToBool(GetSysVal("$fw_version_be(450)")) || (ConvertToBool(GetSysVal("$dualstream")) && !AllDeviceFamilyMatch("nbc")))
                num++;

            // Bit n of this mask corresponds to video coder ID n+1.
            uint videoCoderIds = (uint)GetInt("CONF_VIDEO_ENC_STREAMING");
            int index1 = 1;
            while (index1 <= ConvertToInt32(GetSysVal("$videoinputcount"))) {
                int index2 = 1;
                while (index2 <= num) {
                    // If GetVideoCoderId returns 2, the bit index is 1 and the mask is 2. A stored
                    // mask of 3 then gives flag true, and a mask of 1 gives false.
                    int videoCoderId = GetVideoCoderId(index1, index2) - 1;
                    uint num1 = 1u << videoCoderId;
                    bool flag = ((videoCoderIds & num1) >> videoCoderId) == 1u;
                    // For input 1 and stream 2, this builds
                    // "../Multicast2/CONF_VIDEO_ENC_STREAMING_I1S2"; the value is set only if that
                    // key exists.
                    string str = string.Format("../Multicast{0}/CONF_VIDEO_ENC_STREAMING_I{1}S{2}", index2, index1, index2);
                    if (Exists(str))
                        Set(flag, str);
                    ++index2;
                }

                ++index1;
            }
        }
    }
}
