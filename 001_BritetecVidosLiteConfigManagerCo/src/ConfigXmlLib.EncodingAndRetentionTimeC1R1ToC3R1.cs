/*
 * Event handlers of a partial ConfigXmlLib class for device configuration pages. They react to
 * values received from devices, GUI actions, page loads and saves by enabling, hiding or locking
 * properties, building value maps and forwarding values to other properties. Several actions ask
 * for confirmation in a dialog before sending a command, resetting or rebooting. For the recording
 * retention times, a received seconds value is split into a count plus a range selector. For C1R1
 * and C2R1 the save handlers multiply that pair back into the device property, so the receive or
 * GUI handlers must have filled both parts first.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        /// <param name="state">"ON", "OFF" or empty (default)</param>
        private void HK_4601498C11F0CAD21441CA1908E242563ECC20BF__UpdateLock(string state)
        {
            // Only the empty state changes anything; "ON" and "OFF" fall through and leave every
            // control as it is.
            if (state == "")
            {
                // When GetSysValBool reports false for "$fw_version_be(610)", the three
                // reference-image settings are enabled according to the value read from
                // UseReferenceImage; otherwise this step leaves them alone.
                if (!GetSysValBool("$fw_version_be(610)"))
                {
                    Enable(Get("../GlobalChangeIIReferenceImageCheck/UseReferenceImage"),
                           "../GlobalChangeIIReferenceImageCheck/TriggerDelay", "../GlobalChangeIIReferenceImageCheck/ReferenceImageSensitivity", "../GlobalChangeIIReferenceImageCheck/VCA_EDGE_CHECK");
                }

                Enable(true, "../SceneQuality/SceneTooBrightEnabled", "../SceneQuality/SceneTooDarkEnabled");

                // An algorithm name starting with "viproc_c" disables the five sudden-change and
                // noise controls; any other name enables the same five, so exactly one of the two
                // branches always sets them.
                if (Get("../GlobalChangeISuddenSceneChanges/VCA_ALGORITHM").StartsWith("viproc_c"))
                {
                    Enable(false, "../GlobalChangeISuddenSceneChanges/Enabled",
                           "../GlobalChangeISuddenSceneChanges/Changed", "../SceneQuality/SceneTooNoisyEnabled",
                           "../SceneQuality/SceneTooNoisy", "../GlobalChangeISuddenSceneChanges/VCASensitivity");
                }
                else
                {
                    Enable(true, "../GlobalChangeISuddenSceneChanges/Enabled",
                           "../GlobalChangeISuddenSceneChanges/Changed", "../SceneQuality/SceneTooNoisyEnabled",
                           "../SceneQuality/SceneTooNoisy", "../GlobalChangeISuddenSceneChanges/VCASensitivity");
                }

                // SET_REFERENCE is enabled whatever the firmware check or algorithm name gave
                // above.
                Enable(true, "../GlobalChangeIIReferenceImageCheck/SET_REFERENCE");
            }
        }

        /// <summary>
        /// (re)validate the VIDEO_LINE_SELECTION whenever there are new values from the device for it or new capabilities or new limits for the SDI Resolution
        /// </summary>
        private void HK_F44D1CF0C26DFF252C1F6967575559D4CDCFE53C__OnValuesReceivedCtrl()
        {
            // Validation is delegated to the CheckDisabledCondition method of the
            // VIDEO_LINE_SELECTION control, called with a single true argument.
            ExecMethod("../VIDEO_LINE_SELECTION", "CheckDisabledCondition", new object[] { true });
        }

        private void HK_E6668AD0B4784387425D808379292C728B5927AD__OnLoad()
        {
            // The map always offers values 0 and 1; value 2 is appended only if the device check
            // below allows it.
            string TI_Orientation = tr("0=Normal|1=Inverted");

            // Value 2 is withheld only when every device type ID matches 156 and
            // ContainsDevicePlatform("CPP13") is false; any other type ID or a CPP13 platform adds
            // "2=Canted".
            if (!(AllDeviceTypeIDsMatch(156) && !ContainsDevicePlatform("CPP13")))  // exclude single-channel AXM in 360 mode !!
                TI_Orientation += "|" + tr("2=Canted");

            if (Exists("Orientation"))
            {
                SetValueMap(TI_Orientation, "Orientation");
            }

            if (Exists("StealthMode"))
            {
                // Lock is called with the current StealthMode value, so the control is locked with
                // the factory-reset legend whenever stealth mode reads as on.
                bool stealthMode = GetBool("StealthMode");
                string LegendForStealthMode = tr("Perform factory reset to disable stealth mode");
                Lock(stealthMode, LegendForStealthMode, "StealthMode");
            }
        }

        private void HK_0038C15BA12FC324840CD9FB90958EB8685AB1BB__OnValuesReceived()
        {
            string map;

            if (Exists("CodingStandard") && Exists("CodingStandard_OPTIONS"))
            {
                // The selectable coding standards come from the device-reported
                // CodingStandard_OPTIONS together with the fixed 0x0CA3 argument, and only if both
                // properties exist.
                map = CreateValueMap(Get("CodingStandard_OPTIONS"), "0x0CA3"); // no HDTV needed since it is always set to NTSC here
                SetValueMap(map, "CodingStandard");
            }

            if (Exists("Orientation"))
            {
                // Orientation mirrors the upper-case ORIENTATION property; when the selection
                // holds differing values, Orientation is shown as a multiple value instead of one
                // of them.
                if (MultipleValue("ORIENTATION"))
                {
                    SetMultipleValue("Orientation");
                }
                else
                {
                    Set(Get("ORIENTATION"), "Orientation");
                }
            }

            // ActiveMode 253 == mode 7 ==  H.264 BI only!
            // only BICOM modifies other streams
            int ViprocMode = GetInt("ViprocMode");
            if (Exists("MergeMetaDataCtrl"))
            {
                // MergeMetaDataCtrl stays hidden while ViprocMode holds mixed values or equals
                // 253, and is shown only for a single value other than 253.
                Visible((!MultipleValue("ViprocMode") && ViprocMode != 253), "MergeMetaDataCtrl");
            }

            // toottip text FS
            string TI_RestoreSettings = GetTooltipStringRestoreSettings();
            // The restore and factory-default tooltips are rebuilt on every value reception from
            // the helper methods rather than being fixed text.
            SetAttribute(TI_RestoreSettings, "tooltiptext", "RestoreSettings");

            string TI_FactoryDefault = GetTooltipStringFactoryDefault();
            SetAttribute(TI_FactoryDefault, "tooltiptext", "FactoryDefault");


            if (Exists("CameraLED"))
            {
                // CameraLED takes the value map already defined for the "rcpp:09A60130n" property
                // instead of a map of its own.
                SetValueMap(GetValueMap("rcpp:09A60130n"), "CameraLED");
            }

        }

        /// <summary>
        /// Display ValueMap for Stream Limits corresponding to actual sampling
        /// and enable starting with at least two streams
        /// See also SC-4483 [Title]
        /// </summary>
        private void HK_55549B053AE8555E697742FB07B0E0F113826996__OnValuesReceived()
        {
            string StreamLimitsMapHelp = GetStreamLimitsMap();
            // Counting '=' gives the number of entries: "1=A|2=B" splits into three parts, so i is
            // 2 and the control is shown; a single entry gives 1 and an empty map gives 0, and
            // both hide it.
            int i = StreamLimitsMapHelp.Split('=').Length - 1;
            SetValueMap(GetStreamLimitsMap(), "StreamLimits");
            Visible(i > 1, "StreamLimits");
        }

        private void HK_8DF83D5C76FD0CDAC0254D2B0FC6406A1CABA55F__OnValuesReceived()
        {
            // Copies the value of CID into StreamLimits, or marks StreamLimits as multiple when
            // CID holds differing values.
            if (MultipleValue(CID))
            {
                SetMultipleValue("StreamLimits");
            }
            else
            {
                Set(Get(CID), "StreamLimits");
            }

        }

        private void HK_1001721B2EAC6447D1CCEA63EBFC21A1CA1EA8B3__OnGuiAction()
        {
            // Clearing the changed flag first keeps CID itself from counting as a pending change;
            // its value is passed on to CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE instead.
            SetChanged(false, CID);
            string SignalID = Get(CID); // read new value from device!
            Set(SignalID, "CONF_VIDEO_H264_ENC_BASE_OPERATION_MODE");
        }

        private void HK_9A6A7154057DD4A951B239A3BA56148B47FD40E7__OnGuiAction()
        {
            SetChanged(false, CID);
            // The five-byte payload is fixed except its last byte, which is 0x80 while
            // MergeMetaDataCtrl is checked and 0 otherwise; it is sent right away rather than at
            // save time.
            byte[] message = new byte[] { 0, 0x58, 0, 1, GetBool("MergeMetaDataCtrl") ? (byte)0x80 : (byte)0 };

            // CODINGASSITANT: DO NOT USE ASSISTANT FOR NEXT LINE (SendVal is a synchronized call)
            SendVal(message, "rcpp:0c680C30n1", true);
        }

        /// <summary>
        /// Ask for confirmation when changing orientation to prevent use of unsupported combinations
        /// </summary>
        private void HK_7E69592C07ACD38328BA5EE80FB014B2D0ACDA6E__OnGuiAction()
        {
            // The current orientation comes from the device property ORIENTATION, and the
            // requested one from Value.
            int currentValue = ConvertToInt32(Get("ORIENTATION"));

            int blockOrientationChanging = 0;
            // The block applies only if either sys value reports available. It forbids moving
            // between the group {0, 2} and 1 in either direction: current 2 with new 1 is blocked,
            // while current 0 with new 2, or any unchanged value, passes.
            if (ConvertToBool(GetSysVal("$isiravailable")) || ConvertToBool(GetSysVal("$isvlavailable")))
            {
                if (
                       (currentValue == 0 || currentValue == 2)
                    && (ConvertToInt32(Value) == 1)
                   )
                {
                    blockOrientationChanging = 1;
                }
                else if (
                           (currentValue == 1)
                        && (ConvertToInt32(Value) == 0 || ConvertToInt32(Value) == 2)
                        )
                {
                    blockOrientationChanging = 1;
                }

                if (blockOrientationChanging > 0)
                {
                    ShowDialog("MessageBox", tr("Changing orientation is not possible because of the mounted illuminators."), tr("Information"), "OK", "Information");
                    // Reloading Initialization brings back the device's current orientation, and
                    // the return skips the Set and Save below, so nothing is written.
                    Reload("../Initialization");
                    return;
                }

            }

            // The control's own changed flag is cleared because the value goes into ORIENTATION
            // and is saved at once, not through the button set.
            SetChanged(false, CID);

            Set(Value, "ORIENTATION");

            // ORIENTATION is saved immediately and Initialization is reloaded so that dependent
            // settings show the new orientation.
            Save("ORIENTATION");
            Reload("../Initialization");
        }

        private void HK_358E4654A5BEE12A6C318500D0FAE64B8BB50BA6__OnGuiAction()
        {
            // Only switching stealth mode on asks for confirmation. Answering No reloads PAGE and
            // returns before the button set is enabled; Yes, or switching off, falls through to
            // enable it.
            if (GetBool("StealthMode") == true)
            {
                DialogResult result = ShowDialog(
                    "MessageBox",
                    tr("Warning: Activating Stealth Mode will render the camera invisible to device discovery protocols, including VMSs and other systems.\nThis should not impact already established connections, but it will make establishing new connections more difficult.\nProceed only if you understand and accept this consequence.\n\nTo revert Stealth Mode, a factory reset or applying a configuration file will be necessary."),
                    tr("Warning"),
                    "YesNo",
                    "Warning"
                );

                if (result == DialogResult.No)
                {
                    Reload("PAGE");
                    return;
                }
            }

            Enable(true, "$buttonset");
        }

        private void HK_C72C3008A802BD89018E10E7EC8C59BD666065A2__OnGuiAction()
        {
            // open in new window
            string url = "";
            // The firmware comparison picks which page path is appended to the device's
            // device_http_url.
            if (IsFirmwareVersion(">=", "00000780"))
            {
                url = "Settings.html#pixel_counter";
            }
            else
            {
                url = "pixelcount.htm";
            }

            OpenInBrowser(GetSysVal("device_http_url"), url);
        }

        private void HK_C8CDD3CB343E43B9330C16A83E80F38FA7AD74CF__OnValuesReceived()
        {
            // The red and blue gains are editable only when WhiteBalance/Mode holds one value
            // across the selection and that value is 5.
            Enable(!MultipleValue("WhiteBalance/Mode") && (GetInt("WhiteBalance/Mode") == 5), "WhiteBalance/RGain", "WhiteBalance/BGain");
        }

        private void HK_42C749352A17133D5FAAA60EDB9D948C8F15DF72__OnValuesReceived()
        {
            Enable(GetInt("AGC") != 0, "MaxGain"); // MaxGain is enabled only if automatic gain control is selected

            // Each entry is key=label; the two tables below differ in keys and labels, and both
            // are passed through tr before use.
            const string ModesEur = "1=50x|2=25x|3=16.7x|6=8.3x|12=4x" +
                                    "|25=2x|50=1/50|75=1/75|100=1/100" +
                                    "|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425" +
                                    "|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500" +
                                    "|3500=1/3500|6000=1/6000|10000=1/10000";

            const string ModesUS = "1=60x|2=30x|4=15x|8=7.5x|15=4x" +
                                   "|30=2x|60=1/60|90=1/90|100=1/100" +
                                   "|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500" +
                                   "|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000" +
                                   "|4000=1/4000|6000=1/6000|10000=1/10000";

            string sModes;

            // if looking to CPP6 is not good enough, look to device! SC-3651
            int signalFramerate = GetInt("CONF_VIN_BASE_FRAMERATE");
            // Only a base frame rate of exactly 25000 or 50000 selects the first table; any other
            // value, including 0 or 30000, selects the second.
            if (signalFramerate == 25000 || signalFramerate == 50000)
                sModes = tr(ModesEur);
            else
                sModes = tr(ModesUS);

            SetValueMap(sModes, "ShutterTime");
        }

        private void HK_4C89824E5EE896DCD6D2B7412EC3C41BDE9BB243__OnValuesReceived()
        {
            // NoiseReduction/Level can be edited only while NoiseReduction/Enabled reads exactly
            // 1.
            Enable(GetInt("NoiseReduction/Enabled") == 1, "NoiseReduction/Level");
        }

        private void HK_943848909805C00A9885BA5EB1E118E06A9DA548__OnValuesReceived()
        {
            // Profile's value map is read with Get from CID under the "viom_s1_kp_value" key, so
            // the choices follow the device's data rather than a fixed list.
            SetValueMap(Get(CID, "viom_s1_kp_value"), "Profile");
        }

        /// <summary>
        /// Determines whether or not advanced properties should be enabled
        /// </summary>
        private void HK_2B9F7FA318052AB8E03647B2129CCA182BF13760__EnableControls()
        {
            // When no Expert property exists all advanced controls stay enabled; each Enable below
            // is guarded by Exists, so absent properties are skipped.
            bool enableAdvanced = Exists("Expert") ? GetBool("Expert") : true;

            // enable/disable advanced controls depending on the Expert property (if available or not)
            if (Exists("IFrameDistance"))
                Enable(enableAdvanced, "IFrameDistance");

            if (Exists("MinPFrameQP"))
                Enable(enableAdvanced, "MinPFrameQP");

            if (Exists("IFrameQP"))
                Enable(enableAdvanced, "IFrameQP");

            if (Exists("IPFrameDeltaQP"))
                Enable(enableAdvanced, "IPFrameDeltaQP");

            if (Exists("GopStructure"))
                Enable(enableAdvanced, "GopStructure");

            if (Exists("BackgroundDeltaQP"))
                Enable(enableAdvanced, "BackgroundDeltaQP");

            //ROI property( Object and Background only )
            if (Exists("ObjectDeltaQP"))
                Enable(enableAdvanced, "ObjectDeltaQP");

            // ALTA only
            if (Exists("AveragingPeriod"))
                Enable(enableAdvanced, "AveragingPeriod");
        }

        private void HK_E29B8DAC7D1B4ECF106EF761D470E71DDCBF9010__OnValuesReceived()
        {
            // Running EnableControls on each value reception keeps the advanced controls in line
            // with the Expert value just received.
            ExecMethod("", "EnableControls");

            if (Exists("Resolution"))
            {
                SetValueMap(GetSDResolutions(), "Resolution");
            }

            if (Exists("FrameRate"))
            {
                // The frame-rate choices are derived from /Video/CONF_VIN_BASE_FRAMERATE;
                // FrameRate stays enabled only when no GopStructure exists or it reads 0.
                SetValueMap(GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE", null, null, 60), "FrameRate");

                // enable/disable frame rate depending on gop mode .
                Enable((!Exists("GopStructure") || GetInt("GopStructure") == 0), "FrameRate"); // GopStructure depends on variable FrameRate
            }

            //Update Max Birate value - according Target x 1.1
            ExecMethod("", "UpdateMaxBitrate");

            // The I-frame distance map depends on the base frame rate, FrameRate and the sampling
            // mode, and is written as the valuemap attribute rather than through SetValueMap.
            if (Exists("IFrameDistance"))
            {
                //construct valuemap
                string valMap = GetIFrameDistnaceMap("", "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate", "",
                                                     "/Video/CONF_VID_IN_SAMPLING_MODE", 60);
                SetAttribute(valMap, "valuemap", "IFrameDistance");
            }
        }

        private void HK_FCC10694564FF6D3EAF1B936F3FD2CEDCD29663B__UpdateMaxBitrate()
        {
            string MaxBitrateProperty = "MaxBitrate";
            string TargetBitrateProperty = "TargetBitrate";
            int LimitMaxBitrate;

            if (Exists(MaxBitrateProperty, TargetBitrateProperty))
            {
                // The minimum for MaxBitrate is the target times 1.1, rounded up: a target of 1000
                // gives 1100, and 1001 gives 1101.1, which becomes 1102.
                LimitMaxBitrate = MathCeiling(GetInt(TargetBitrateProperty) * 1.1);
                SetAttribute(LimitMaxBitrate,"minval", MaxBitrateProperty);
            }
        }

        private void HK_8FC8F3BBD1F689C376FEB4089E41458E89044287__OnGuiAction()
        {
            // Re-running EnableControls on this action makes a change to Expert take effect at
            // once, without waiting for values from the device.
            ExecMethod("", "EnableControls");
        }

        private void HK_15B87EE4BB400D4B4F53BAC5DD454A6A68CA103E__OnGuiAction()
        {
            // Any non-zero GOP value disables FrameRate and 0 enables it, the same rule the
            // value-received handler applies from GopStructure.
            if (ConvertToInt32(Value) != 0)
            {
                // is disabled when GopMode is not equal Normal
                Enable(false, "FrameRate");
            }
            else
            {
                // is enable when GopMode is equal Normal
                Enable(true, "FrameRate");
            }

            // please see SC-3020
            Enable(true, "$buttonset");
        }

        /// <summary>
        /// The whole page is reloaded after saving so value maps built from the sampling mode are
        /// rebuilt.
        /// </summary>
        private void HK_6D49F6DE9A9719BE7D721744FAA08E58611E9071__OnValuesSaved()
        {
            // To update the value maps after sampling change
            Reload("PAGE");
        }

        /// <summary>
        /// Setting true and saving CONF_MPEG4_DEFAULTS at once triggers the defaults without going
        /// through the button set.
        /// </summary>
        private void HK_B30FD21362AEF3555DEB33A282071A159255D487__OnGuiAction()
        {
            // Set method
            Set(true, "CONF_MPEG4_DEFAULTS");

            // Save method
            Save("CONF_MPEG4_DEFAULTS");
        }

        private void HK_0F9C24F45FDFF29882B11E8DAE9B0899041A5382__OnGuiAction()
        {
            System.Windows.Forms.DialogResult result = ShowDialog("MessageBox",
                               tr("Reset all settings?"),
                               tr("Warning"),
                               "YesNo",
                               "Warning");

            if (result == DialogResult.Yes)
            {
                // FwVersionBE(1808) chooses which of two fixed bicom command strings is sent;
                // nothing is sent if the user answers No.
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

        /// <summary>
        /// clear memory "Clear"
        /// </summary>
        private void HK_4C75BDCBCC41D559256B2D867ECF20B45820F2CE__OnGuiAction()
        {

            System.Windows.Forms.DialogResult result = ShowDialog("MessageBox",
                                   tr("Clear all memory?"),
                                   tr("Warning"),
                                   "YesNo",
                                   "Warning");

            if (result == DialogResult.Yes)
            {
                // The clear command is sent only after a Yes answer; No or closing the dialog
                // sends nothing.
                Send("bicom:000201B080a 077403");
            }
        }

        private void HK_B20BBF4D10744CF7ABDBCDC75CFCEFAA96650D82__OnGuiAction()
        {
            System.Windows.Forms.DialogResult result = ShowDialog("MessageBox",
                                             tr("Do you really want to reboot the device?"),
                                             tr("Warning"),
                                             "YesNo",
                                             "Warning");

            if (result == DialogResult.Yes)
            {
                // ResetDevice is called with 0 only after the user confirms the reboot.
                ResetDevice(0);
            }
        }

        private void HK_BC68187DFB8A157D1300392AF0F9B6DC878639CC__OnGuiAction()
        {
            // The dialog text comes from InfoText.SettingToDefaults instead of a tr call;
            // SetDeviceToDefaults runs only on Yes.
            System.Windows.Forms.DialogResult result = ShowDialog("MessageBox",
                                             InfoText.SettingToDefaults,
                                             tr("Warning"),
                                             "YesNo",
                                             "Warning");
            if (result == DialogResult.Yes)
                SetDeviceToDefaults();
        }

        /// <summary>
        /// enable/disable video mode tables "CONF_VIDEO_MODE" - tables only for video testing
        /// </summary>
        private void HK_C03A3DBA14A54A88C1DBCE98BC3EA0040AC20828__OnValuesReceived()
        {
            // Values 1 and 2 both disable the two tables and 0 enables them; any other value
            // leaves the tables as they are.
            switch (ConvertToInt32(Value))
            {
                case 0: // off
                    Enable(true, "TABLE_RT1");
                    Enable(true, "TABLE_RT2");
                    break;
                case 1: // line blanking test
                    Enable(false, "TABLE_RT1");
                    Enable(false, "TABLE_RT2");
                    break;
                case 2: //uniform rt
                    Enable(false, "TABLE_RT1");
                    Enable(false, "TABLE_RT2");
                    break;
            }
        }

        private void HK_B45A61F56CC6DB37D67F9910267A2F37DCB1B0BE__OnValuesReceived()
        {
            // The received value is split into a count and a range. 0 gives 0 and 0; 172800
            // divides by 86400 and gives 2 with range 1; 7200 does not, but divides by 3600 and
            // gives 2 with range 0. Because 86400 is tested first, 86400 becomes 1 with range 1
            // rather than 24 with range 0.
            if (!MultipleValue("CONF_RECORDING_RETENTION_TIME_C1R1"))
            {
                if (ConvertToInt32(Value) == 0)
                {
                    Set(0, "RRT_C1R1");
                    Set(0, "RRT_RANGE_C1R1");
                }
                else
                {
                    if (ConvertToInt32(Value) % 86400 == 0)
                    {
                        Set(ConvertToInt32(Value) / 86400, "RRT_C1R1");
                        Set(1, "RRT_RANGE_C1R1");
                    }
                    else
                    {
                        if (ConvertToInt32(Value) % 3600 == 0)
                        {
                            Set(ConvertToInt32(Value) / 3600, "RRT_C1R1");
                            Set(0, "RRT_RANGE_C1R1");
                        }
                        else
                        {
                            // A value that is a multiple of neither 86400 nor 3600, such as 90,
                            // cannot be shown as count and range, so both controls show a multiple
                            // value.
                            SetMultipleValue("RRT_C1R1", "RRT_RANGE_C1R1");
                        }
                    }
                }
            }
            else //c1
            {
                SetMultipleValue("RRT_C1R1", "RRT_RANGE_C1R1");
            }

        }

        private void HK_A18485BA4513F24AC9EAFA3573F333082E08BB9D__OnSave()
        {
            // Saving rebuilds the device value from the two controls: count 3 with range 0 gives
            // 10800, and with range 1 gives 259200. Range values other than 0 and 1 write nothing,
            // and mixed values in either control skip the step.
            if (!MultipleValue("RRT_C1R1") && !MultipleValue("RRT_RANGE_C1R1"))
            {
                switch (ConvertToInt32(Get("RRT_RANGE_C1R1")))
                {
                    case 0:
                        Set((ConvertToInt32(Get("RRT_C1R1")) * 3600), "CONF_RECORDING_RETENTION_TIME_C1R1");
                        SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C1R1");
                        break;
                    case 1:
                        Set((ConvertToInt32(Get("RRT_C1R1")) * 86400), "CONF_RECORDING_RETENTION_TIME_C1R1");
                        SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C1R1");
                        break;
                    default:
                        break;
                }
            }
        }

        private void HK_617382A6B5287D3DAE1EE8EB2DADA39091651E7D__OnGuiAction()
        {
            // A range still showing mixed values is reset to 0 so the save handler, which skips
            // mixed controls, can combine the pair; marking the device property changed makes the
            // save include it.
            if (MultipleValue("RRT_RANGE_C1R1"))
            {
                Set(0, "RRT_RANGE_C1R1");
            }
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C1R1");
            Enable(true, "$buttonset");
        }

        private void HK_0FE940B15BC4CAD5420882F447E3A74587F139AD__OnGuiAction()
        {
            // Counterpart of the handler above: a count that is still mixed is reset to 0 before
            // the device property is marked changed and the button set is enabled.
            if (MultipleValue("RRT_C1R1"))
            {
                Set(0, "RRT_C1R1");
            }
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C1R1");
            Enable(true, "$buttonset");
        }

        private void HK_0CF562B717955B865253C06A90F15927895E3779__OnValuesReceived()
        {
            // Same split as for C1R1, applied to CONF_RECORDING_RETENTION_TIME_C2R1 and its
            // RRT_C2R1 and RRT_RANGE_C2R1 controls.
            if (!MultipleValue("CONF_RECORDING_RETENTION_TIME_C2R1"))
            {
                if (ConvertToInt32(Value) == 0)
                {
                    Set(0, "RRT_C2R1");
                    Set(0, "RRT_RANGE_C2R1");
                }
                else
                {
                    if (ConvertToInt32(Value) % 86400 == 0)
                    {
                        Set(ConvertToInt32(Value) / 86400, "RRT_C2R1");
                        Set(1, "RRT_RANGE_C2R1");
                    }
                    else
                    {
                        if (ConvertToInt32(Value) % 3600 == 0)
                        {
                            Set(ConvertToInt32(Value) / 3600, "RRT_C2R1");
                            Set(0, "RRT_RANGE_C2R1");
                        }
                        else
                        {
                            SetMultipleValue("RRT_C2R1", "RRT_RANGE_C2R1");
                        }
                    }
                }
            }
            else
            {
                SetMultipleValue("RRT_C2R1", "RRT_RANGE_C2R1");
            }
        }

        private void HK_BDCF0D3DAC28A24EBF71BD13CE3DDAC91955BB5B__OnSave()
        {
            // Same recombination as for C1R1: count times 3600 for range 0 or times 86400 for
            // range 1, skipped while either control is mixed.
            if (!MultipleValue("RRT_C2R1") && !MultipleValue("RRT_RANGE_C2R1"))
            {
                switch (ConvertToInt32(Get("RRT_RANGE_C2R1")))
                {
                    case 0:
                        Set((ConvertToInt32(Get("RRT_C2R1")) * 3600), "CONF_RECORDING_RETENTION_TIME_C2R1");
                        SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C2R1");
                        break;
                    case 1:
                        Set((ConvertToInt32(Get("RRT_C2R1")) * 86400), "CONF_RECORDING_RETENTION_TIME_C2R1");
                        SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C2R1");
                        break;
                    default:
                        break;
                }
            }
        }

        private void HK_D2147525D9BD2A3C1B885239A58397F365BEAD88__OnGuiAction()
        {
            // A mixed range is reset to 0 so that saving can rebuild the C2R1 retention time from
            // a single count and range.
            if (MultipleValue("RRT_RANGE_C2R1"))
            {
                Set(0, "RRT_RANGE_C2R1");
            }
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C2R1");
            Enable(true, "$buttonset");
        }

        private void HK_CF842947E000458D4E0D5704E6505D6EBD74A54E__OnGuiAction()
        {
            // A mixed count is reset to 0 for the same reason before the C2R1 property is marked
            // changed.
            if (MultipleValue("RRT_C2R1"))
            {
                Set(0, "RRT_C2R1");
            }
            SetChanged(true, "CONF_RECORDING_RETENTION_TIME_C2R1");
            Enable(true, "$buttonset");
        }

        private void HK_9EA6D8B97E9ABC8A47113D3F16438546EDC4736A__OnValuesReceived()
        {
            // Same split for CONF_RECORDING_RETENTION_TIME_C3R1: 0 clears both controls, multiples
            // of 86400 and then 3600 become a count and range, and anything else shows as
            // multiple.
            if (!MultipleValue("CONF_RECORDING_RETENTION_TIME_C3R1"))
            {
                if (ConvertToInt32(Value) == 0)
                {
                    Set(0, "RRT_C3R1");
                    Set(0, "RRT_RANGE_C3R1");
                }
                else
                {
                    if (ConvertToInt32(Value) % 86400 == 0)
                    {
                        Set(ConvertToInt32(Value) / 86400, "RRT_C3R1");
                        Set(1, "RRT_RANGE_C3R1");
                    }
                    else
                    {
                        if (ConvertToInt32(Value) % 3600 == 0)
                        {
                            Set(ConvertToInt32(Value) / 3600, "RRT_C3R1");
                            Set(0, "RRT_RANGE_C3R1");
                        }
                        else
                        {
                            SetMultipleValue("RRT_C3R1", "RRT_RANGE_C3R1");
                        }
                    }
                }
            }
            else
            {
                SetMultipleValue("RRT_C3R1", "RRT_RANGE_C3R1");
            }
        }
    }
}
