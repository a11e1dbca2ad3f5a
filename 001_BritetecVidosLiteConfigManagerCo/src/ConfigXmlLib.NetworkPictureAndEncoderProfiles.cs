/*
 * Event handlers for the configuration pages: network addressing, the HTTP port check on save,
 * encryption and key exchange, picture-setting resets, audio level limits, multicast streaming
 * addresses, and MPEG-4/MPEG-2 encoder profiles. The handlers share no fields. They work through
 * named values, often given by relative paths such as "../Video1/...", and through ExecMethod,
 * which runs another element's handler by name. The encoder pages use a fixed two-step order. On
 * save, the profile-selection page clears its own changed flags if the profile page's
 * EncoderChanged returns true. After the profile values are sent, the profile page saves those
 * selections itself.
 */
#pragma warning disable 1591

using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{

		/// <summary>
		/// When DHCP is on (value 1) or differs across the selected devices (MultipleValue), the
		/// manual address, mask, gateway and DNS fields are disabled. For example, DHCP/1 = "0" on
		/// a single device makes all four fields editable.
		/// </summary>
		private void HK_F087650CAD4A06B3AE62BA11ECC14ED900E2FEE7__OnValuesReceived()
		{
			if (MultipleValue("DHCP/1") || ConvertToInt32(Get("DHCP/1")) == 1)
			{
				Enable(false, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway", "DNS/1");
			}
			else
			{
				Enable(true, "IP/1/Address", "IP/1/Mask", "IP/1/Gateway", "DNS/1");
			}
		}
		/// <summary>
		/// Runs the DHCP element's OnValuesReceived so the IP fields follow the new checkbox state
		/// at once, then enables the button set so the change can be saved.
		/// </summary>
		private void HK_927E2A3D8F184057822AE5826EAB8FB02D9BAF39__OnGuiAction()
		{
			ExecMethod("DHCP/1", "OnValuesReceived");

			Enable(true, "$buttonset");
		}
		/// <summary>
		/// Shows bit 1 of byte 23 of CONF_APP_OPTION on this control as 1 or 0; when the option
		/// differs between devices, the control is marked as multiple-valued instead.
		/// </summary>
		private void HK_26733BDC51F3216AB44D385EAEBE64A165A71A88__OnValuesReceived()
		{
			if (!MultipleValue("CONF_APP_OPTION"))
			{
				int bitValues=ConvertToInt32(GetByte("CONF_APP_OPTION",23));
				bool checkValue=BitSet(bitValues,1);
				if (checkValue)
				{
				Set(1,CID);
				}
				else
				{
				Set(0,CID);
				}
			}
			else
			{
			SetMultipleValue(CID);	
			}
		}
		/// <summary>
		/// Clears this control's own changed flag, so the checkbox value is not saved as a plain
		/// value. Instead, one of two fixed strings is sent to the same rcpp target: one for 0, the
		/// other for any nonzero value.
		/// </summary>
		private void HK_02AC3FA95A39ADD03DF4E04F1FCD218E6D07009F__OnGuiAction()
		{
			SetChanged(false, CID);

			if (ConvertToInt32(Value) == 0)
			{
				SendVal("02-01.41.00-CA429DA7-E96811A0-BEEE334A-9DF6FEE3-B076EC5C", "rcpp:09E21031n1", false);
			}
			else
			{
				SendVal("02-01.41.01-F02A80E8-7AF66FC4-5AFC276B-2F363FF4-41498CE6", "rcpp:09E21031n1", false);
			}
		}
		/// <summary>
		/// Blocks saving only when both HTTP and HTTPS are 0; the warning is shown first, then
		/// Abort stops the save. If either port is nonzero, the save continues.
		/// </summary>
		private void HK_D683AD1B2E5A408A8AF3AA5AC40F6D7B1D186580__OnSave()
		{
			if (ConvertToInt32(Get("../Details/Port/HTTP")) == 0 &&
				ConvertToInt32(Get("../Details/Port/HTTPS")) == 0)
			{
				ShowDialog("MessageBox",
					tr("You can switch off the HTTP port only if you have activated an HTTPS port."),
					tr("Warning"), "OK", "Warning");

				Abort("SAVE");
			}
		}
		/// <summary>
		/// Same DHCP rule as the handler above, but it reaches the IP fields through "../", so it
		/// is attached one level below them.
		/// </summary>
		private void HK_E90D8E54A3F0ED012D81E4384458EF3A480B055A__OnValuesReceived()
		{
			if (MultipleValue("DHCP/1") || ConvertToInt32(Get("DHCP/1")) == 1)
				Enable(false, "../IP/1/Address", "../IP/1/Mask", "../IP/1/Gateway", "../DNS/1");
			else
				Enable(true, "../IP/1/Address", "../IP/1/Mask", "../IP/1/Gateway", "../DNS/1");
		}
		/// <summary>
		/// While status is REQUEST, Enabled and AutoKeyInterchange stay disabled. Otherwise they
		/// are enabled only when bit 2 of the option byte is set, and they stay disabled when the
		/// option differs across devices.
		/// </summary>
		private void HK_8712AC33567CA6121DC5B9D191D388705A47360A__OnValuesReceived(Status status)
		{
			if (status != Status.REQUEST)
			{
				if (!MultipleValue("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION"))
				{
				bool checkValue= BitSet(GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION",-1),2);
					if (checkValue)
					{
					Enable(true,"Enabled","AutoKeyInterchange");
					}
					else
					{
					Enable(false,"Enabled","AutoKeyInterchange");	
					}
				}
				else
				{
				Enable(false,"Enabled","AutoKeyInterchange");
				}
			}
			else
			{
				Enable(false, "Enabled", "AutoKeyInterchange");
			}
		}
		/// <summary>
		/// Turning encryption on also switches on AutoKeyInterchange. Turning it off needs a Yes in
		/// the confirmation dialog; No reloads the page, which discards the unchecked state and
		/// leaves the buttons as they were.
		/// </summary>
		private void HK_3D79AD153A0B4CD5508D1E430CA3AF13F885B1ED__OnGuiAction()
		{
		if (ConvertToBool(Get("Enabled")))
			{
			Set(true,"AutoKeyInterchange");
			Enable(true,"$buttonset");
			}
			else
			{
			DialogResult dialogResult= ShowDialog("MessageBox",tr("All keys which are currently saved in the device will be deleted if encryption is turned off. Do you want to turn off encryption now?"),	tr("Warning"),"YesNo","Warning");
				if (dialogResult==DialogResult.No)
				{
				Reload("PAGE");
				}
				else
				{
				Set(false, "AutoKeyInterchange");
				Enable(true, "$buttonset");
				}
			}
		}
		private void HK_542480E82C297DD0D7B590E83533765426EBE99E__OnValuesReceived()
		{
			byte CONF_APP_OPTION = 0;
			bool CONF_APP_OPTION0_set = false;
			bool NTCIP = false;

			// Nothing happens unless the first firmware query is true. Within that branch, the
			// NTCIP flag comes from the device capability only when the second firmware query is
			// also true, and device type 149 forces it true in any case.
			if (ConvertToBool(GetSysVal("$fw_version_be(552)")))
			{
				CONF_APP_OPTION = GetByte("../CONF_APP_OPTION_VAL_CONT/CONF_APP_OPTION", 23);

				CONF_APP_OPTION0_set = BitSet(CONF_APP_OPTION, 0);

				if (GetSysValBool("$fw_version_be(590)"))
				{
					NTCIP = ConvertToBool(GetSysVal("$DevCap.NTCIP"));
				}

				if (ContainsDeviceTypeID(149))
				{
					NTCIP = true;
				}

				// Port and Address are disabled only when option bit 0 is clear and the NTCIP
				// flag set above is false.
				if (!CONF_APP_OPTION0_set && !NTCIP)
				{
					// Port and Address are only ever disabled here; nothing in this handler
					// enables them again.
					Enable(false, "Port", "Address");
				}

			}
		}
		/// <summary>
		/// Each of these one-line actions saves its single picture value immediately, so moving the
		/// control writes to the device without the page's Save button.
		/// </summary>
		private void HK_5D0B6DC0B1DBDE656F98887E9E9E46A67E191E1B__OnGuiAction()
		{
			Save("IQ_BRIGHTNESS");
		}
		private void HK_8CBCCC704D7C92210FD9EB1434289572A65C7769__OnGuiAction()
		{
			Save("IQ_CONTRAST");
		}
		private void HK_834501E2423D07E2CA431D18D163C20738EBEA66__OnGuiAction()
		{
			Save("IQ_SATURATION");
		}
		private void HK_975A10130906B12096255B8031701A2ABEA3CC19__OnGuiAction()
		{
			Save("IQ_VIDEO_PREFILTER");
		}
		private void HK_D8D347C62658EC5C428AC6C5D6428ADD1EED36A0__OnGuiAction()
		{
			// Brightness, contrast and saturation are reset to 0x80 (128) and the prefilter to 0.
			// All four are saved, then the page is reloaded so the controls show the stored
			// values.
			Set(0x80,"IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Set(0,"IQ_VIDEO_PREFILTER");
			Save("IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION","IQ_VIDEO_PREFILTER");
			Reload("../PictureSettings_LPFX2_1");
		}
		private void HK_B321445FF8A4C4E5D6BF3F7A40F259EE7425B2C2__OnGuiAction()
		{
		ShowDialog("Snapshot", Get("IQ_SEL"));
		}
		/// <summary>
		/// Limits the MicrophoneLevel control's maximum to the device-reported CONF_AUDIO_MIC_MAX.
		/// </summary>
		private void HK_5F40E001CED99A44BF751F6B35F8DC909388FC77__OnValuesReceived()
		{
			SetMax(Get("CONF_AUDIO_MIC_MAX"), "MicrophoneLevel");
		}
		/// <summary>
		/// If the profile page reports an encoder change, all four active-profile selections are
		/// left out of this save. The profile page's OnValuesSended saves them after its own values
		/// have been sent.
		/// </summary>
		private void HK_58821A5BD82A09BD1D836FBCC5D72D9E9D04F5DB__OnSave()
		{
			if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1", "EncoderChanged")))
			{
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2",
					"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2");
			}
		}
		/// <summary>
		/// Copies the selected preset into the profile page's MPEG4_ENCODER_PRESET; the GUI-action
		/// version below also enables the buttons.
		/// </summary>
		private void HK_AF5ACE7AD3CD0E071F3FCC9CBE8979B5AD61221F__OnValuesReceived()
		{
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1/MPEG4_ENCODER_PRESET");
		}
		private void HK_ED0D6C427A7E705FC1EC36D5B62280CEB7247E9C__OnGuiAction()
		{
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX2_1_1/MPEG4_ENCODER_PRESET");

			Enable(true, "$buttonset");
		}
		private void HK_4E17B540846D996CC485C0C78D886945E4A891D1__OnValuesSended()
		{
			// Runs this element's own EncoderChanged. If it returns true, the four stream
			// selections are saved again after the profile values have gone out.
			if (ConvertToBool(ExecMethod("EncoderChanged")))
			{
				Save("../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2",
					"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2");
			}
		}
		private void HK_6A2C5EE8E3F0AB2E7FA3AEABCC6B7D3E5B08F20E__OnGuiAction()
		{
			// Sets the defaults flag and saves it in the same call as the four selections.
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save("CONF_MPEG4_DEFAULTS", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2",
				"../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2");
		}
		private void HK_8D6268D7851CAB6279D16F68D1911B439137F546__OnValuesReceived()
		{
			// When the address differs across devices, the handler returns early, leaving the
			// checkbox and the read-only state untouched.
			if (MultipleValue("M_ADDRESS_I2S1"))
				return;

			bool enabled = Get("M_ADDRESS_I2S1") != "0.0.0.0";

			Set(enabled, "ENABLE_STREAMING_I2S1");
			SetAttribute((!enabled).ToString(), "readonly", "M_ADDRESS_I2S1", "M_PORT_I2S1", "CONF_VIDEO_ENC_STREAMING_I2S1");
		}
		private void HK_E41FC394F2EEDC8895A6178184B42DAF183F4071__OnGuiAction()
		{
			bool check = !GetBool(CID);

			Set(check ? "0.0.0.0" : GetResponse("M_ADDRESS_I2S1"), "M_ADDRESS_I2S1");
			if (check)
				Set(false, "CONF_VIDEO_ENC_STREAMING_I2S1");

			SetAttribute(check.ToString(), "readonly", "M_ADDRESS_I2S1", "M_PORT_I2S1", "CONF_VIDEO_ENC_STREAMING_I2S1");
			Enable(true, "$buttonset");
		}
		private void HK_AA3514BF94A1235A3648455A0598EF3C5D5ECBC0__OnValuesReceived()
		{
			// Same rule as for the first stream, applied to the I2S2 values.
			if (MultipleValue("M_ADDRESS_I2S2"))
				return;

			bool enabled = Get("M_ADDRESS_I2S2") != "0.0.0.0";

			Set(enabled, "ENABLE_STREAMING_I2S2");
			SetAttribute((!enabled).ToString(), "readonly", "M_ADDRESS_I2S2", "M_PORT_I2S2", "CONF_VIDEO_ENC_STREAMING_I2S2");
		}
		private void HK_EBC5245DC59EE6EDC0108EF0309AFC06A4A23A09__OnGuiAction()
		{
			// Mirror of the first stream's toggle for the I2S2 address, port and streaming flag.
			bool check = !GetBool(CID);

			Set(check ? "0.0.0.0" : GetResponse("M_ADDRESS_I2S2"), "M_ADDRESS_I2S2");
			if (check)
				Set(false, "CONF_VIDEO_ENC_STREAMING_I2S2");

			SetAttribute(check.ToString(), "readonly", "M_ADDRESS_I2S2", "M_PORT_I2S2", "CONF_VIDEO_ENC_STREAMING_I2S2");
			Enable(true, "$buttonset");
		}
		private void HK_602BC0C3B2C852E346483244F69F4E6D4E30353A__OnSave()
		{
			// Nothing is copied when OutputLevel differs across devices.
			if (MultipleValue("OutputLevel"))
			{
				return;
			}

			Set(Get("OutputLevel"), "CONF_AUDIO_OUTPUT_LEVEL_N2");
			// Marks the target as changed explicitly, so it is included in this save.
			SetChanged(true, "CONF_AUDIO_OUTPUT_LEVEL_N2");
		}
		private void HK_1E1F353FB91F016BB966C5BD5D1756E179D9DF12__OnValuesReceived()
		{
		// Limits each input level slider to its own device-reported maximum.
		SetMax(Get("CONF_AUDIO_INPUT_MAX_1"), "InputLevel");
		}
		private void HK_7638EA2F11B979818A7371C049614181E7868ABC__OnValuesReceived()
		{
		SetMax(Get("CONF_AUDIO_INPUT_MAX_2"), "InputLevel2");
		}
		private void HK_7B596A8F50D3083BAF3891F2FCE1718082D8F4FD__OnValuesReceived()
		{
			// If no resolution list is available (null or empty), Resolution is disabled.
			// Otherwise the list becomes its value map and it shows CONF_MPEG4_RESOLUTION.
			string resolutions = SdVideoResolutions("wd");
			if (string.IsNullOrEmpty(resolutions))
				{
				Enable(false, "Resolution");
				}
				else
				{
				SetValueMap(resolutions, "Resolution");
				Set(Get("CONF_MPEG4_RESOLUTION"), "Resolution");
				}
				// The I-frame distance map is rebuilt in both cases from the base frame rate and
				// the FrameRate control.
				SetValueMap(GetIFrameDistnaceMap("", "CONF_VIN_BASE_FRAMERATE", "FrameRate"), "IFrameDistance");
		}
		private void HK_F7637AEF93D3F08C256615F6B1A1521A922F8B3A__OnValuesReceivedCtrl()
		{
			// Builds the FrameRate choices from CONF_VIN_BASE_FRAMERATE.
			SetValueMap(GetFpsMap("CONF_VIN_BASE_FRAMERATE", null, null, 30), "FrameRate");
		}
		private void HK_6F20AF2F4F67C510B7B8A95C1C4A37949F287EE8__OnGuiAction()
		{
			// The Resolution control clears its own flag so that only CONF_MPEG4_RESOLUTION
			// carries the change into the save.
			Enable(true,"$buttonset");
			SetChanged(false,CID);
			Set(Value,"CONF_MPEG4_RESOLUTION");
			SetChanged(true,"CONF_MPEG4_RESOLUTION");
		}
		private void HK_168C0F7AFD0EE7B578579198BAB3BBA4753ECA47__OnGuiAction()
		{
			// Reset without a prefilter; the same three values are set to 0x80, saved and
			// reloaded.
			Set(0x80,"IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Save("IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Reload("../PictureSettings_1");
		}
		private void HK_19ADDFDECE1D501B818E95CAE962563DB8D0DB41__OnSave()
		{
			// VJ1000 variant of the save-order rule; the single ACTIVE_PROFILE is saved later by
			// the OnValuesSended below.
			if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1", "EncoderChanged")))
			{
				SetChanged(false, "ACTIVE_PROFILE");
			}
		}
		private void HK_F9F244CB4D124782C0EF566F4754F65BA00F3619__OnValuesReceived()
		{
		Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1/MPEG4_ENCODER_PRESET");
		}
		private void HK_A85CB4A1EEE06DC6CBF8AAA38B4134142C8F7A49__OnGuiAction()
		{
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ1000_1_1/MPEG4_ENCODER_PRESET");

			Enable(true, "$buttonset");
		}
		/// <summary>
		/// Returns true if any of the eight listed values changed, including the G.711 setting on
		/// the sibling AudioStream page. It is called by name through ExecMethod.
		/// </summary>
		private bool HK_D1B1FDD0CCF9F6DED261EA374F96C96FCF7F2162__EncoderChanged()
		{
			return Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_I_FRAME_QUANT", "CONF_MPEG4_P_FRAME_QUANT",
			                "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION", "../AudioStream/CONF_AUDIO_G711");
		}
		private void HK_629790E674A4F367AE0DC7D265288AC9376BF409__OnValuesSended()
		{
			if (ConvertToBool(ExecMethod("EncoderChanged")))
			{
				Save("../ProfileSelection/ACTIVE_PROFILE");
			}
		}
		private void HK_F8977C166363E3BC9BC5378B64A315908ECEA1D4__OnGuiAction()
		{
			// Resets to defaults and saves ACTIVE_PROFILE in the same call.
			Set(true, "CONF_MPEG4_DEFAULTS");
			Save("CONF_MPEG4_DEFAULTS", "../ProfileSelection/ACTIVE_PROFILE");
		}
		private void HK_157C3C668857081730EF597FAB871B50BCB84C89__OnGuiAction()
		{
			Save("IQ_QUALITY");
		}
		private void HK_67E5B356F42966EA742EFC62E6A4F77958B9F3CF__OnGuiAction()
		{
			// This reset also sets IQ_QUALITY to 0x80 along with the three picture values.
			Set(0x80,"IQ_CONTRAST","IQ_SATURATION", "IQ_BRIGHTNESS", "IQ_QUALITY");
			Save("IQ_CONTRAST","IQ_SATURATION", "IQ_BRIGHTNESS", "IQ_QUALITY");
			Reload("../PictureSettings_VJ100_1");
		}
		private void HK_FDB65D5ED15DAAFC055126B33FE6CAD64CC78308__OnValuesReceived()
		{
		Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1/MPEG4_ENCODER_PRESET");
		}
		private void HK_B9503D691DDA0252231B1E97B5CEE4DA60396342__OnGuiAction()
		{
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1/MPEG4_ENCODER_PRESET");

			Enable(true, "$buttonset");
		}
		private void HK_7D53DAAEC08C48DCF1EDDCD22D8F233BF91EE845__OnSave()
		{
			// Clears both stream selections when the VIP_VJ_10 profile page reports a change; the
			// handler below saves them after sending.
			if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VIP_VJ_10_1_1", "EncoderChanged")))
			{
				SetChanged(false, "ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
			}
		}
		private void HK_A0CC9C6A7F10E127E996072B6A032CC84DB3510E__OnValuesSended()
		{				
			// Checks the same eight values as EncoderChanged, but inline.
			if (Changed("CONF_MPEG4_NAME", "CONF_MPEG4_BANDWIDTH_KBPS", "CONF_MPEG4_I_FRAME_QUANT", "CONF_MPEG4_P_FRAME_QUANT",
			                "CONF_MPEG4_INTRA_FRAME_DISTANCE", "CONF_MPEG4_FRAME_SKIP_RATIO", "CONF_MPEG4_RESOLUTION", "../AudioStream/CONF_AUDIO_G711"))
			{
				Save("../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_1", "../ProfileSelection/ENC_1_ACTIVE_PROFILE_STREAM_2");
			}
		}
		private void HK_F9AD645C6F38CF05D7BCA31E63F43A452BD48B42__OnGuiAction()
		{
			// Same three-value reset, reloading the VJ800 picture page.
			Set(0x80,"IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Save("IQ_BRIGHTNESS","IQ_CONTRAST","IQ_SATURATION");
			Reload("../PictureSettings_VJ800_0_4_8_1");
		}
		private void HK_8F1B2414934F8F918FAA2D854ED90F4801AF2547__OnSave()
		{
			// MPEG-2 variant: all eight encoder selections are left out of this save if the
			// profile changed.
			if (ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1", "EncoderChanged")))
			{
				SetChanged(false, "ACTIVE_PROFILE_MPEG2_ENC_1",
					"ACTIVE_PROFILE_MPEG2_ENC_2",
					"ACTIVE_PROFILE_MPEG2_ENC_3",
					"ACTIVE_PROFILE_MPEG2_ENC_4",
					"ACTIVE_PROFILE_MPEG2_ENC_5",
					"ACTIVE_PROFILE_MPEG2_ENC_6",
					"ACTIVE_PROFILE_MPEG2_ENC_7",
					"ACTIVE_PROFILE_MPEG2_ENC_8");
			}
		}
		private void HK_3C21AC6D93B19A5DDAB2BA3DDDCD6E97B677DE19__OnValuesReceived()
		{
		// Mirrors the selection into MPEG2_ENCODER_PRESET, not the MPEG-4 preset.
		Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1/MPEG2_ENCODER_PRESET");
		}
		private void HK_F27FF6721FEECD2D62518EC0E98014639D532552__OnGuiAction()
		{
			Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_VJ8000_1_1/MPEG2_ENCODER_PRESET");

			Enable(true, "$buttonset");
		}
		private bool HK_D0598F178EEC45865CFDCCC5E4C26B36F347C0BE__EncoderChanged()
		{
			// Returns true if any of the six MPEG-2 profile values changed.
			return Changed("CONF_MPEG2_NAME",
							"CONF_MPEG2_BANDWIDTH_KBPS",
							"CONF_MPEG2_BITRATE_CTRL",
							"CONF_MPEG2_GOP_STRUCTURE",
							"CONF_MPEG2_GOP_LENGTH",
							"CONF_MPEG2_RESOLUTION");
		}
		private void HK_F35D1E820DD440BCB4182C71E9EE6E9E6B349573__OnValuesSended()
		{
			if (ConvertToBool(ExecMethod("EncoderChanged")))
			{
				// All eight entries go through the selection
				// page; all eight encoders are saved again.
				Save("../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_1",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_2",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_3",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_4",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_5",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_6",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_7",
					 "../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_8");
			}
		}
		private void HK_649CBB114D6775FC4156A97609AB319BC5FF34E7__OnGuiAction()
		{
			// Sets the MPEG-2 defaults flag and saves it together with all eight encoder
			// selections.
			Set(true, "CONF_MPEG2_DEFAULTS");
			Save("CONF_MPEG2_DEFAULTS",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_1",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_2",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_3",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_4",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_5",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_6",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_7",
				"../Profileselectionmpeg-2/ACTIVE_PROFILE_MPEG2_ENC_8");
		}
		private void HK_0113B70185E032250C9E2B31A7145D7BB82B1D90__OnGuiAction()
		{
			// InputFunction is enabled only when EncoderChannel is exactly 8; the buttons are
			// enabled either way.
			if (ConvertToInt32(Get("EncoderChannel")) == 8)
				Enable(true, "InputFunction");
			else
				Enable(false, "InputFunction");

			Enable(true, "$buttonset");
		}
	}
}
