/*
 * Event handlers for a configuration page: they react to values being loaded, to user actions in
 * the page, and to saving. For keyboard cameras 18 through 32, a pair of handlers passes the
 * current value to the "DeviceChanged" method of the "../IP_MATRIX_CAMERAS_1_1" node, along with
 * the camera's Line, Stream and Preset keys. The other handlers build value maps for frame rates
 * and I-frame distances, keep MaxBitrate at or above TargetBitrate plus ten percent, reset colour
 * settings, and block a save that would leave no web port open. One handler marks
 * CONF_APP_OPTION_SET as changed, so that the OnSave handler switching on CONF_APP_OPTION_SET_CTRL
 * will later write a fixed option string for it.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
		private void HK_2CEE22F0D8FC6FBCBDEA13A3F8B7FB6D7F78998E__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA18", "cm:CONF_KBD_CONFIG_CAMERA18:Line", "cm:CONF_KBD_CONFIG_CAMERA18:Stream", "cm:CONF_KBD_CONFIG_CAMERA18:Preset");
		}
		private void HK_6DB12CC8C46BF85BA845061BBFFA49A1B6ABE303__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA18", "cm:CONF_KBD_CONFIG_CAMERA18:Line", "cm:CONF_KBD_CONFIG_CAMERA18:Stream", "cm:CONF_KBD_CONFIG_CAMERA18:Preset");
		}
		/// <summary>
		/// Cameras 19 to 32 repeat the same pair of handlers; only the camera number inside the key
		/// names changes, and the target node and method stay the same.
		/// </summary>
		private void HK_CCDE05E6C1AC84B54179C35524ECB43BDD74956F__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA19", "cm:CONF_KBD_CONFIG_CAMERA19:Line", "cm:CONF_KBD_CONFIG_CAMERA19:Stream", "cm:CONF_KBD_CONFIG_CAMERA19:Preset");
		}
		private void HK_A8AE55A5D5E4A8CAC7424106BE6BFC72BBBDF996__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA19", "cm:CONF_KBD_CONFIG_CAMERA19:Line", "cm:CONF_KBD_CONFIG_CAMERA19:Stream", "cm:CONF_KBD_CONFIG_CAMERA19:Preset");
		}
		private void HK_57546B6C79729FD2821E53C40040A443CAB7E499__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA20", "cm:CONF_KBD_CONFIG_CAMERA20:Line", "cm:CONF_KBD_CONFIG_CAMERA20:Stream", "cm:CONF_KBD_CONFIG_CAMERA20:Preset");
		}
		private void HK_BF820FC7FF9B4641123FB832226FC3C55101BDC5__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA20", "cm:CONF_KBD_CONFIG_CAMERA20:Line", "cm:CONF_KBD_CONFIG_CAMERA20:Stream", "cm:CONF_KBD_CONFIG_CAMERA20:Preset");
		}
		private void HK_C72D1ADD33A7284DFBE9E8D4560C97E94261A304__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA21", "cm:CONF_KBD_CONFIG_CAMERA21:Line", "cm:CONF_KBD_CONFIG_CAMERA21:Stream", "cm:CONF_KBD_CONFIG_CAMERA21:Preset");
		}
		private void HK_57EAF396C1CD2F05C0A3F224668A9B73A3FD3F3E__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA21", "cm:CONF_KBD_CONFIG_CAMERA21:Line", "cm:CONF_KBD_CONFIG_CAMERA21:Stream", "cm:CONF_KBD_CONFIG_CAMERA21:Preset");
		}
		private void HK_BA147A135223F557ABA597B6760DE5D5521160EF__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA22", "cm:CONF_KBD_CONFIG_CAMERA22:Line", "cm:CONF_KBD_CONFIG_CAMERA22:Stream", "cm:CONF_KBD_CONFIG_CAMERA22:Preset");
		}
		private void HK_2A888F0D640C0FD02F9BA969229837D5ECEFF385__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA22", "cm:CONF_KBD_CONFIG_CAMERA22:Line", "cm:CONF_KBD_CONFIG_CAMERA22:Stream", "cm:CONF_KBD_CONFIG_CAMERA22:Preset");
		}
		private void HK_D5A5E23E96306C3BB4C0DCD17861C29D83E026BC__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA23", "cm:CONF_KBD_CONFIG_CAMERA23:Line", "cm:CONF_KBD_CONFIG_CAMERA23:Stream", "cm:CONF_KBD_CONFIG_CAMERA23:Preset");
		}
		private void HK_D0EF8DF93F1A64B8A9154699C16509EC9832FBBD__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA23", "cm:CONF_KBD_CONFIG_CAMERA23:Line", "cm:CONF_KBD_CONFIG_CAMERA23:Stream", "cm:CONF_KBD_CONFIG_CAMERA23:Preset");
		}
		private void HK_F0A16AAC0E648EBA6BB272072A5156A30DF0852A__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA24", "cm:CONF_KBD_CONFIG_CAMERA24:Line", "cm:CONF_KBD_CONFIG_CAMERA24:Stream", "cm:CONF_KBD_CONFIG_CAMERA24:Preset");
		}
		private void HK_78E4C8F895FF4BA0250BD90DA9C741C0B9388677__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA24", "cm:CONF_KBD_CONFIG_CAMERA24:Line", "cm:CONF_KBD_CONFIG_CAMERA24:Stream", "cm:CONF_KBD_CONFIG_CAMERA24:Preset");
		}
		private void HK_5CA306E0AED7DA2F75AF97345859741B55F09075__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA25", "cm:CONF_KBD_CONFIG_CAMERA25:Line", "cm:CONF_KBD_CONFIG_CAMERA25:Stream", "cm:CONF_KBD_CONFIG_CAMERA25:Preset");
		}
		private void HK_ED24D9736A450AB8573CE93F26465A4E5E4C468F__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA25", "cm:CONF_KBD_CONFIG_CAMERA25:Line", "cm:CONF_KBD_CONFIG_CAMERA25:Stream", "cm:CONF_KBD_CONFIG_CAMERA25:Preset");
		}
		private void HK_BF62A5ED3E3DF25BE83C44C831DECB521A667246__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA26", "cm:CONF_KBD_CONFIG_CAMERA26:Line", "cm:CONF_KBD_CONFIG_CAMERA26:Stream", "cm:CONF_KBD_CONFIG_CAMERA26:Preset");
		}
		private void HK_84AB2BDEA4325E641A095527BC50D426D8D080DE__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA26", "cm:CONF_KBD_CONFIG_CAMERA26:Line", "cm:CONF_KBD_CONFIG_CAMERA26:Stream", "cm:CONF_KBD_CONFIG_CAMERA26:Preset");
		}
		private void HK_EAB668CA4398FD232D33F194E2EB1CC48D1319A5__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA27", "cm:CONF_KBD_CONFIG_CAMERA27:Line", "cm:CONF_KBD_CONFIG_CAMERA27:Stream", "cm:CONF_KBD_CONFIG_CAMERA27:Preset");
		}
		private void HK_52668EEFCAA4300DC1A517CE16A4FCA55768BEEE__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA27", "cm:CONF_KBD_CONFIG_CAMERA27:Line", "cm:CONF_KBD_CONFIG_CAMERA27:Stream", "cm:CONF_KBD_CONFIG_CAMERA27:Preset");
		}
		private void HK_0913799C6566ECF4B2F558B7B76C72E9E9B1F8D8__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA28", "cm:CONF_KBD_CONFIG_CAMERA28:Line", "cm:CONF_KBD_CONFIG_CAMERA28:Stream", "cm:CONF_KBD_CONFIG_CAMERA28:Preset");
		}
		private void HK_1951F6A088912F281C04A756A5967F7F87E139C3__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA28", "cm:CONF_KBD_CONFIG_CAMERA28:Line", "cm:CONF_KBD_CONFIG_CAMERA28:Stream", "cm:CONF_KBD_CONFIG_CAMERA28:Preset");
		}
		private void HK_E88AE7861FD1C10DEF18B8FDF74CFA63E7931352__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA29", "cm:CONF_KBD_CONFIG_CAMERA29:Line", "cm:CONF_KBD_CONFIG_CAMERA29:Stream", "cm:CONF_KBD_CONFIG_CAMERA29:Preset");
		}
		private void HK_C185214EEB445CFCB9B133689F5518114675A0D7__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA29", "cm:CONF_KBD_CONFIG_CAMERA29:Line", "cm:CONF_KBD_CONFIG_CAMERA29:Stream", "cm:CONF_KBD_CONFIG_CAMERA29:Preset");
		}
		private void HK_0038CDEDCFF67E2961DC5A343BCDB654CF6D64D9__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA30", "cm:CONF_KBD_CONFIG_CAMERA30:Line", "cm:CONF_KBD_CONFIG_CAMERA30:Stream", "cm:CONF_KBD_CONFIG_CAMERA30:Preset");
		}
		private void HK_6621EC755644112F417365473952359BB7C01BB3__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA30", "cm:CONF_KBD_CONFIG_CAMERA30:Line", "cm:CONF_KBD_CONFIG_CAMERA30:Stream", "cm:CONF_KBD_CONFIG_CAMERA30:Preset");
		}
		private void HK_01C7A81B47228E6828AD84485CC2B75BDF40E9F2__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA31", "cm:CONF_KBD_CONFIG_CAMERA31:Line", "cm:CONF_KBD_CONFIG_CAMERA31:Stream", "cm:CONF_KBD_CONFIG_CAMERA31:Preset");
		}
		private void HK_B837420096C57DD62E36A90E69F207DCA04BB680__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA31", "cm:CONF_KBD_CONFIG_CAMERA31:Line", "cm:CONF_KBD_CONFIG_CAMERA31:Stream", "cm:CONF_KBD_CONFIG_CAMERA31:Preset");
		}
		/// <summary>
		/// Camera 32 is the last pair here. Adding another camera means adding both handlers with
		/// all four key names changed together; the Line, Stream and Preset keys must carry the
		/// same number as the main key.
		/// </summary>
		private void HK_904F6C05E390F137AF47EF906E41D808856B4F13__OnValuesReceived()
		{
			if (MultipleValue(CID))
				return;
			if (Value != "0.0.0.0")
				ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA32", "cm:CONF_KBD_CONFIG_CAMERA32:Line", "cm:CONF_KBD_CONFIG_CAMERA32:Stream", "cm:CONF_KBD_CONFIG_CAMERA32:Preset");
		}
		private void HK_1A1CF37E1F0A914D17FC0C59DDCB2B500E979B95__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value, "CONF_KBD_CONFIG_CAMERA32", "cm:CONF_KBD_CONFIG_CAMERA32:Line", "cm:CONF_KBD_CONFIG_CAMERA32:Stream", "cm:CONF_KBD_CONFIG_CAMERA32:Preset");
		}
		/// <summary>
		/// Copies "OutputLevel" into CONF_AUDIO_OUTPUT_LEVEL_N2 at save time and marks that key
		/// changed. When MultipleValue reports true for "OutputLevel", the copy is skipped, so the
		/// target keeps its previous value.
		/// </summary>
		private void HK_A51FE04F98EE13133F50893C295B85123E57D898__OnSave()
		{
			if (MultipleValue( "OutputLevel"))
				return;
			string value = Get( "OutputLevel");
			string[] sets1 = { "CONF_AUDIO_OUTPUT_LEVEL_N2",  };
			Set(value, sets1);
			string[] sets2 = { "CONF_AUDIO_OUTPUT_LEVEL_N2",  };
			SetChanged(true, sets2);
		}
		/// <summary>
		/// Acts only when CONF_APP_OPTION_SET is flagged as changed, for example by the GUI handler
		/// that clears the flag on the _CTRL key and sets it on this one.
		/// </summary>
		private void HK_3F48924F175E37B799EBC4E340A8954A85998D00__OnSave()
		{
			string[] sets0 = { "CONF_APP_OPTION_SET",  };
			if(Changed( sets0))
			{
				// Selects the option string from the integer form of CONF_APP_OPTION_SET_CTRL.
				// Cases 6 and 10 write the same string, and so do 23 and 28; 15 and 27 each write
				// their own. Any other number matches no case, so nothing is written and
				// CONF_APP_OPTION_SET keeps its current content.
				switch(ConvertToInt32(Get( "CONF_APP_OPTION_SET_CTRL")))
				{
					case 6:
					{
						string value = "02-01.03.00-23E643BB-9BFF13D6-85986C2A-CCA32A01-F88027F5";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
					case 10:
					{
						string value = "02-01.03.00-23E643BB-9BFF13D6-85986C2A-CCA32A01-F88027F5";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
					case 15:
					{
						string value = "02-01.04.00-1588D5E0-A784BABF-2F1A4877-A480C574-1667E5B0";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
					case 27:
					{
						string value = "02-01.04.01-0578E48A-0D28EEF1-05A7F2E5-E7D49854-670F5A17";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
					case 23:
					{
						string value = "02-01.03.01-38A31784-A7E39734-E05FD3D1-13FF2DEE-E94E7DF4";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
					case 28:
					{
						string value = "02-01.03.01-38A31784-A7E39734-E05FD3D1-13FF2DEE-E94E7DF4";
						string[] sets = { "CONF_APP_OPTION_SET",  };
						Set((object)value, sets);
						break;
					}
				}
			}
		}
		/// <summary>
		/// Chooses the value map for CID from the device type IDs. The three checks run in order
		/// and each match overwrites the map, so when more than one group matches, the last one
		/// wins. When none match, the empty string from the start is passed unchanged to
		/// SetValueMap.
		/// </summary>
		private void HK_F9751061E99BF3C040679A4A0688B212B374E15F__OnValuesReceived()
		{
			string lt_NewValueMap = "";
			ushort[] deviceTypeIDs1 = { 82, 83,  };
			if (AllDeviceTypeIDsMatch( deviceTypeIDs1))
			{
				// The keys 15, 27, 6 and 23 in these maps are among the numbers that the
				// CONF_APP_OPTION_SET_CTRL switch in the OnSave handler handles.
				lt_NewValueMap = "15=VIP X1600 M4S|27=VIP X1600 M2S";
			}
			ushort[] deviceTypeIDs2 = { 30, 31,  };
			if (AllDeviceTypeIDsMatch( deviceTypeIDs2))
			{
				lt_NewValueMap = "6=VideoJet X20|23=VideoJet X20 VCA";
			}
			ushort[] deviceTypeIDs3 = { 32, 33,  };
			if (AllDeviceTypeIDsMatch( deviceTypeIDs3))
			{
				lt_NewValueMap = "6=VideoJet X20|23=VideoJet X20 VCA";
			}
			SetValueMap(lt_NewValueMap, CID);
			// A positive hardware version from GetHwVerId becomes the value of CID. Zero or a
			// negative result marks CID as multiple-valued instead. GetHwVerId is called once for
			// the test and again for the value.
			if (GetHwVerId() > 0)
			{
				object value = GetHwVerId();
				string[] sets = { CID,  };
				Set(value, sets);
			}
			else
			{
				string[] sets = { CID,  };
				SetMultipleValue(sets);
			}
		}
		/// <summary>
		/// Moves the changed flag from CONF_APP_OPTION_SET_CTRL to CONF_APP_OPTION_SET, so on save
		/// only the option-set key counts as changed and the OnSave switch runs. It also enables
		/// $buttonset.
		/// </summary>
		private void HK_4E281CDB9511D463634F29C43BDC90D3F08FFDF5__OnGuiAction()
		{
			string[] sets0 = { "CONF_APP_OPTION_SET_CTRL",  };
			SetChanged(false, sets0);
			string[] sets1 = { "CONF_APP_OPTION_SET",  };
			SetChanged(true, sets1);
			string[] sets2 = { "$buttonset",  };
			Enable(true, sets2);
		}
		/// <summary>
		/// Resets saturation, brightness and contrast to 128 and the spatial noise filter to 0. It
		/// saves exactly those four attributes, then calls Reload, so the page shows what was
		/// stored rather than only the local edits.
		/// </summary>
		private void HK_5B14809EEED8F9AF77749E4DE13B88B8381B7B51__OnGuiAction()
		{
			object value = 128;
			string[] sets0 = { "Color/Saturation", "Color/Brightness", "Color/Contrast",  };
			Set( value, sets0);
			object value2 = 0;
			string[] sets1 = { "Enhancement/NoiseReduction/SpatialFilter",  };
			Set( value2, sets1);
			string[] attrs3 = { "Color/Saturation", "Color/Brightness", "Color/Contrast", "Enhancement/NoiseReduction/SpatialFilter",  };
			Save( attrs3);
			string[] attrs4 = { "",  };
			Reload( attrs4);
		}
		/// <summary>
		/// Builds one frame-rate map from CONF_VIN_BASE_FRAMERATE and CONF_VIN_FORMAT, with 30 as
		/// the default rate, and gives it to both streams. Each stream's I-frame distance map is
		/// then computed from its own FrameRate key and stored as the "valuemap" attribute of the
		/// matching ../H264 entry.
		/// </summary>
		private void HK_FA5EBFACBA9C7B040CF13ACFE00F0BA3D9E746D6__OnValuesReceived()
		{
			string fpsValueMap = GetFpsMap("CONF_VIN_BASE_FRAMERATE", "CONF_VIN_FORMAT", defaultRate: 30);
			SetValueMap(fpsValueMap, "1/FrameRate");
			SetValueMap(fpsValueMap, "2/FrameRate");
			string IFrameDistanceValueMap = GetIFrameDistnaceMap("", "CONF_VIN_BASE_FRAMERATE", "1/FrameRate", "CONF_VIN_FORMAT", defaultRate: 30);
			string[] sets13 = { "../H264/1/IFrameDistance",  };
			SetAttribute(IFrameDistanceValueMap, "valuemap", sets13);
			string IFrameDistanceValueMap_1 = GetIFrameDistnaceMap("", "CONF_VIN_BASE_FRAMERATE", "2/FrameRate", "CONF_VIN_FORMAT", defaultRate: 30);
			string[] sets14 = { "../H264/2/IFrameDistance",  };
			SetAttribute(IFrameDistanceValueMap_1, "valuemap", sets14);
		}
		private void HK_20CFD5EC778ABABA29151F6B79AB9F421F224326__OnValuesReceived()
		{
			// Uses the CONF_MPEG4_NAME__COLLECTION entry looked up with "viom_s1_kp_value" as the
			// value map of Profile.
			SetValueMap(Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value"), "Profile");
		}
		/// <summary>
		/// Single-stream form of the frame-rate setup. The source keys are read through the
		/// absolute /Video path, and the I-frame map goes straight onto IFrameDistance through
		/// SetValueMap rather than as an attribute.
		/// </summary>
		private void HK_15FEE5D79814DA4D1B57C69F6B0CE3D8C5EAD4E4__OnValuesReceived()
		{
			string fpsValueMap = GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE", "/Video/CONF_VIN_FORMAT", defaultRate: 30);
			SetValueMap(fpsValueMap, "FrameRate");
			SetValueMap(GetIFrameDistnaceMap("", "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate", "/Video/CONF_VIN_FORMAT", defaultRate: 30), "IFrameDistance");
		}
		/// <summary>
		/// Keeps MaxBitrate at least as large as the ceiling of TargetBitrate times 1.1. For
		/// example, with TargetBitrate 2001 and MaxBitrate 2100, the bound is ceiling(2201.1) =
		/// 2202, so MaxBitrate becomes 2202 and is marked changed. With MaxBitrate 2300 it is left
		/// alone. $buttonset is enabled in both cases.
		/// </summary>
		private void HK_4756C1BD21BBCD0BCC0F2B6BA709FE40B78710DD__OnGuiAction()
		{
			if (ConvertToInt32(Get( "MaxBitrate")) < MathCeiling(ConvertToInt32(Get( "TargetBitrate")) * 1.1))
			{
				object value = MathCeiling(ConvertToInt32(Get( "TargetBitrate")) * 1.1);
				string[] sets2 = { "MaxBitrate",  };
				Set( value, sets2);
				string[] sets3 = { "MaxBitrate",  };
				SetChanged(true, sets3);
			}
			string[] sets4 = { "$buttonset",  };
			Enable(true, sets4);
		}
		/// <summary>
		/// Same bitrate bound as the handler above. In addition, TargetBitrate itself is marked
		/// changed, so it is saved even when MaxBitrate was not adjusted.
		/// </summary>
		private void HK_C665B1C652308894FD6AEB36821A2DF372728945__OnGuiAction()
		{
			if (ConvertToInt32(Get( "MaxBitrate")) < MathCeiling(ConvertToInt32(Get( "TargetBitrate")) * 1.1))
			{
				object value = MathCeiling(ConvertToInt32(Get( "TargetBitrate")) * 1.1);
				string[] sets2 = { "MaxBitrate",  };
				Set( value, sets2);
				string[] sets3 = { "MaxBitrate",  };
				SetChanged(true, sets3);
			}
			string[] sets4 = { "$buttonset",  };
			Enable(true, sets4);
			string[] sets5 = { "TargetBitrate",  };
			SetChanged(true, sets5);
		}
		/// <summary>
		/// Sets only the FrameRate value map; no I-frame distance map is derived here.
		/// </summary>
		private void HK_8C608608A48CC163D2A8879177F4C94EFCC4A397__OnValuesReceived()
		{
			string fpsValueMap = GetFpsMap("CONF_VIN_BASE_FRAMERATE", "CONF_VIN_FORMAT", defaultRate: 30);
			SetValueMap(fpsValueMap, "FrameRate");
		}
		/// <summary>
		/// Flags ProfileID as changed and enables $buttonset, so the new profile choice is included
		/// in the next save.
		/// </summary>
		private void HK_729663BB75E1159DE5460AC54FF3B5A00B4D05B5__OnGuiAction()
		{
			string[] sets0 = { "ProfileID",  };
			SetChanged(true, sets0);
			string[] sets1 = { "$buttonset",  };
			Enable(true, sets1);
		}
		/// <summary>
		/// Rejects a save where both Port/HTTP and Port/HTTPS convert to 0. A warning dialog is
		/// shown and the save is aborted. If either port is nonzero, the save goes ahead.
		/// </summary>
		private void HK_77830D4408FADDD8CE3493A395AAB4AF9A0EBD23__OnSave()
		{
			if(ConvertToInt32(Get( "Port/HTTP"))==0 && ConvertToInt32(Get( "Port/HTTPS"))==0)
			{
				ShowDialog("MessageBox", tr("You can switch off the HTTP port only if you have activated an HTTPS port."), tr("Warning"), "OK", "Warning");
				Abort("SAVE");
			}
		}
	}
}
