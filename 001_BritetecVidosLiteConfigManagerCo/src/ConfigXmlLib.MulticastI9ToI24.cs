using System;
using System.Windows.Forms;




/////////////////////////////////////////////////////////////////////////////////////////////
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{

/***** Automatically generated section. Do not edit. *****/
		#region HOLD_KEYS
		#region ADDRESS_I9_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I9' In='M_ADDRESS_I9' Index=8 Out=''
		///  KEY:'F750A9989AC7B3E83F33CB1AEAE65FF96D2E6504'
		///      Set ENABLE_STREAMING_I9 to ADDRESS_I9 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I9,PORT_I9,ENABLE_STREAMING_I9 To m_address_i9,m_port_i9,conf_video_enc_streaming_i9
		/// </summary>
		private void HK_F750A9989AC7B3E83F33CB1AEAE65FF96D2E6504__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I9"))
				return;

			bool hasAddress = Get("M_ADDRESS_I9") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I9");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I9", "M_PORT_I9", "CONF_VIDEO_ENC_STREAMING_I9");
		}
		#endregion ADDRESS_I9_OnValuesReceived


		#region ENABLE_STREAMING_I9_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I9' In='ENABLE_STREAMING_I9' Index=8 Out='-'
		///  KEY:'BADB667AEC63DA021133E2C38B2C8FF82013F349'
		///      If ENABLE_STREAMING_I9 == False then
		///         Set ADDRESS_I9='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I9 = False
		///      Else
		///         Set ADDRESS_I9={ADDRESS_I9_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I9,PORT_I9,ENABLE_STREAMING_I9 To m_address_i9,m_port_i9,conf_video_enc_streaming_i9
		/// </summary>
		private void HK_BADB667AEC63DA021133E2C38B2C8FF82013F349__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I9"), "M_ADDRESS_I9");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I9");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I9");
			}

			SetChanged(false, "ENABLE_STREAMING_I9");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I9", "M_PORT_I9", "CONF_VIDEO_ENC_STREAMING_I9");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I9_OnGuiAction


		#region ADDRESS_I10_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I10' In='M_ADDRESS_I10' Index=9 Out=''
		///  KEY:'3F1B78D81157DC49CD72B3752E61E29FA6AAC3EA'
		///      Set ENABLE_STREAMING_I10 to ADDRESS_I10 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I10,PORT_I10,ENABLE_STREAMING_I10 To m_address_i10,m_port_i10,conf_video_enc_streaming_i10
		/// </summary>
		private void HK_3F1B78D81157DC49CD72B3752E61E29FA6AAC3EA__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I10"))
				return;

			bool hasAddress = Get("M_ADDRESS_I10") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I10");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I10", "M_PORT_I10", "CONF_VIDEO_ENC_STREAMING_I10");
		}
		#endregion ADDRESS_I10_OnValuesReceived


		#region ENABLE_STREAMING_I10_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I10' In='ENABLE_STREAMING_I10' Index=9 Out='-'
		///  KEY:'8FF827F18F6A20C837CC5084EAF6091B6BA5DD87'
		///      If ENABLE_STREAMING_I10 == False then
		///         Set ADDRESS_I10='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I10 = False
		///      Else
		///         Set ADDRESS_I10={ADDRESS_I10_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I10,PORT_I10,ENABLE_STREAMING_I10 To m_address_i10,m_port_i10,conf_video_enc_streaming_i10
		/// </summary>
		private void HK_8FF827F18F6A20C837CC5084EAF6091B6BA5DD87__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I10"), "M_ADDRESS_I10");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I10");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I10");
			}

			SetChanged(false, "ENABLE_STREAMING_I10");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I10", "M_PORT_I10", "CONF_VIDEO_ENC_STREAMING_I10");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I10_OnGuiAction


		#region ADDRESS_I11_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I11' In='M_ADDRESS_I11' Index=10 Out=''
		///  KEY:'6F68A020DC241BF6FD2D80DAD2230A954369616A'
		///      Set ENABLE_STREAMING_I11 to ADDRESS_I11 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I11,PORT_I11,ENABLE_STREAMING_I11 To m_address_i11,m_port_i11,conf_video_enc_streaming_i11
		/// </summary>
		private void HK_6F68A020DC241BF6FD2D80DAD2230A954369616A__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I11"))
				return;

			bool hasAddress = Get("M_ADDRESS_I11") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I11");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I11", "M_PORT_I11", "CONF_VIDEO_ENC_STREAMING_I11");
		}
		#endregion ADDRESS_I11_OnValuesReceived


		#region ENABLE_STREAMING_I11_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I11' In='ENABLE_STREAMING_I11' Index=10 Out='-'
		///  KEY:'CB760BB3CEA7E30EB6274A2FFDBA893F86A6A636'
		///      If ENABLE_STREAMING_I11 == False then
		///         Set ADDRESS_I11='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I11 = False
		///      Else
		///         Set ADDRESS_I11={ADDRESS_I11_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I11,PORT_I11,ENABLE_STREAMING_I11 To m_address_i11,m_port_i11,conf_video_enc_streaming_i11
		/// </summary>
		private void HK_CB760BB3CEA7E30EB6274A2FFDBA893F86A6A636__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I11"), "M_ADDRESS_I11");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I11");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I11");
			}

			SetChanged(false, "ENABLE_STREAMING_I11");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I11", "M_PORT_I11", "CONF_VIDEO_ENC_STREAMING_I11");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I11_OnGuiAction


		#region ADDRESS_I12_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I12' In='M_ADDRESS_I12' Index=11 Out=''
		///  KEY:'8D8BC206D877D016B6CFAC15142452AA29AD9D2B'
		///      Set ENABLE_STREAMING_I12 to ADDRESS_I12 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I12,PORT_I12,ENABLE_STREAMING_I12 To m_address_i12,m_port_i12,conf_video_enc_streaming_i12
		/// </summary>
		private void HK_8D8BC206D877D016B6CFAC15142452AA29AD9D2B__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I12"))
				return;

			bool hasAddress = Get("M_ADDRESS_I12") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I12");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I12", "M_PORT_I12", "CONF_VIDEO_ENC_STREAMING_I12");
		}
		#endregion ADDRESS_I12_OnValuesReceived


		#region ENABLE_STREAMING_I12_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I12' In='ENABLE_STREAMING_I12' Index=11 Out='-'
		///  KEY:'EE94987A17608ADF148D96C359D495862EB862D4'
		///      If ENABLE_STREAMING_I12 == False then
		///         Set ADDRESS_I12='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I12 = False
		///      Else
		///         Set ADDRESS_I12={ADDRESS_I12_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I12,PORT_I12,ENABLE_STREAMING_I12 To m_address_i12,m_port_i12,conf_video_enc_streaming_i12
		/// </summary>
		private void HK_EE94987A17608ADF148D96C359D495862EB862D4__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I12"), "M_ADDRESS_I12");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I12");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I12");
			}

			SetChanged(false, "ENABLE_STREAMING_I12");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I12", "M_PORT_I12", "CONF_VIDEO_ENC_STREAMING_I12");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I12_OnGuiAction


		#region ADDRESS_I13_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I13' In='M_ADDRESS_I13' Index=12 Out=''
		///  KEY:'4133EC47D605009F8675F8E6F2F9E62884F3B19A'
		///      Set ENABLE_STREAMING_I13 to ADDRESS_I13 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I13,PORT_I13,ENABLE_STREAMING_I13 To m_address_i13,m_port_i13,conf_video_enc_streaming_i13
		/// </summary>
		private void HK_4133EC47D605009F8675F8E6F2F9E62884F3B19A__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I13"))
				return;

			bool hasAddress = Get("M_ADDRESS_I13") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I13");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I13", "M_PORT_I13", "CONF_VIDEO_ENC_STREAMING_I13");
		}
		#endregion ADDRESS_I13_OnValuesReceived


		#region ENABLE_STREAMING_I13_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I13' In='ENABLE_STREAMING_I13' Index=12 Out='-'
		///  KEY:'AC7BC2325530A813D519C50B81FF7D807D36A7B4'
		///      If ENABLE_STREAMING_I13 == False then
		///         Set ADDRESS_I13='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I13 = False
		///      Else
		///         Set ADDRESS_I13={ADDRESS_I13_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I13,PORT_I13,ENABLE_STREAMING_I13 To m_address_i13,m_port_i13,conf_video_enc_streaming_i13
		/// </summary>
		private void HK_AC7BC2325530A813D519C50B81FF7D807D36A7B4__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I13"), "M_ADDRESS_I13");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I13");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I13");
			}

			SetChanged(false, "ENABLE_STREAMING_I13");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I13", "M_PORT_I13", "CONF_VIDEO_ENC_STREAMING_I13");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I13_OnGuiAction


		#region ADDRESS_I14_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I14' In='M_ADDRESS_I14' Index=13 Out=''
		///  KEY:'527CBD11C12CD99C8C49BE01762EE66B83D2B054'
		///      Set ENABLE_STREAMING_I14 to ADDRESS_I14 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I14,PORT_I14,ENABLE_STREAMING_I14 To m_address_i14,m_port_i14,conf_video_enc_streaming_i14
		/// </summary>
		private void HK_527CBD11C12CD99C8C49BE01762EE66B83D2B054__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I14"))
				return;

			bool hasAddress = Get("M_ADDRESS_I14") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I14");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I14", "M_PORT_I14", "CONF_VIDEO_ENC_STREAMING_I14");
		}
		#endregion ADDRESS_I14_OnValuesReceived


		#region ENABLE_STREAMING_I14_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I14' In='ENABLE_STREAMING_I14' Index=13 Out='-'
		///  KEY:'8186247DEE970B393235EE5975030DAAD8C2FF89'
		///      If ENABLE_STREAMING_I14 == False then
		///         Set ADDRESS_I14='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I14 = False
		///      Else
		///         Set ADDRESS_I14={ADDRESS_I14_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I14,PORT_I14,ENABLE_STREAMING_I14 To m_address_i14,m_port_i14,conf_video_enc_streaming_i14
		/// </summary>
		private void HK_8186247DEE970B393235EE5975030DAAD8C2FF89__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I14"), "M_ADDRESS_I14");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I14");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I14");
			}

			SetChanged(false, "ENABLE_STREAMING_I14");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I14", "M_PORT_I14", "CONF_VIDEO_ENC_STREAMING_I14");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I14_OnGuiAction


		#region ADDRESS_I15_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I15' In='M_ADDRESS_I15' Index=14 Out=''
		///  KEY:'5EFB800BEEED25E15EA6592A833C5038219CBB5B'
		///      Set ENABLE_STREAMING_I15 to ADDRESS_I15 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I15,PORT_I15,ENABLE_STREAMING_I15 To m_address_i15,m_port_i15,conf_video_enc_streaming_i15
		/// </summary>
		private void HK_5EFB800BEEED25E15EA6592A833C5038219CBB5B__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I15"))
				return;

			bool hasAddress = Get("M_ADDRESS_I15") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I15");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I15", "M_PORT_I15", "CONF_VIDEO_ENC_STREAMING_I15");
		}
		#endregion ADDRESS_I15_OnValuesReceived


		#region ENABLE_STREAMING_I15_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I15' In='ENABLE_STREAMING_I15' Index=14 Out='-'
		///  KEY:'6AD7A81A0C4DE9CFA5208EF543B0B66F519C0F70'
		///      If ENABLE_STREAMING_I15 == False then
		///         Set ADDRESS_I15='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I15 = False
		///      Else
		///         Set ADDRESS_I15={ADDRESS_I15_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I15,PORT_I15,ENABLE_STREAMING_I15 To m_address_i15,m_port_i15,conf_video_enc_streaming_i15
		/// </summary>
		private void HK_6AD7A81A0C4DE9CFA5208EF543B0B66F519C0F70__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I15"), "M_ADDRESS_I15");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I15");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I15");
			}

			SetChanged(false, "ENABLE_STREAMING_I15");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I15", "M_PORT_I15", "CONF_VIDEO_ENC_STREAMING_I15");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I15_OnGuiAction


		#region ADDRESS_I16_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I16' In='M_ADDRESS_I16' Index=15 Out=''
		///  KEY:'845DA8D93FF3FD40143E041ADFA1827399E507EB'
		///      Set ENABLE_STREAMING_I16 to ADDRESS_I16 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I16,PORT_I16,ENABLE_STREAMING_I16 To m_address_i16,m_port_i16,conf_video_enc_streaming_i16
		/// </summary>
		private void HK_845DA8D93FF3FD40143E041ADFA1827399E507EB__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I16"))
				return;

			bool hasAddress = Get("M_ADDRESS_I16") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I16");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I16", "M_PORT_I16", "CONF_VIDEO_ENC_STREAMING_I16");
		}
		#endregion ADDRESS_I16_OnValuesReceived


		#region ENABLE_STREAMING_I16_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I16' In='ENABLE_STREAMING_I16' Index=15 Out='-'
		///  KEY:'BEFF14844BE29F19BC6990B414B14A33767B6B4B'
		///      If ENABLE_STREAMING_I16 == False then
		///         Set ADDRESS_I16='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I16 = False
		///      Else
		///         Set ADDRESS_I16={ADDRESS_I16_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I16,PORT_I16,ENABLE_STREAMING_I16 To m_address_i16,m_port_i16,conf_video_enc_streaming_i16
		/// </summary>
		private void HK_BEFF14844BE29F19BC6990B414B14A33767B6B4B__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I16"), "M_ADDRESS_I16");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I16");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I16");
			}

			SetChanged(false, "ENABLE_STREAMING_I16");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I16", "M_PORT_I16", "CONF_VIDEO_ENC_STREAMING_I16");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I16_OnGuiAction


		#region CONF_VIDEO_ENC_STREAMING_OnValuesReceived
		/// <summary>
		/// Id='CONF_VIDEO_ENC_STREAMING' In='CONF_VIDEO_ENC_STREAMING' Index=-1 Out=''
		///  KEY:'2E0CF91115040429608FEC41973D2E7B2EE52604'
		///      For i = 17 to 32:
		///         Set CONF_VIDEO_ENC_STREAMING_I{i} = (CONF_VIDEO_ENC_STREAMING & (1 << (i - 1))) >> (i - 1) == 1
		///      End
		///      GuiTheme fields  To 
		/// </summary>
		private void HK_2E0CF91115040429608FEC41973D2E7B2EE52604__OnValuesReceived()
		{
			uint value = (uint)GetInt("CONF_VIDEO_ENC_STREAMING");
			for (int i = 17; i <= 32; i++)
			{
				uint  mask   = 1U << (i - 1);
				bool  enable =  (value & mask) >> (i - 1) == 1;

				var s = "CONF_VIDEO_ENC_STREAMING_I" + i;

				if (Exists(s))
					Set(enable, s);
			}
		}
		#endregion CONF_VIDEO_ENC_STREAMING_OnValuesReceived


		#region CONF_VIDEO_ENC_STREAMING_OnSave
		/// <summary>
		/// Id='CONF_VIDEO_ENC_STREAMING' In='CONF_VIDEO_ENC_STREAMING' Index=-1 Out=''
		///  KEY:'9E3048A4D5B4A1565059AED93782EDB835CC9041'
		///      For i = 17 to 32:
		///         mask = 1 << (i - 1)
		///         enable = CONF_VIDEO_ENC_STREAMING_I{i}
		///         If enable == True then
		///            Param1 = Param1 | mask
		///         Else
		///            Param1 = Param1 & ~mask
		///         End
		///      End
		///      Set CONF_VIDEO_ENC_STREAMING={Param1}
		///      GuiTheme fields CONF_VIDEO_ENC_STREAMING To conf_video_enc_streaming
		/// </summary>
		private void HK_9E3048A4D5B4A1565059AED93782EDB835CC9041__OnSave()
		{
			uint value = (uint)GetInt("CONF_VIDEO_ENC_STREAMING");
			for (int i = 17; i <= 32; i++)
			{
				var s = "CONF_VIDEO_ENC_STREAMING_I" + i;
				
				if (Exists(s))
				{
					uint  mask   = 1U << (i - 1);
					bool  enable = GetBool(s);
					
					if (enable == true)
						value = value | mask;
					else
						value = value & ~mask & 0xffffffff;

				}
			}
			Set(value, "CONF_VIDEO_ENC_STREAMING");
		}
		#endregion CONF_VIDEO_ENC_STREAMING_OnSave


		#region ADDRESS_I17_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I17' In='M_ADDRESS_I17' Index=16 Out=''
		///  KEY:'C84D5C375F9CAEC7108510F9730D289BFB1EBBB5'
		///      Set ENABLE_STREAMING_I17 to ADDRESS_I17 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I17,PORT_I17,ENABLE_STREAMING_I17 To m_address_i17,m_port_i17,conf_video_enc_streaming_i17
		/// </summary>
		private void HK_C84D5C375F9CAEC7108510F9730D289BFB1EBBB5__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I17"))
				return;

			bool hasAddress = Get("M_ADDRESS_I17") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I17");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I17", "M_PORT_I17", "CONF_VIDEO_ENC_STREAMING_I17");
		}
		#endregion ADDRESS_I17_OnValuesReceived


		#region ENABLE_STREAMING_I17_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I17' In='ENABLE_STREAMING_I17' Index=16 Out='-'
		///  KEY:'248A7736FF3D3209B83918C69EE489DAE60B1142'
		///      If ENABLE_STREAMING_I17 == False then
		///         Set ADDRESS_I17='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I17 = False
		///      Else
		///         Set ADDRESS_I17={ADDRESS_I17_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I17,PORT_I17,ENABLE_STREAMING_I17 To m_address_i17,m_port_i17,conf_video_enc_streaming_i17
		/// </summary>
		private void HK_248A7736FF3D3209B83918C69EE489DAE60B1142__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I17"), "M_ADDRESS_I17");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I17");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I17");
			}

			SetChanged(false, "ENABLE_STREAMING_I17");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I17", "M_PORT_I17", "CONF_VIDEO_ENC_STREAMING_I17");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I17_OnGuiAction


		#region ADDRESS_I18_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I18' In='M_ADDRESS_I18' Index=17 Out=''
		///  KEY:'7979D6505C1989DDDFBEB9D4E58C4F868D3C9E79'
		///      Set ENABLE_STREAMING_I18 to ADDRESS_I18 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I18,PORT_I18,ENABLE_STREAMING_I18 To m_address_i18,m_port_i18,conf_video_enc_streaming_i18
		/// </summary>
		private void HK_7979D6505C1989DDDFBEB9D4E58C4F868D3C9E79__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I18"))
				return;

			bool hasAddress = Get("M_ADDRESS_I18") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I18");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I18", "M_PORT_I18", "CONF_VIDEO_ENC_STREAMING_I18");
		}
		#endregion ADDRESS_I18_OnValuesReceived


		#region ENABLE_STREAMING_I18_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I18' In='ENABLE_STREAMING_I18' Index=17 Out='-'
		///  KEY:'07C22E1A5DD858B140E460C4AF3676C9CEFDF16B'
		///      If ENABLE_STREAMING_I18 == False then
		///         Set ADDRESS_I18='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I18 = False
		///      Else
		///         Set ADDRESS_I18={ADDRESS_I18_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I18,PORT_I18,ENABLE_STREAMING_I18 To m_address_i18,m_port_i18,conf_video_enc_streaming_i18
		/// </summary>
		private void HK_07C22E1A5DD858B140E460C4AF3676C9CEFDF16B__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I18"), "M_ADDRESS_I18");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I18");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I18");
			}

			SetChanged(false, "ENABLE_STREAMING_I18");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I18", "M_PORT_I18", "CONF_VIDEO_ENC_STREAMING_I18");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I18_OnGuiAction


		#region ADDRESS_I19_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I19' In='M_ADDRESS_I19' Index=18 Out=''
		///  KEY:'5AD76111A8236E9AAB7BDEBEC507BCA9ADD0B556'
		///      Set ENABLE_STREAMING_I19 to ADDRESS_I19 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I19,PORT_I19,ENABLE_STREAMING_I19 To m_address_i19,m_port_i19,conf_video_enc_streaming_i19
		/// </summary>
		private void HK_5AD76111A8236E9AAB7BDEBEC507BCA9ADD0B556__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I19"))
				return;

			bool hasAddress = Get("M_ADDRESS_I19") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I19");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I19", "M_PORT_I19", "CONF_VIDEO_ENC_STREAMING_I19");
		}
		#endregion ADDRESS_I19_OnValuesReceived


		#region ENABLE_STREAMING_I19_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I19' In='ENABLE_STREAMING_I19' Index=18 Out='-'
		///  KEY:'4816C7883E7B105C7189990B8DDB20F700E0A298'
		///      If ENABLE_STREAMING_I19 == False then
		///         Set ADDRESS_I19='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I19 = False
		///      Else
		///         Set ADDRESS_I19={ADDRESS_I19_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I19,PORT_I19,ENABLE_STREAMING_I19 To m_address_i19,m_port_i19,conf_video_enc_streaming_i19
		/// </summary>
		private void HK_4816C7883E7B105C7189990B8DDB20F700E0A298__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I19"), "M_ADDRESS_I19");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I19");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I19");
			}

			SetChanged(false, "ENABLE_STREAMING_I19");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I19", "M_PORT_I19", "CONF_VIDEO_ENC_STREAMING_I19");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I19_OnGuiAction


		#region ADDRESS_I20_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I20' In='M_ADDRESS_I20' Index=19 Out=''
		///  KEY:'DA1FDFD14B4278C5E00389039B93F4134A453911'
		///      Set ENABLE_STREAMING_I20 to ADDRESS_I20 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I20,PORT_I20,ENABLE_STREAMING_I20 To m_address_i20,m_port_i20,conf_video_enc_streaming_i20
		/// </summary>
		private void HK_DA1FDFD14B4278C5E00389039B93F4134A453911__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I20"))
				return;

			bool hasAddress = Get("M_ADDRESS_I20") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I20");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I20", "M_PORT_I20", "CONF_VIDEO_ENC_STREAMING_I20");
		}
		#endregion ADDRESS_I20_OnValuesReceived


		#region ENABLE_STREAMING_I20_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I20' In='ENABLE_STREAMING_I20' Index=19 Out='-'
		///  KEY:'186570E3E58B0BEE4160DFBB54F068A4AA2A087E'
		///      If ENABLE_STREAMING_I20 == False then
		///         Set ADDRESS_I20='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I20 = False
		///      Else
		///         Set ADDRESS_I20={ADDRESS_I20_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I20,PORT_I20,ENABLE_STREAMING_I20 To m_address_i20,m_port_i20,conf_video_enc_streaming_i20
		/// </summary>
		private void HK_186570E3E58B0BEE4160DFBB54F068A4AA2A087E__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I20"), "M_ADDRESS_I20");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I20");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I20");
			}

			SetChanged(false, "ENABLE_STREAMING_I20");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I20", "M_PORT_I20", "CONF_VIDEO_ENC_STREAMING_I20");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I20_OnGuiAction


		#region ADDRESS_I21_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I21' In='M_ADDRESS_I21' Index=20 Out=''
		///  KEY:'F48BA28DD6D8232912A271E421099C46E158E8B6'
		///      Set ENABLE_STREAMING_I21 to ADDRESS_I21 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I21,PORT_I21,ENABLE_STREAMING_I21 To m_address_i21,m_port_i21,conf_video_enc_streaming_i21
		/// </summary>
		private void HK_F48BA28DD6D8232912A271E421099C46E158E8B6__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I21"))
				return;

			bool hasAddress = Get("M_ADDRESS_I21") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I21");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I21", "M_PORT_I21", "CONF_VIDEO_ENC_STREAMING_I21");
		}
		#endregion ADDRESS_I21_OnValuesReceived


		#region ENABLE_STREAMING_I21_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I21' In='ENABLE_STREAMING_I21' Index=20 Out='-'
		///  KEY:'EA7C697F4B044B5CC29E839E01A5A856E4F9E9E5'
		///      If ENABLE_STREAMING_I21 == False then
		///         Set ADDRESS_I21='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I21 = False
		///      Else
		///         Set ADDRESS_I21={ADDRESS_I21_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I21,PORT_I21,ENABLE_STREAMING_I21 To m_address_i21,m_port_i21,conf_video_enc_streaming_i21
		/// </summary>
		private void HK_EA7C697F4B044B5CC29E839E01A5A856E4F9E9E5__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I21"), "M_ADDRESS_I21");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I21");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I21");
			}

			SetChanged(false, "ENABLE_STREAMING_I21");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I21", "M_PORT_I21", "CONF_VIDEO_ENC_STREAMING_I21");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I21_OnGuiAction


		#region ADDRESS_I22_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I22' In='M_ADDRESS_I22' Index=21 Out=''
		///  KEY:'052ECB71D8B82A6F661B4FB3C1EB38138D00A3B3'
		///      Set ENABLE_STREAMING_I22 to ADDRESS_I22 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I22,PORT_I22,ENABLE_STREAMING_I22 To m_address_i22,m_port_i22,conf_video_enc_streaming_i22
		/// </summary>
		private void HK_052ECB71D8B82A6F661B4FB3C1EB38138D00A3B3__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I22"))
				return;

			bool hasAddress = Get("M_ADDRESS_I22") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I22");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I22", "M_PORT_I22", "CONF_VIDEO_ENC_STREAMING_I22");
		}
		#endregion ADDRESS_I22_OnValuesReceived


		#region ENABLE_STREAMING_I22_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I22' In='ENABLE_STREAMING_I22' Index=21 Out='-'
		///  KEY:'91371B824C0119C31E03998EC1970A654EE31646'
		///      If ENABLE_STREAMING_I22 == False then
		///         Set ADDRESS_I22='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I22 = False
		///      Else
		///         Set ADDRESS_I22={ADDRESS_I22_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I22,PORT_I22,ENABLE_STREAMING_I22 To m_address_i22,m_port_i22,conf_video_enc_streaming_i22
		/// </summary>
		private void HK_91371B824C0119C31E03998EC1970A654EE31646__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I22"), "M_ADDRESS_I22");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I22");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I22");
			}

			SetChanged(false, "ENABLE_STREAMING_I22");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I22", "M_PORT_I22", "CONF_VIDEO_ENC_STREAMING_I22");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I22_OnGuiAction


		#region ADDRESS_I23_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I23' In='M_ADDRESS_I23' Index=22 Out=''
		///  KEY:'3F61B4AC9BC25E5EE41E79BFCB35B0BF4402C8A7'
		///      Set ENABLE_STREAMING_I23 to ADDRESS_I23 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I23,PORT_I23,ENABLE_STREAMING_I23 To m_address_i23,m_port_i23,conf_video_enc_streaming_i23
		/// </summary>
		private void HK_3F61B4AC9BC25E5EE41E79BFCB35B0BF4402C8A7__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I23"))
				return;

			bool hasAddress = Get("M_ADDRESS_I23") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I23");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I23", "M_PORT_I23", "CONF_VIDEO_ENC_STREAMING_I23");
		}
		#endregion ADDRESS_I23_OnValuesReceived


		#region ENABLE_STREAMING_I23_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I23' In='ENABLE_STREAMING_I23' Index=22 Out='-'
		///  KEY:'D1E8C2517AEAD85D97A474A94897EBFBD46802E1'
		///      If ENABLE_STREAMING_I23 == False then
		///         Set ADDRESS_I23='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I23 = False
		///      Else
		///         Set ADDRESS_I23={ADDRESS_I23_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I23,PORT_I23,ENABLE_STREAMING_I23 To m_address_i23,m_port_i23,conf_video_enc_streaming_i23
		/// </summary>
		private void HK_D1E8C2517AEAD85D97A474A94897EBFBD46802E1__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I23"), "M_ADDRESS_I23");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I23");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I23");
			}

			SetChanged(false, "ENABLE_STREAMING_I23");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I23", "M_PORT_I23", "CONF_VIDEO_ENC_STREAMING_I23");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I23_OnGuiAction


		#region ADDRESS_I24_OnValuesReceived
		/// <summary>
		/// Id='ADDRESS_I24' In='M_ADDRESS_I24' Index=23 Out=''
		///  KEY:'2C90B931BCDFC57D727331780659A04C1C92D78E'
		///      Set ENABLE_STREAMING_I24 to ADDRESS_I24 != "0.0.0.0"
		///      GuiTheme fields ADDRESS_I24,PORT_I24,ENABLE_STREAMING_I24 To m_address_i24,m_port_i24,conf_video_enc_streaming_i24
		/// </summary>
		private void HK_2C90B931BCDFC57D727331780659A04C1C92D78E__OnValuesReceived()
		{
			if (MultipleValue("M_ADDRESS_I24"))
				return;

			bool hasAddress = Get("M_ADDRESS_I24") == "0.0.0.0";
			Set(!hasAddress, "ENABLE_STREAMING_I24");
			SetAttribute(hasAddress.ToString(), "readonly", "M_ADDRESS_I24", "M_PORT_I24", "CONF_VIDEO_ENC_STREAMING_I24");
		}
		#endregion ADDRESS_I24_OnValuesReceived


		#region ENABLE_STREAMING_I24_OnGuiAction
		/// <summary>
		/// Id='ENABLE_STREAMING_I24' In='ENABLE_STREAMING_I24' Index=23 Out='-'
		///  KEY:'D1FA6CA22570034672760C5F81F59E436D39C4FB'
		///      If ENABLE_STREAMING_I24 == False then
		///         Set ADDRESS_I24='0.0.0.0'
		///         Set CONF_VIDEO_ENC_STREAMING_I24 = False
		///      Else
		///         Set ADDRESS_I24={ADDRESS_I24_MyResponse}
		///      End
		///      GuiTheme fields ADDRESS_I24,PORT_I24,ENABLE_STREAMING_I24 To m_address_i24,m_port_i24,conf_video_enc_streaming_i24
		/// </summary>
		private void HK_D1FA6CA22570034672760C5F81F59E436D39C4FB__OnGuiAction()
		{
			bool enableStreaming = !ConvertToBool(Value);
			if (!enableStreaming)
			{
				Set(GetResponse("M_ADDRESS_I24"), "M_ADDRESS_I24");
			}
			else
			{
				Set("0.0.0.0", "M_ADDRESS_I24");
				Set(false, "CONF_VIDEO_ENC_STREAMING_I24");
			}

			SetChanged(false, "ENABLE_STREAMING_I24");
			SetAttribute(enableStreaming.ToString(), "readonly", "M_ADDRESS_I24", "M_PORT_I24", "CONF_VIDEO_ENC_STREAMING_I24");
			Enable(true, "$buttonset");
		}
		#endregion ENABLE_STREAMING_I24_OnGuiAction
		#endregion
/***** End of automatically generated section *****/
	}
}
