/*
 * Handles the camera image settings controls for exposure, white balance, banding, iris,
 * day/night, HDR, backlight, defog, sharpness, dynamic scene control and overlays, through
 * handlers the host calls by suffix such as OnGuiAction, OnValuesReceived and
 * OnValuesReceivedCtrl. Receive handlers rebuild value maps, ranges, enable and visibility states
 * from device values, and call the smaller Exposure helpers by name through ExecMethod. GUI-action
 * handlers write the control's Value into stored keys, Save them and usually Reload the page or
 * control. HDR and banding changes share one conflict path: OpenConflictPopup asks the user, then
 * SetWDRMode adjusts byte 1 of CONF_VIDEO_INPUT_FORMAT_EX, MAINS_FREQUENCY and the exposure Mode.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib
		: ConfigXmlLibBase
	{
		#region WhiteBalanceGreenManual
		/// <summary>
		/// One green control edits whichever key the current mode uses: GGAIN when
		/// WhiteBalance/Mode is 5, GWEIGHT otherwise. SetChanged(false, CID) is called on the
		/// control before the write.
		/// </summary>
		private void HK_04A19038929F46F06426C53240AB1F82DAAC2C80__OnGuiAction()
		{
			SetChanged(false, CID);
			if (GetInt("WhiteBalance/Mode") == 5)
			{
				Set(Value, "GGAIN");
				Save("GGAIN");
			}
			else
			{
				Set(Value, "GWEIGHT");
				Save("GWEIGHT");
			}
		}//HK_04A19038929F46F06426C53240AB1F82DAAC2C80__OnGuiAction
		#endregion

		#region WhiteBalanceBlueManual
		/// <summary>
		/// Blue counterpart of the green handler above, choosing BGAIN when WhiteBalance/Mode is 5
		/// and BWEIGHT otherwise.
		/// </summary>
		private void HK_34F951F345ECE7F3016C956AA572E20B681202B6__OnGuiAction()
		{
			SetChanged(false, CID);
			if (GetInt("WhiteBalance/Mode") == 5)
			{
				Set(Value, "BGAIN");
				Save("BGAIN");
			}
			else
			{
				Set(Value, "BWEIGHT");
				Save("BWEIGHT");
			}
		}//HK_34F951F345ECE7F3016C956AA572E20B681202B6__OnGuiAction
		#endregion

		#region WhiteBalanceRestoreFactorySettings
		/// <summary>
		/// Sends 0 to a fixed set of bicom addresses, then passes 2000 and "PAGE" to Reload so the
		/// whole page is read back after the reset.
		/// </summary>
		private void HK_2AAF126FEA7A9138A283CF78CECDAC74EA6B0407__OnGuiAction()
		{
			SendVal(0, "bicom:0004046208us", false);
			SendVal(0, "bicom:0004046308us", false);
			SendVal(0, "bicom:0004046108us", false);

			// The gain and weight groups are each guarded by Exists on their three keys, so a
			// device without those keys gets none of that group's writes.
			if (Exists("RGAIN", "GGAIN", "BGAIN"))
			{
				SendVal(0, "bicom:0004019308ss", false);
				SendVal(0, "bicom:0004019508ss", false);
				SendVal(0, "bicom:0004019408ss", false);
			}

			if (Exists("RWEIGHT", "GWEIGHT", "BWEIGHT"))
			{
				SendVal(0, "bicom:0004058108ss", false);
				SendVal(0, "bicom:0004058308ss", false);
				SendVal(0, "bicom:0004058208ss", false);
			}

			if (Exists("WhiteBalance/Weighted")) SendVal(0, "bicom:0004058008us", false);

			SendVal(0, "bicom:0004019108us", false);

			Reload(2000, "PAGE");
		}//HK_2AAF126FEA7A9138A283CF78CECDAC74EA6B0407__OnGuiAction
		#endregion
		
		#region OnValuesReceived
		/// <summary>
		/// Derives the combined FrequencyCompensation/Mode from BANDING_MODE and MAINS_FREQUENCY,
		/// then refreshes dependent enable states, the iris range, HDR, IR and shutter lists from
		/// the received values.
		/// </summary>
		private void HK_F20273270008E7BCDCF55A42633E3B51BA1BC612__OnValuesReceived()
		{
			#region CONF_AE_BANDING_MODE
			// When BANDING_MODE carries multiple values, the combined control is marked the same
			// way instead of getting a single number.
			if (MultipleValue("BANDING_MODE")) SetMultipleValue("FrequencyCompensation/Mode");
			else
			{
				// Example: BANDING_MODE 0 with MAINS_FREQUENCY 1 shows mode 1; any nonzero
				// BANDING_MODE shows 2. The banding GUI handler below applies the reverse mapping.
				if(GetInt("BANDING_MODE")==0)//Multi-Mains
				{
						if (MultipleValue("MAINS_FREQUENCY")) SetMultipleValue("FrequencyCompensation/Mode");
						else Set(Get("MAINS_FREQUENCY"), "FrequencyCompensation/Mode");
				}
				else//Mains-Free
				{
					Set(2, "FrequencyCompensation/Mode");
				}
			}
			#endregion
			// The helpers run after the values are set, so their enable and visibility checks read
			// the freshly received data.
			ExecMethod("OnExposureChanged");

			// The saturation control is editable only when VC_BacklightCompensation has a single
			// value equal to 0.
			if (Exists("VC_BacklightCompensation"))
				Enable(!MultipleValue("VC_BacklightCompensation") && GetInt("VC_BacklightCompensation") == 0, "FrequencyCompensation/SaturationAVPK");

			#region PIRIS_FSTOP
			if (Exists("PIrisFStop"))
			{
				// The f-stop is editable only while PIrisMode is 0.
				Enable(GetInt("PIrisMode") == 0, "PIrisFStop");
				// The device stores f-stops times 100. For example, a PIRIS_FSTOP of 280 shows as
				// 2.8, and the min and max are scaled the same way.
				SetAttribute(GetDecimal("PIRIS_FSTOP_MIN") / 100M, "minval", "PIrisFStop");
				SetAttribute(GetDecimal("PIRIS_FSTOP_MAX") / 100M, "maxval", "PIrisFStop");
				Set(GetDecimal("PIRIS_FSTOP") / 100M, "PIrisFStop");
			}
			#endregion
			ExecMethod("OnDayNightModeChanged");
			ExecMethod("OnIrFunctionChanged");

			#region HighDynamicRange
			if (Exists("../Enhancement/HighDynamicRange"))
			{
				// Exposure Mode is enabled only while the sibling HDR setting is nonzero.
				if (GetInt("../Enhancement/HighDynamicRange") != 0) Enable(true, "Mode");
				else Enable(false, "Mode");
			}
			#endregion

			#region IR_LED
			// With an IR illuminator present, the day/night list is replaced by three translated
			// entries. Entry 2 is the one OnDayNightModeChanged treats as automatic.
			if (Exists("DayNight/Mode") && GetImagePipeFeature("IRIlluminatorPresent"))
			{
				SetValueMap(tr("2=Auto|0=Color|1=Monochrome (IR)"), "DayNight/Mode");
			}
			#endregion

			#region XNP-6320
			if (Exists("AutoShutterMax"))
			{
				// AutoShutterMax choices are built from a device-read array, split according to
				// the parameters passed to GetValueMap.
				SetValueMap(GetValueMap("bicom:0004011C0Da", "ValueArray", "ItemLength", "4", "FirstItemIsCount"), "AutoShutterMax");
			}
			#endregion
		}//OnValuesReceived
		#endregion

		#region OnExposureChanged
		/// <summary>
		/// Mode 0 disables MinFrameRate, AutoShutterMax and DefaultShutterTime and shows
		/// ShutterTime; any other mode does the reverse.
		/// </summary>
		private void HK_1286F2F327F8AB581BEAABADE9B61EBD3D47409F__OnExposureChanged()
		{
			bool isAuto = GetInt("Mode") == 0;
			Enable(!isAuto, "MinFrameRate", "AutoShutterMax", "DefaultShutterTime");
			Visible(isAuto, "ShutterTime");
		}//OnExposureChanged
		#endregion

		#region OnDayNightModeChanged
		private void HK_2EBAC42181ECE8B828B0078AB4FBACCFF9DCFBD0__OnDayNightModeChanged()
		{
			// Returns early on pages without a day/night control, so the threshold controls are
			// left untouched there.
			if (!Exists("DayNight/Mode")) return;
			// Both thresholds become editable only in mode 2; other modes disable whichever
			// threshold controls exist.
			bool isAuto = GetInt("DayNight/Mode") == 2;
			if (Exists("DayNight/Threshold"))
				Enable(isAuto, "DayNight/Threshold");
			if (Exists("DayNight/SwitchBackThreshold"))
				Enable(isAuto, "DayNight/SwitchBackThreshold");
		}//OnDayNightModeChanged
		#endregion

		#region OnIrFunctionChanged
		private void HK_2ED7AB0C02475AE485398CCF1CF26EF9BB1F4959__OnIrFunctionChanged()
		{
			// Both IR controls must exist; the IR mode is then editable only while IR is enabled.
			if (!Exists("/Illuminator/IR/Enabled")) return;
			if (!Exists("/Illuminator/IR/Mode")) return;
			Enable(GetInt("/Illuminator/IR/Enabled") != 0, "/Illuminator/IR/Mode");
		}//OnIrFunctionChanged
		#endregion

		#region OpenConflictPopup
		/// <summary>
		/// Looks for the HDR control under EnhanceDetails first, then Enhancement, and returns
		/// without a dialog if neither exists. Choice 0 turns HDR off if it is on, otherwise sets
		/// exposure Mode 0; choices 1 and 2 go to SetWDRMode as its type.
		/// </summary>
		private void HK_C0EC7605B1B416D0F2DD8E3BC17360B8FDDD13EA__OpenConflictPopup()
		{
			// alcmode is read before the dialog and passed unchanged to SetWDRMode, which uses it
			// when the format byte is not one of the four handled codes.
			int alcmode = ConvertToInt32(ExecMethod("GetAlcMode"));
			int ae = ConvertToInt32(Get("Mode"));
			string wdrCID = "../EnhanceDetails/HighDynamicRange";
			if (!Exists(wdrCID)) wdrCID = "../Enhancement/HighDynamicRange";
			if (!Exists(wdrCID)) return;
			DialogResult res = ShowDialog("ConflictingSettingsDialog");
			if (res == DialogResult.OK)
			{
				switch (DialogResultSelectedIndex)
				{
					// Exactly one of the two settings is zeroed: HDR when it is above 0, exposure
					// Mode otherwise.
					case 0:
						if (GetInt(wdrCID) > 0)
						{
							Set(0, wdrCID);
							Save(wdrCID);
						}
						else
						{
							Set(0, "Mode");
							Save("Mode");
						}
						break;
					case 1:
					case 2:
						ExecMethod("SetWDRMode", DialogResultSelectedIndex, alcmode);
						break;
				}
			}
		}//HK_C0EC7605B1B416D0F2DD8E3BC17360B8FDDD13EA__OpenConflictPopup
		#endregion
		
		#region SetWDRMode
		/// <summary>
		/// Other type values change nothing. Example: type 2 with rv 9 writes 10 to byte 1; type 2
		/// with rv 5 and alcmode 1 saves MAINS_FREQUENCY 1 instead. Both handled types end by
		/// saving exposure Mode 1.
		/// </summary>
		private void HK_78A4C399F35145A8361B80FA79B2409517A743D4__SetWDRMode(int type, int alcmode)
		{
			int rv = ConvertToInt32(GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 1));
			
			// WDR on
			if (type == 2)
			{
				// Auto 60Hz, Auto 50Hz
				if (rv == 9 || rv == 11)
				{
					// Only byte 1 of CONF_VIDEO_INPUT_FORMAT_EX is rewritten before the whole key
					// is saved.
					SetByte(rv == 9 ? 10 : 12, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
					Save("CONF_VIDEO_INPUT_FORMAT_EX");
				}
				else if (alcmode == 1) ExecMethod("SaveMainsFrequency", 1);
				// Exposure Mode 1 is saved after the format or frequency step, whichever branch
				// ran.
				ExecMethod("SaveAutoExposure", 1);
			}

			// WDR off
			else if (type == 1)
			{
				// Auto 60Hz, Auto 50Hz
				if (rv == 10 || rv == 12)
				{
					// Inverse of the WDR-on mapping: 10 becomes 9 and 12 becomes 11.
					SetByte(rv == 10 ? 9 : 11, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
					Save("CONF_VIDEO_INPUT_FORMAT_EX");
				}
				else if (alcmode == 2) ExecMethod("SaveMainsFrequency", 0);
				ExecMethod("SaveAutoExposure", 1);
			}
		}//HK_78A4C399F35145A8361B80FA79B2409517A743D4__SetWDRMode
		#endregion

		#region GetAlcMode
		/// <summary>
		/// Returns 0 when BANDING_MODE is nonzero; otherwise returns 1 for MAINS_FREQUENCY 0 and 2
		/// for any other frequency. SetWDRMode flips these: alcmode 1 saves frequency 1, and
		/// alcmode 2 saves frequency 0.
		/// </summary>
		private int HK_1272035EB123A7488A5DFC124A167BBE6CAD9E5E__GetAlcMode()
		{
			if (GetInt("BANDING_MODE") == 0)
				return GetInt("MAINS_FREQUENCY") == 0 ? 1 : 2;
			
			return 0;
		}//HK_1272035EB123A7488A5DFC124A167BBE6CAD9E5E__GetAlcMode
		#endregion

		#region SaveMainsFrequency
		private void HK_59344713373DEE33723F43A82E6AC4B9E78F6F59__SaveMainsFrequency(int mf)
		{
			Set(mf, "MAINS_FREQUENCY");
			Save("MAINS_FREQUENCY");
		}//HK_59344713373DEE33723F43A82E6AC4B9E78F6F59__SaveMainsFrequency
		#endregion

		#region SaveAutoExposure
		private void HK_5B76750439E77D5F262B06600788AE282E43D1F3__SaveAutoExposure(int ae)
		{
			Set(ae, "Mode");
			Save("Mode");
		}//HK_5B76750439E77D5F262B06600788AE282E43D1F3__SaveAutoExposure
		#endregion

		#region OpenSetWDRMode
		/// <summary>
		/// While HDR is on, a chosen Value that conflicts with the format byte opens the conflict
		/// dialog: Value 1 with rv 9 or 11, or Value 0 with rv 10 or 12. The banding keys below are
		/// saved and the page reloaded whatever the dialog returns.
		/// </summary>
		private void HK_4FD4CABF8DFC5B49316204CA118B8EF978C1CEE1__OnGuiAction()
		{
			string wdrCID = "../Enhancement/HighDynamicRange";
			if (Exists(wdrCID))
			{
				int rv = ConvertToInt32(GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 1));
				if (ConvertToInt32(Get(wdrCID)) > 0)
				{
					if (ConvertToInt32(Value) == 1 && (rv == 9 || rv == 11))
					{
						ExecMethod("", "OpenConflictPopup");
					}
					else if (ConvertToInt32(Value) == 0 && (rv == 10 || rv == 12))
					{
						ExecMethod("", "OpenConflictPopup");
					}
				}
			}

			// Example: Value 1 stores BANDING_MODE 0 and MAINS_FREQUENCY 1, which OnValuesReceived
			// shows again as mode 1. Value 2 stores BANDING_MODE 1 and leaves MAINS_FREQUENCY as
			// it was.
			if (ConvertToInt32(Value) == 2)
			{
				Set(1, "BANDING_MODE");
			}
			else
			{
				Set(0, "BANDING_MODE");
				Set(Value, "MAINS_FREQUENCY");
			}

			Save("BANDING_MODE", "MAINS_FREQUENCY");
			Reload("");
		}//HK_4FD4CABF8DFC5B49316204CA118B8EF978C1CEE1__OnGuiAction
		#endregion

		#region AEResponseSpeed
		private void HK_7FF25C955B8667F273D569813F434AE7F5E8BDA5__OnValuesReceivedCtrl()
		{
			// The AEResponseSpeed value map is rebuilt from GetAEResponseSpeedMap every time
			// control values arrive.
			SetValueMap(GetAEResponseSpeedMap(), "AEResponseSpeed");
		}//HK_7FF25C955B8667F273D569813F434AE7F5E8BDA5__OnValuesReceivedCtrl
		#endregion

		#region OnExposureModeChanged
		/// <summary>
		/// Choosing Mode 0 while HDR is on opens the conflict dialog and refreshes enable states
		/// without saving here; the dialog's choices do their own saves. Any other case refreshes,
		/// saves this control and reloads.
		/// </summary>
		private void HK_4DD29962FC721283DF34F2C17B9A701C49256BD0__OnGuiAction()
		{
			string wdrCID = "../Enhancement/HighDynamicRange";
			if (Exists(wdrCID) && GetInt(wdrCID) > 0 && GetInt(CID) == 0)
			{
				ExecMethod("", "OpenConflictPopup");
				ExecMethod("", "OnExposureChanged");
			}
			else
			{
				ExecMethod("", "OnExposureChanged");
				Save(CID);
				Reload("");
			}
		}//HK_4DD29962FC721283DF34F2C17B9A701C49256BD0__OnGuiAction
		#endregion
		
		#region OnDayNightModeChanged
		private void HK_862E33BB3A92110C23A8720865C7C1DC7D42A941__OnGuiAction()
		{
			// Enable states are refreshed from the new value before it is saved and the page
			// reloaded.
			ExecMethod("", "OnDayNightModeChanged");
			Save(CID);
			Reload("");
		}//HK_862E33BB3A92110C23A8720865C7C1DC7D42A941__OnGuiAction
		#endregion
		
		#region OnIRFunctionChanged
		private void HK_3ED9DF6E896AA7D0DD7563B58725BC5A21D352C5__OnGuiAction()
		{
			ExecMethod("", "OnIrFunctionChanged");
			Save(CID);
			Reload("");
		}//HK_3ED9DF6E896AA7D0DD7563B58725BC5A21D352C5__OnGuiAction
		#endregion
		
		#region OnPIrisFStopChanged
		/// <summary>
		/// Reverses the display scaling. Example: 2.8 becomes 280. Math.Round on a decimal rounds
		/// half to even, so 2.805 gives 280.5, which becomes 280.
		/// </summary>
		private void HK_1F29B4864961AD8719FBB5589B774E127B32C1A7__OnGuiAction()
		{
			Set(Math.Round(GetDecimal(CID) * 100M), "PIRIS_FSTOP");
			Save("PIRIS_FSTOP");
			Reload(1000, "PAGE");
		}//HK_1F29B4864961AD8719FBB5589B774E127B32C1A7__OnGuiAction
		#endregion
		
		#region ExtendedHDROnValuesReceived
		private void HK_16C6EEEFD01B4341D16DC4A5295C22BFA8130FFF__OnValuesReceived()
		{
			// The HDR list always starts with Off; further modes are appended only when both the
			// WDR and ExtremeHDR pipe features are present, with labels chosen by device type ID.
			string hdrVMap = tr("0=Off");
			if (GetImagePipeFeature("WDR") && GetImagePipeFeature("ExtremeHDR"))
			{
				if (ContainsDeviceTypeID(274, 275, 276))
				{
					hdrVMap += "|" + tr("5=HDR X - Motion optimized|2=HDR X - Optimized DR|4=HDR X - Extreme DR");
				}

				else if (ContainsDeviceTypeID(172, 200, 199, 259, 266, 268))
				{
					hdrVMap += "|" + tr("2=Optimized DR|4=Extreme DR");
				}
				else
				{
					hdrVMap += "|" + tr("2=Auto|3=Extreme");
				}
			}

			#region HighDynamicRange
			if (Exists("HighDynamicRange"))
			{
				SetAttribute(hdrVMap, "valuemap", "HighDynamicRange");
				// BacklightCompensation and ContrastEnhancement are editable only while HDR is 0.
				Enable(GetInt("HighDynamicRange") == 0, "BacklightCompensation", "ContrastEnhancement");
			}
			#endregion

			#region BacklightCompensation
			string vb = tr("0=Off|1=On");
			if (GetImagePipeFeature("IntelligentAE"))
			{
				vb += "|" + tr("2=Intelligent AE");
			}

			SetAttribute(vb, "valuemap", "BacklightCompensation");
			// Returns early when the info control is absent, which also skips the Defog and
			// Sharpness sections below.
			if (!Exists("CTRL_BACKLIGHT_COMP_INFO")) return;
			// Shows the warning when CONF_VIPROC_ID is single-valued, backlight is 2, and the two
			// characters at offset 6 of its hex text differ from "01". Substring throws if that
			// text is shorter than 8 characters.
			if ((!MultipleValue("CONF_VIPROC_ID") && GetInt("BacklightCompensation") == 2) && (ConvertTo(Get("CONF_VIPROC_ID"), "uint", "asciihex").Substring(6, 2) != "01"))
			{
				SetAttribute("exclamation", "icon", "CTRL_BACKLIGHT_COMP_INFO");
				SetAttribute(tr("Intelligent AE is only possible if IVA is active."), "msg", "CTRL_BACKLIGHT_COMP_INFO");
				Visible(true, "CTRL_BACKLIGHT_COMP_INFO");
			}

			else
			{
				SetAttribute("none", "icon", "CTRL_BACKLIGHT_COMP_INFO");
				SetAttribute("", "msg", "CTRL_BACKLIGHT_COMP_INFO");
				Visible(false, "CTRL_BACKLIGHT_COMP_INFO");
			}
			#endregion

			string valuemap;

			#region Defog
			if (Exists("Defog/Mode"))
			{
				valuemap = GetValueMap("BiComDeviceCapabilities.Defog");
				// An empty or null capability map leaves the existing Defog value map in place.
				if (!string.IsNullOrEmpty(valuemap))
				{
					SetValueMap(valuemap, "Defog/Mode");
				}
			}
			#endregion

			#region Sharpness => MinMax
			if (Exists("Sharpness/Level"))
			{
				RangeInt range = GetMinMax("BiComDeviceCapabilities.Sharpness/Level");
				// A null range leaves the current Sharpness/Level range unchanged.
				if (range != null)
					SetByKey(range, "range", "Sharpness/Level");
			}
			#endregion
		}//HK_16C6EEEFD01B4341D16DC4A5295C22BFA8130FFF__OnValuesReceived
		#endregion

		#region HighDynamicRange
		private void HK_78E76484A706A8177F69B8D2EAE0C9350291558E__OnGuiAction()
		{
			// For the listed device type IDs, turning HDR on opens the Exposure conflict dialog
			// when exposure Mode is 0, or when alcmode disagrees with the format byte (1 with rv
			// 10 or 12, 2 with rv 9 or 11). Saving and reloading follow in every case.
			if (ContainsDeviceTypeID(199, 46, 51, 53, 54, 59, 60, 95, 96, 237, 97, 104, 140, 141, 164, 165, 181, 182, 183, 184, 185, 186, 187, 188, 189, 192, 193, 196))
			{
				int rv = ConvertToInt32(GetByte("../Exposure/CONF_VIDEO_INPUT_FORMAT_EX", 1));
				int ae = ConvertToInt32(Get("../Exposure/Mode"));
				int alcmode = ConvertToInt32(ExecMethod("../Exposure", "GetAlcMode"));
				bool isHdrChangedOnCtrl = GetInt(CID) > 0;
				if (isHdrChangedOnCtrl)
				{
					if (ae == 0)//Auto Exposure
					{
						ExecMethod("../Exposure", "OpenConflictPopup");
					}
					else if (alcmode == 1 && (rv == 10 || rv == 12))
					{
						ExecMethod("../Exposure", "OpenConflictPopup");
					}
					else if (alcmode == 2 && (rv == 9 || rv == 11))
					{
						ExecMethod("../Exposure", "OpenConflictPopup");
					}
				}
			}

			Save(CID);
			Reload(1000, "PAGE");
		}//HK_78E76484A706A8177F69B8D2EAE0C9350291558E__OnGuiAction
		#endregion

		#region HighDynamicRangeRetail
		private void HK_E4ACC895528AE50713A3886142ED236F87A6BE31__OnGuiAction()
		{
			Save(CID);
		}//HK_E4ACC895528AE50713A3886142ED236F87A6BE31__OnGuiAction
		#endregion

		#region BacklightCommpensation
		private void HK_3E01E34DBA25D081493DAF984C9D5569C35F92F0__OnGuiAction()
		{
			Save(CID);
			// Reloads only this control after its save, not the whole page.
			Reload(1000, CID);
		}//HK_3E01E34DBA25D081493DAF984C9D5569C35F92F0__OnGuiAction
		#endregion

		#region DynamicSharpnessAndNoiseFiltering
		private void HK_858700EF9BB05E85E8B4535A861636201DA04585__OnValuesReceived()
		{
			bool showStreamInfo = false;
			// Byte 0 of the options key gates the feature. Byte 0 of CONF_ENC_DYN_SCENE_CTRL is
			// the on/off state, and byte 1 is the priority stream.
			bool isAvailable = GetByte("CONF_ENC_DYN_SCENE_CTRL_OPTIONS", 0) == 1;
			if (isAvailable)
			{
				if (GetByte("CONF_ENC_DYN_SCENE_CTRL", 0) == 1)
				{
					Set(1, "DynamicSharpnessAndNoiseFiltering");
					Set(GetByte("CONF_ENC_DYN_SCENE_CTRL", 1), "PriorityEncoderStream");
					Set(Get("CONF_GET_ENC_DYN_SCENE_CTRL_INFO", "rcpp.0CB8.ImagePipeOffsetInfo.SharpnessOffset"), "SharpnessOffset");
					Set(Get("CONF_GET_ENC_DYN_SCENE_CTRL_INFO", "rcpp.0CB8.ImagePipeOffsetInfo.TemporalNoiseFilterOffset"), "TemporalNoiseFilterOffset");
					Set(Get("CONF_GET_ENC_DYN_SCENE_CTRL_INFO", "rcpp.0CB8.ImagePipeOffsetInfo.SpatialNoiseFilterOffset"), "SpatialNoiseFilterOffset");
					SetAttribute(Get("CONF_GET_ENC_DYN_SCENE_CTRL_INFO", "rcpp.0CB8.StreamsModiefierInfo"), "msg", "StreamingInfo");
					showStreamInfo = true;
					Visible(true, "StreamingInfo");
				}
				else
				{
					// showStreamInfo stays false here, so the priority stream and offset controls
					// are hidden below.
					Set(0, "DynamicSharpnessAndNoiseFiltering");
					Visible(false, "StreamingInfo");
				}
			}
			Visible(isAvailable, "DynamicSharpnessAndNoiseFiltering");
			Visible(showStreamInfo, "PriorityEncoderStream", "SharpnessOffset", "TemporalNoiseFilterOffset", "SpatialNoiseFilterOffset");
		}//DynamicSharpnessAndNoiseFiltering__OnValuesReceived
		private void HK_F41BC4A700CA51F82C53DD0792E47334C08D48FF__OnGuiAction()
		{
			// Writes byte 0, the on/off byte, which OnValuesReceived reads back after the page
			// reload.
			SetByte(Value, "CONF_ENC_DYN_SCENE_CTRL", 0);
			Save("CONF_ENC_DYN_SCENE_CTRL");
			Reload(1000, "PAGE");
		}//DynamicSharpnessAndNoiseFiltering__OnGuiAction
		private void HK_D1F63B077EB68CA7DEB6AC05A55A6DE580A5231F__OnGuiAction()
		{
			// Writes byte 1, the priority stream read into PriorityEncoderStream.
			SetByte(Value, "CONF_ENC_DYN_SCENE_CTRL", 1);
			Save("CONF_ENC_DYN_SCENE_CTRL");
			Reload(1000, "PAGE");
		}//DynamicSharpnessAndNoiseFiltering__OnGuiAction
		#endregion
		
		#region VidosConfSave
		private void HK_89F11388F92B5E53C11279D1F0D73FE06E159541__OnValuesSaved()
		{
			// ReassignProfiles runs after values have been saved.
			ReassignProfiles();
		}//HK_89F11388F92B5E53C11279D1F0D73FE06E159541__OnValuesSaved
		#endregion

		#region OnValuesReiceived CTRL
		private void HK_1E37624334AA3596AD05991B659A5E12F106E4CE__OnValuesReceivedCtrl()
		{
			// For overlay 1, PixelLevel is shown only when the overlay value is 2, and BlurLevel
			// only when it is 3.
			if (Exists("1/VCAoverlay/PixelLevel")) Visible(GetInt("1/VCAoverlay") == 2, "1/VCAoverlay/PixelLevel");
			if (Exists("1/VCAoverlay/BlurLevel")) Visible(GetInt("1/VCAoverlay") == 3, "1/VCAoverlay/BlurLevel");
		}//HK_1E37624334AA3596AD05991B659A5E12F106E4CE__OnValuesReceivedCtrl
		#endregion
		
		#region OnValuesReiceived CTRL 2
		private void HK_49432E5C757FFA688A17AAC023E3123B40BCAD6A__OnValuesReceivedCtrl()
		{
			// Applies the 2/VCAoverlay value to the 2/ level controls, gated by Exists on the 1/
			// level keys.
			if (Exists("1/VCAoverlay/PixelLevel")) Visible(GetInt("2/VCAoverlay") == 2, "2/VCAoverlay/PixelLevel");
			if (Exists("1/VCAoverlay/BlurLevel")) Visible(GetInt("2/VCAoverlay") == 3, "2/VCAoverlay/BlurLevel");
		}//HK_49432E5C757FFA688A17AAC023E3123B40BCAD6A__OnValuesReceivedCtrl
		#endregion
		
		#region OnValuesReiceived CTRL 3
		private void HK_F94E848244200A769040998DF78D7208B9172457__OnValuesReceivedCtrl()
		{
			// Applies the 3/VCAoverlay value to the 3/ level controls, gated by Exists on the 1/
			// level keys.
			if (Exists("1/VCAoverlay/PixelLevel")) Visible(GetInt("3/VCAoverlay") == 2, "3/VCAoverlay/PixelLevel");
			if (Exists("1/VCAoverlay/BlurLevel")) Visible(GetInt("3/VCAoverlay") == 3, "3/VCAoverlay/BlurLevel");
		}//HK_F94E848244200A769040998DF78D7208B9172457__OnValuesReceivedCtrl
		#endregion
		
		#region OnValuesReiceived CTRL 4
		private void HK_3F178E5E4423C160F8776D0733F6DC64DA467A01__OnValuesReceivedCtrl()
		{
			// Applies the 4/VCAoverlay value to the 4/ level controls, gated by Exists on the 1/
			// level keys.
			if (Exists("1/VCAoverlay/PixelLevel")) Visible(GetInt("4/VCAoverlay") == 2, "4/VCAoverlay/PixelLevel");
			if (Exists("1/VCAoverlay/BlurLevel")) Visible(GetInt("4/VCAoverlay") == 3, "4/VCAoverlay/BlurLevel");
		}//HK_3F178E5E4423C160F8776D0733F6DC64DA467A01__OnValuesReceivedCtrl
		#endregion
		
		#region ProfilOnValuesReceived
		private void HK_70257A7E6C331A9A7F270E05001915F4B64F8D0D__OnValuesReceived()
		{
			// The Profile value map is the value that Get returns for CID under viom_s1_kp_value.
			SetValueMap(Get(CID, "viom_s1_kp_value"), "Profile");
		}//HK_70257A7E6C331A9A7F270E05001915F4B64F8D0D__OnValuesReceived
		#endregion
	}//ConfigXmlLib
}//namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
