using System;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	/// <summary>
	///This class is the integration point for all actions the user can use in his XML pages
	/// </summary>

	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
		//generated-actions-begin
		//all following code will be removed and generated new if the action configuration is changed
		private void HK_7C4DD2AF9E05854AC72984DCFCB9B16BE22B45E7__OnValuesReceived()
		{
			// The stream 1 selector of encoder 2 gets its choices from the viom_s1_value attribute
			// of the profile name collection on the sibling selection page. The map is filled
			// before the selection is set, so the value assigned next can be matched against it.
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_2_ACTIVE_PROFILE_STREAM_1");
			// If the _VC item holds multiple values, the selector is put into multiple-value state
			// instead of copying a value into it.
			if (this.MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1_VC")) { this.SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_1"); }
			else this.Set(this.Get("ENC_2_ACTIVE_PROFILE_STREAM_1_VC"), "ENC_2_ACTIVE_PROFILE_STREAM_1");
		}

		/// <summary>
		/// This is the reverse of the receive handler above: the user's choice goes to the preset
		/// item on the sibling configuration page and to the _VC item.
		/// </summary>
		private void HK_6200AA377E309DF8D9323C7E64560162BDC81948__OnGuiAction()
		{
			// The triggering value is written to the preset item first. The sibling page's preset
			// then follows the profile the user picked.
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			// Enabling "$buttonset" lets the user apply or discard the edit.
			this.Enable(true, "$buttonset");
			// The _VC item, not the visible selector, is the item listed in the later Save calls.
			// SetChanged then flags it as modified.
			this.Set(this.Get("ENC_2_ACTIVE_PROFILE_STREAM_1"), "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
			this.SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_1_VC");
		}

		/// <summary>
		/// Same pattern as the encoder 2 stream 1 receive handler, applied to encoder 2 stream 2.
		/// </summary>
		private void HK_F21B9EC0EC2FA5984C9201077B63AF85F1B60B6C__OnValuesReceived()
		{
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_2_ACTIVE_PROFILE_STREAM_2");
			if (this.MultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2_VC")) { this.SetMultipleValue("ENC_2_ACTIVE_PROFILE_STREAM_2"); }
			else this.Set(this.Get("ENC_2_ACTIVE_PROFILE_STREAM_2_VC"), "ENC_2_ACTIVE_PROFILE_STREAM_2");
		}

		/// <summary>
		/// Same as the encoder 2 stream 1 action, applied to encoder 2 stream 2.
		/// </summary>
		private void HK_EE6900F568394F341BBEED71BB9ED4BC8B608B08__OnGuiAction()
		{
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			this.Enable(true, "$buttonset");
			this.Set(this.Get("ENC_2_ACTIVE_PROFILE_STREAM_2"), "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
			this.SetChanged(true, "ENC_2_ACTIVE_PROFILE_STREAM_2_VC");
		}

		/// <summary>
		/// Same receive pattern for encoder 3 stream 1.
		/// </summary>
		private void HK_C502D6EC190F7FC59DC0C48F8800C11F06C3A2CE__OnValuesReceived()
		{
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_3_ACTIVE_PROFILE_STREAM_1");
			if (this.MultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_1_VC")) { this.SetMultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_1"); }
			else this.Set(this.Get("ENC_3_ACTIVE_PROFILE_STREAM_1_VC"), "ENC_3_ACTIVE_PROFILE_STREAM_1");
		}

		/// <summary>
		/// Same action pattern for encoder 3 stream 1.
		/// </summary>
		private void HK_4E8A093F21EA9232CDAB8E719722C8DC9C79D742__OnGuiAction()
		{
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			this.Enable(true, "$buttonset");
			this.Set(this.Get("ENC_3_ACTIVE_PROFILE_STREAM_1"), "ENC_3_ACTIVE_PROFILE_STREAM_1_VC");
			this.SetChanged(true, "ENC_3_ACTIVE_PROFILE_STREAM_1_VC");
		}

		/// <summary>
		/// Same receive pattern for encoder 3 stream 2.
		/// </summary>
		private void HK_48615752AF9CBE2AA091EF039B8AD366C0703A75__OnValuesReceived()
		{
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_3_ACTIVE_PROFILE_STREAM_2");
			if (this.MultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_2_VC")) { this.SetMultipleValue("ENC_3_ACTIVE_PROFILE_STREAM_2"); }
			else this.Set(this.Get("ENC_3_ACTIVE_PROFILE_STREAM_2_VC"), "ENC_3_ACTIVE_PROFILE_STREAM_2");
		}

		/// <summary>
		/// Same action pattern for encoder 3 stream 2.
		/// </summary>
		private void HK_EB93F81CF0EBEF8BCFBBEC6B2C4C76286547A986__OnGuiAction()
		{
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			this.Enable(true, "$buttonset");
			this.Set(this.Get("ENC_3_ACTIVE_PROFILE_STREAM_2"), "ENC_3_ACTIVE_PROFILE_STREAM_2_VC");
			this.SetChanged(true, "ENC_3_ACTIVE_PROFILE_STREAM_2_VC");
		}

		/// <summary>
		/// Same receive pattern for encoder 4 stream 1.
		/// </summary>
		private void HK_9F5292FFEB39CBD3D93E4B458094F1D82EAF883B__OnValuesReceived()
		{
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_4_ACTIVE_PROFILE_STREAM_1");
			if (this.MultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_1_VC")) { this.SetMultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_1"); }
			else this.Set(this.Get("ENC_4_ACTIVE_PROFILE_STREAM_1_VC"), "ENC_4_ACTIVE_PROFILE_STREAM_1");
		}

		/// <summary>
		/// Same action pattern for encoder 4 stream 1.
		/// </summary>
		private void HK_14079F7E3847C29B0CFD8D6D0D912F19F7300C3F__OnGuiAction()
		{
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			this.Enable(true, "$buttonset");
			this.Set(this.Get("ENC_4_ACTIVE_PROFILE_STREAM_1"), "ENC_4_ACTIVE_PROFILE_STREAM_1_VC");
			this.SetChanged(true, "ENC_4_ACTIVE_PROFILE_STREAM_1_VC");
		}

		/// <summary>
		/// Same receive pattern for encoder 4 stream 2.
		/// </summary>
		private void HK_427794586B75692D048953C5032ECDC137CF3DC9__OnValuesReceived()
		{
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_4_ACTIVE_PROFILE_STREAM_2");
			if (this.MultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_2_VC")) { this.SetMultipleValue("ENC_4_ACTIVE_PROFILE_STREAM_2"); }
			else this.Set(this.Get("ENC_4_ACTIVE_PROFILE_STREAM_2_VC"), "ENC_4_ACTIVE_PROFILE_STREAM_2");
		}

		/// <summary>
		/// Same action pattern for encoder 4 stream 2.
		/// </summary>
		private void HK_F78DEA7C54D78EE22FA91803B99DC77B0D6C8BAF__OnGuiAction()
		{
			this.Set(this.Value, "../MPEG_4_ENCODER_PROFILE_CONF_VIPX_3_0/MPEG4_ENCODER_PRESET");
			this.Enable(true, "$buttonset");
			this.Set(this.Get("ENC_4_ACTIVE_PROFILE_STREAM_2"), "ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
			this.SetChanged(true, "ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
		}

		private void HK_BED628DE385A7AE08AF4D5D2D0020E6E18CAC48D__OnValuesReceived()
		{
			// The preset selector uses the viom_s1_kp_value attribute rather than viom_s1_value,
			// so its map can differ from the stream selectors' maps.
			this.SetValueMap(this.Get("../MPEG_4_ENCODER_PROFILE_SEL_VIPX1600_3_0/CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value"), "MPEG4_ENCODER_PRESET");
			// The item is set to its own current value. This re-applies the selection against the
			// map just replaced.
			this.Set(this.Get("MPEG4_ENCODER_PRESET"), "MPEG4_ENCODER_PRESET");
		}

		private void HK_B27B13CCB66877E4FCE5C10DAFC91CE7BDF87165__OnValuesSended()
		{
			// After values are sent, the method named EncoderChanged is executed and its result
			// converted to bool. Only when that is true are the eight stream profile items of
			// Video1 to Video4 saved.
			if (this.ConvertToBool(this.ExecMethod("EncoderChanged")))
				this.Save("../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_1_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_2_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_1_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
		}

		private void HK_B1CCCE68CF9DF7A5172464E0058378D620FAA5E5__OnGuiAction()
		{
			// The defaults flag is set before the Save call so that it is saved with the eight
			// profile items.
			this.Set(true, "CONF_MPEG4_DEFAULTS");
			this.Save("CONF_MPEG4_DEFAULTS", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../Video1/ENC_1_ACTIVE_PROFILE_STREAM_2_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_1_VC", "../Video2/ENC_2_ACTIVE_PROFILE_STREAM_2_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_1_VC", "../Video3/ENC_3_ACTIVE_PROFILE_STREAM_2_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_1_VC", "../Video4/ENC_4_ACTIVE_PROFILE_STREAM_2_VC");
		}

		private void HK_0BBB6747FA60C67463C4321031B0E76DCB1F76E3__OnGuiAction()
		{
			// The same fixed command is sent here and in the next handler. This handler then
			// reloads the current page.
			this.Send("bicom:0004042008us");
			this.Reload("PAGE");
		}

		private void HK_766C9626DE7C6BD9C208F87D3FD3D5EBD81C04AA__OnGuiAction()
		{
			this.Send("bicom:0004042008us");
			// The command is the same as above, but the named picture settings page is reloaded
			// instead of the current one.
			this.Reload("../PictureSettings_VOT_320V_v2");
		}

		private void HK_6ECF51047E5BDF7DC7BF3D63CCB343B91081578C__OnGuiAction()
		{
			// The reset runs only when the user answers Yes to the translated prompt. Any other
			// answer does nothing.
			if (this.ShowDialog("MessageBox", this.tr("Do you really want to reboot the device?"), this.tr("Warning"), "YesNo", "Warning") == DialogResult.Yes)
				this.ResetDevice(0);
		}

		private void HK_28E4550827E1A40A9DEA8982466087530D97E222__OnGuiAction()
		{
			// This uses the predefined InfoText message instead of a translated literal, and also
			// acts only on Yes.
			if (this.ShowDialog("MessageBox", ConfigXmlLibBase.InfoText.SettingToDefaults, this.tr("Warning"), "YesNo", "Warning") == DialogResult.Yes)
				this.SetDeviceToDefaults();
		}

		private void HK_001F2D84B3DF19EDE6546AE1C5098E16119A774F__OnValuesReceived()
		{
			// The mask is read as an int and cast to UInt32, which keeps its bit pattern. Example:
			// conf = 5 (binary 101) sets I1 true, I2 false and I3 true, and every higher index
			// false.
			UInt32 conf = (UInt32)this.GetInt("CONF_VIDEO_ENC_STREAMING");
			for (int i = 1; i <= 16; ++i)
			{
				int index = i - 1;
				// Bit i-1 is isolated and shifted down, so the comparison with 1 holds only when
				// that bit is set.
				UInt32 q1 = (UInt32)((UInt32)1 << index);
				bool bit = ((conf & q1) >> index) == 1;
				// Indices without a matching item on the page are skipped, so their bits have no
				// effect here.
				if (this.Exists(string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i)))
				{
					this.Set(bit, string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i));
				}
			}
		}

		private void HK_B7721048217D7420A5CD559A3EF166F078745349__OnSave()
		{
			// Repacking starts from the current mask, so bits for indices that have no item on the
			// page keep their value. Example: conf = 5, I2 checked and I3 unchecked gives 5 | 2 =
			// 7, then 7 & ~4 = 3.
			UInt32 conf = (UInt32)this.GetInt("CONF_VIDEO_ENC_STREAMING");
			for (int i = 1; i <= 16; ++i)
			{
				if (this.Exists(string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i)))
				{
					UInt32 q1 = (UInt32)((UInt32)1 << (i - 1));
					bool bit = this.GetBool(string.Format("CONF_VIDEO_ENC_STREAMING_I{0}", i));
					if (bit)
						conf |= q1;
					else
						conf &= ~q1;
				}
			}
			// The repacked mask replaces the stored value. Flags cleared by the address handlers
			// below end up as cleared bits here.
			this.Set(conf, "CONF_VIDEO_ENC_STREAMING");
		}

		private void HK_668FA0892FB962FF31676DA3554E44B53803AE55__OnValuesReceived()
		{
			// When the address holds multiple values, the checkbox and readonly attributes are
			// left as they are.
			if (!this.MultipleValue("M_ADDRESS_I1"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I1") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I1");
				// The attribute value is the bool's string form, "True" or "False".
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I1", "M_PORT_I1", "CONF_VIDEO_ENC_STREAMING_I1");
			}
		}

		private void HK_C99372E1330796A867A42563B14185C0D420105D__OnGuiAction()
		{
			// rxnmnouse is true when the checkbox was just turned off.
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			// Turning streaming on restores the address from the value GetResponse returns for
			// M_ADDRESS_I1.
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I1"), "M_ADDRESS_I1");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I1");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I1");
			}
			// The checkbox itself is marked unchanged; its state is carried by the address it
			// sets.
			this.SetChanged(false, "ENABLE_STREAMING_I1");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I1", "M_PORT_I1", "CONF_VIDEO_ENC_STREAMING_I1");
			// The apply buttons are enabled in both branches, since the address may have changed
			// either way.
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I2.
		/// </summary>
		private void HK_93A877A9136938F906F5E73D44D364B785FB6EB0__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I2"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I2") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I2");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I2", "M_PORT_I2", "CONF_VIDEO_ENC_STREAMING_I2");
			}
		}

		/// <summary>
		/// Same toggle logic for I2; its streaming flag maps to bit 1.
		/// </summary>
		private void HK_128ED48196DA0399104995B6428987DD795AC44A__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I2"), "M_ADDRESS_I2");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I2");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I2");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I2");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I2", "M_PORT_I2", "CONF_VIDEO_ENC_STREAMING_I2");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I3.
		/// </summary>
		private void HK_618BBD190DAEE1A1A959F9492F8BE4C394F98AA2__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I3"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I3") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I3");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I3", "M_PORT_I3", "CONF_VIDEO_ENC_STREAMING_I3");
			}
		}

		/// <summary>
		/// Same toggle logic for I3; its streaming flag maps to bit 2.
		/// </summary>
		private void HK_13B4C35CC5D336F0F52B69E17C99630AF081F0F2__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I3"), "M_ADDRESS_I3");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I3");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I3");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I3");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I3", "M_PORT_I3", "CONF_VIDEO_ENC_STREAMING_I3");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I4.
		/// </summary>
		private void HK_EE87381D44F0B87ED48DCF8DE0EF6938AAE13961__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I4"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I4") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I4");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I4", "M_PORT_I4", "CONF_VIDEO_ENC_STREAMING_I4");
			}
		}

		/// <summary>
		/// Same toggle logic for I4; its streaming flag maps to bit 3.
		/// </summary>
		private void HK_97B13BB4E54B62506CA22EF8B658EB6B931F6F2E__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I4"), "M_ADDRESS_I4");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I4");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I4");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I4");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I4", "M_PORT_I4", "CONF_VIDEO_ENC_STREAMING_I4");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I5.
		/// </summary>
		private void HK_B227BDD0D247C564F4199A88545AF61251EFBE75__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I5"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I5") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I5");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I5", "M_PORT_I5", "CONF_VIDEO_ENC_STREAMING_I5");
			}
		}

		/// <summary>
		/// Same toggle logic for I5; its streaming flag maps to bit 4.
		/// </summary>
		private void HK_F89FF9C02172FEC758F54C3D44FCA608D0DB0AE3__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I5"), "M_ADDRESS_I5");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I5");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I5");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I5");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I5", "M_PORT_I5", "CONF_VIDEO_ENC_STREAMING_I5");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I6.
		/// </summary>
		private void HK_82AF921939D012216599D1166F4599C568EA9832__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I6"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I6") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I6");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I6", "M_PORT_I6", "CONF_VIDEO_ENC_STREAMING_I6");
			}
		}

		/// <summary>
		/// Same toggle logic for I6; its streaming flag maps to bit 5.
		/// </summary>
		private void HK_08F7A352668EDDA4F73F12343569D393084C766C__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I6"), "M_ADDRESS_I6");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I6");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I6");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I6");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I6", "M_PORT_I6", "CONF_VIDEO_ENC_STREAMING_I6");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I7.
		/// </summary>
		private void HK_3331C1C2992BF7FB4409B8EA331140A609164653__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I7"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I7") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I7");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I7", "M_PORT_I7", "CONF_VIDEO_ENC_STREAMING_I7");
			}
		}

		/// <summary>
		/// Same toggle logic for I7; its streaming flag maps to bit 6.
		/// </summary>
		private void HK_517277BDF2C797F71A7A80DA856E6AE428A0A8D3__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I7"), "M_ADDRESS_I7");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I7");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I7");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I7");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I7", "M_PORT_I7", "CONF_VIDEO_ENC_STREAMING_I7");
			this.Enable(true, "$buttonset");
		}

		/// <summary>
		/// Same receive logic for entry I8, the last index with a multicast address handler.
		/// </summary>
		private void HK_02EB5E2DDD934FA6B75156A0313C8925658EDE58__OnValuesReceived()
		{
			if (!this.MultipleValue("M_ADDRESS_I8"))
			{
				bool rxnmnouse = this.Get("M_ADDRESS_I8") == "0.0.0.0";
				this.Set(!rxnmnouse, "ENABLE_STREAMING_I8");
				this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I8", "M_PORT_I8", "CONF_VIDEO_ENC_STREAMING_I8");
			}
		}

		/// <summary>
		/// Same toggle logic for I8; its streaming flag maps to bit 7. Mask bits 8 to 15 have no
		/// address handler here.
		/// </summary>
		private void HK_816BCF549C8D3BDEDBF65247E7D071B8FC96123A__OnGuiAction()
		{
			bool rxnmnouse = !this.ConvertToBool(this.Value);
			if (!rxnmnouse) this.Set(this.GetResponse("M_ADDRESS_I8"), "M_ADDRESS_I8");
			else
			{
				this.Set("0.0.0.0", "M_ADDRESS_I8");
				this.Set(false, "CONF_VIDEO_ENC_STREAMING_I8");
			}
			this.SetChanged(false, "ENABLE_STREAMING_I8");
			this.SetAttribute(rxnmnouse.ToString(), "readonly", "M_ADDRESS_I8", "M_PORT_I8", "CONF_VIDEO_ENC_STREAMING_I8");
			this.Enable(true, "$buttonset");
		}

		//generated-actions-end
		//generated-end

	}
}
