/*
 * Handlers on a partial configuration class that drive a settings page by reacting to GUI actions,
 * page loads, and values being received or saved. Each one reads named values with Get, GetInt or
 * GetSysVal, fills controls' value maps and ranges, enables or disables controls, and sometimes
 * saves and reloads. Value maps are pipe-separated key=label pairs. Many handlers only call
 * ExecMethod on "../Initialization" for UpdateShutterTime and then OnExposureChanged. That order
 * rebuilds the shutter and frame-rate lists before the enable state is decided. Save handlers
 * usually disable "$buttonset" first and then call Save followed by Reload, so the page redraws
 * from stored values.
 */
using KEEN = Garnerex.DormeTra.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib : ConfigXmlLibBase
	{
#region GuiAction: 3218299861E2117FF7768EBF58E6F220BF4A0453
		private void HK_3218299861E2117FF7768EBF58E6F220BF4A0453__OnGuiAction()
		{
			// Picks the InputLevel source from the "Input" value. Any value other than 0, 1 or 2
			// matches no case and leaves every control as it was.
			switch( ConvertToInt32(Get("Input")) )
			{
			case 0 :
				SetMax( Get("CONF_AUDIO_INPUT_MAX"), "InputLevel" );
				// When the selection holds multiple values, MultipleValue is true and only the
				// maximum is updated; InputLevel keeps whatever it showed before.
				if( MultipleValue("CONF_AUDIO_INPUT_LEVEL") == false ) Set( Get("CONF_AUDIO_INPUT_LEVEL"), "InputLevel" );

				// Every case marks both keys changed and enables the button set, so the input
				// choice and its level can be saved together.
				SetChanged( true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" );
				Enable( true, "$buttonset" );
				Enable( true, "InputLevel" );

				break;

			case 1 :
				// Works like case 0 but takes the range and level from the mic keys. The changed
				// flags still name CONF_AUDIO_INPUT_LEVEL.
				SetMax( Get("CONF_AUDIO_MIC_MAX"), "InputLevel" );
				if( MultipleValue("CONF_AUDIO_MIC_LEVEL") == false ) Set( Get("CONF_AUDIO_MIC_LEVEL"), "InputLevel" );

				SetChanged( true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" );
				Enable( true, "$buttonset" );
				Enable( true, "InputLevel" );

				break;

			case 2 :
				// Case 2 sets InputLevel to zero and then disables it, so the level cannot be
				// edited while this input is selected.
				Set( 0, "InputLevel" );
				
				SetChanged( true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT" );
				Enable( true, "$buttonset" );
				Enable( false, "InputLevel" );

				break;
			}
		}

#endregion

#region GuiAction: 1DDE0A39F76D3C6ED604ABA5C2C526DF79AE13F6
		private void HK_1DDE0A39F76D3C6ED604ABA5C2C526DF79AE13F6__OnGuiAction()
		{
			// Copies the control's current Value into the stored key and marks only that key
			// changed.
			Set( Value, "CONF_AUDIO_OUTPUT_LEVEL" );
			
			SetChanged( true, "CONF_AUDIO_OUTPUT_LEVEL" );
			Enable( true, "$buttonset" );
		}

#endregion

#region GuiAction: 0DD9F4657E00F3560BCB04B2BD1C96A64D12DFB0
		private void HK_0DD9F4657E00F3560BCB04B2BD1C96A64D12DFB0__OnExposureChanged()
		{
			// Sampling mode 0 enables the exposure-time control and disables minimum fps. Any
			// other mode does the reverse, so exactly one of the two stays editable.
			if( ConvertToInt32( Get(".CTRL_VID_IN_SAMPLING_MODE_SM") ) == 0 )
			{
				Enable( false, ".CTRL_LOW_LIGHT_MIN_FPS" );
				Enable( true, ".CTRL_VID_IN_SAMPLING_MODE_ET" );
			}
			else
			{
				Enable( true, ".CTRL_LOW_LIGHT_MIN_FPS" );
				Enable( false, ".CTRL_VID_IN_SAMPLING_MODE_ET" );
			}
		}

#endregion

#region GuiAction: DF50844710DFBA04642763C7BA88169C1A2F7CE7
		private void HK_DF50844710DFBA04642763C7BA88169C1A2F7CE7__UpdateShutterTime()
		{
			bool bIsPAL = false;
			// Only MainFrequency 0 sets bIsPAL. Any other result of ConvertToInt32 leaves it
			// false.
			if( ConvertToInt32( Get("MainFrequency") ) == 0 )
			{
				bIsPAL = true;
			}

			// CTRL_OPERATION 1 offers all twelve times, from 1/15000 down to 1/30, whatever the
			// frequency. Any other value gets a four-entry list chosen by bIsPAL.
			if( ConvertToInt32( Get(".CTRL_OPERATION") ) == 1 )
			{
				SetValueMap( "15000=1/15000|7500=1/7500|5000=1/5000|2500=1/2500|1000=1/1000|500=1/500|250=1/250|120=1/120|100=1/100|60=1/60|50=1/50|30=1/30", ".CTRL_VID_IN_SAMPLING_MODE_ET" );
			}
			else
			{
				if( bIsPAL == true )
				{
					SetValueMap( "100=1/100|50=1/50|33=1/33|25=1/25", ".CTRL_VID_IN_SAMPLING_MODE_ET" );
				}
				else
				{
 					SetValueMap( "120=1/120|60=1/60|40=1/40|30=1/30", ".CTRL_VID_IN_SAMPLING_MODE_ET" );
				}
			}
			// The stored VID_IN_SAMPLING_MODE_ET value is reapplied after the map is replaced, so
			// the control shows the saved time against the new list.
			Set( Get("VID_IN_SAMPLING_MODE_ET"), ".CTRL_VID_IN_SAMPLING_MODE_ET" );

			// When the selection holds multiple frequencies, the list without the 30 ips entry is
			// used, the same list as case 0.
			if( MultipleValue("MainFrequency") == true )
			{
				SetValueMap( "2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", ".CTRL_LOW_LIGHT_MIN_FPS" );
			}
			else
			{
				// A frequency other than 0 or 1 matches no case and keeps the previous map.
				switch( ConvertToInt32( Get("MainFrequency") ) )
				{
				case 0 :
					SetValueMap( "2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", ".CTRL_LOW_LIGHT_MIN_FPS" );
					break;

				case 1 :
					SetValueMap( "3000=30 ips|2500=25 ips|1500=15 ips|1200=12 ips|800=8 ips|600=6 ips|400=4 ips", ".CTRL_LOW_LIGHT_MIN_FPS" );
					break;
				}
			}
			Set( Get("CONF_LOW_LIGHT_MIN_FPS"), ".CTRL_LOW_LIGHT_MIN_FPS" );
		}

#endregion

#region GuiAction: 854B5AB1A00ADB5E0CF01D834C8E101DD55B8EC0
		private void HK_854B5AB1A00ADB5E0CF01D834C8E101DD55B8EC0__OnGuiAction()
		{
			// The buttons are disabled before everything under CID is saved and
			// "../Initialization" is reloaded.
			Enable( false, "$buttonset" );
			Save( CID );
			Reload( "../Initialization" );
		}

#endregion

#region GuiAction: B24C2C9B85AEABF866A73322204A6708D65A5D47
		private void HK_B24C2C9B85AEABF866A73322204A6708D65A5D47__OnValuesReceived()
		{
			// UpdateShutterTime runs first so that the maps are current when OnExposureChanged
			// sets the enable states.
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}

#endregion

#region GuiAction: E896944BDABB77FF2EE74215939176C19394688A
		private void HK_E896944BDABB77FF2EE74215939176C19394688A__OnValuesReceived()
		{
			// Puts a fixed text, passed through tr, into the "msg" attribute of BaseFramerate.
			SetAttribute( tr( "(Base ips = 30)" ), "msg", "BaseFramerate" );
		}

#endregion

#region GuiAction: 1A09C5B0F1DDB8BCB9003B314078C18701C2A5CE
		private void HK_1A09C5B0F1DDB8BCB9003B314078C18701C2A5CE__OnGuiAction()
		{
			Enable( false, "$buttonset" );
			// Unlike the handlers that save CID, this one saves only CONF_LOW_LIGHT_MIN_FPS.
			Set( Value, "CONF_LOW_LIGHT_MIN_FPS" );

			Save( "CONF_LOW_LIGHT_MIN_FPS" );
			Reload( "../Initialization" );
		}

#endregion

#region GuiAction: 5B247553AB0C836022E770FBF795C9A186B2F04A
		private void HK_5B247553AB0C836022E770FBF795C9A186B2F04A__OnGuiAction()
		{
			// Refreshes the maps and enable states, then saves and reloads CID itself rather than
			// "../Initialization".
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, "$buttonset" );
			Save( CID );
			Reload( CID );
		}

#endregion

#region GuiAction: 8A8FD6A0EB6B13DA59604312306E78D07907ACEB
		private void HK_8A8FD6A0EB6B13DA59604312306E78D07907ACEB__OnGuiAction()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, "$buttonset" );
			Save( CID );
			Reload( CID );
		}

#endregion

#region GuiAction: 6C4F20A494161F0340F0FD4D7854E1E759551AC3
		private void HK_6C4F20A494161F0340F0FD4D7854E1E759551AC3__OnValuesReceived()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}

#endregion

#region GuiAction: 1D5EDAD4C12C299EAE457EC52B5C8AD06307DD8C
		private void HK_1D5EDAD4C12C299EAE457EC52B5C8AD06307DD8C__OnValuesReceived()
		{
			// Rebuilds only the value maps and leaves the enable states as they are.
			ExecMethod( "../Initialization", "UpdateShutterTime" );
		}

#endregion

#region GuiAction: 72CC969C6F0E7D2D3AB1D315D2A61308F6B49F14
		private void HK_72CC969C6F0E7D2D3AB1D315D2A61308F6B49F14__OnGuiAction()
		{
			// Value is written into the key before Save, so the saved key carries the new
			// selection. No other key is saved.
			Set( Value, "VID_IN_SAMPLING_MODE_ET" );
			Enable( false, "$buttonset" );
			Save( "VID_IN_SAMPLING_MODE_ET" );
			Reload( "../Initialization" );
		}

#endregion

#region GuiAction: 83C70F196C7FEDA2A2195376451A4CAEE0F0F4E0
		private void HK_83C70F196C7FEDA2A2195376451A4CAEE0F0F4E0__OnExposureChanged()
		{
			// Follows the same one-or-the-other rule as the sampling-mode handler, here keyed on
			// ExposureMode and applied to MinFrameRate and ShutterTime.
			if( ConvertToInt32( Get("ExposureMode") ) == 0 )
			{
				Enable( false, "MinFrameRate" );
				Enable( true, "ShutterTime" );
			}
			else
			{
				Enable( true, "MinFrameRate" );
				Enable( false, "ShutterTime" );
			}
		}

#endregion

#region GuiAction: E19FBAB2702D505450FCE0095953974D61F757E6
		private void HK_E19FBAB2702D505450FCE0095953974D61F757E6__UpdateShutterTime()
		{
			bool bIsPAL = false;
			if( ConvertToInt32( Get("MainFrequency") ) == 0 )
			{
				bIsPAL = true;
			}

			// Reads CTRL_OPERATION without the leading dot; the lists match the dotted variant
			// above.
			if( ConvertToInt32( Get("CTRL_OPERATION") ) == 1 )
			{
				SetValueMap( "15000=1/15000|7500=1/7500|5000=1/5000|2500=1/2500|1000=1/1000|500=1/500|250=1/250|120=1/120|100=1/100|60=1/60|50=1/50|30=1/30", "ShutterTime" );
			}
			else
			{
				if( bIsPAL == true )
				{
					SetValueMap( "100=1/100|50=1/50|33=1/33|25=1/25", "ShutterTime" );
				}
				else
				{
 					SetValueMap( "120=1/120|60=1/60|40=1/40|30=1/30", "ShutterTime" );
				}
			}
			// Sets ShutterTime to its own value after the map changes, so the control re-reads it
			// against the new list.
			Set( Get("ShutterTime"), "ShutterTime" );

			// When AllDeviceTypeIDsMatch(141) is true, the list has four entries from 12 down to
			// 1.5 ips. Otherwise it has five, from 30 down to 1.875 ips.
			if( AllDeviceTypeIDsMatch( 141 ) == true)
			{
				SetValueMap( "1200=12 ips|600=6 ips|300=3 ips|150=1.5 ips", "MinFrameRate" );
			}
			else
			{
				SetValueMap( "3000=30 ips|1500=15 ips|750=7.5 ips|380=3.75 ips|190=1.875 ips", "MinFrameRate" );
			}
			Set( Get("MinFrameRate"), "MinFrameRate" );
		}

#endregion

#region GuiAction: D500ADA14E65E0265A8BA073B0DAA45C740440C4
		private void HK_D500ADA14E65E0265A8BA073B0DAA45C740440C4__OnValuesReceived()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}

#endregion

#region GuiAction: 1B32A993B54DE33902D6032BAE0C67E193BD221E
		private void HK_1B32A993B54DE33902D6032BAE0C67E193BD221E__OnGuiAction()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, "$buttonset" );
			Save( CID );
			Reload( CID );
		}

#endregion

#region GuiAction: 268DDF6C37CC898DDA9F13CB23141CDEFE5F1672
		private void HK_268DDF6C37CC898DDA9F13CB23141CDEFE5F1672__OnGuiAction()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
			Enable( false, "$buttonset" );
			Save( CID );
			Reload( CID );
		}

#endregion

#region GuiAction: 87E1C36AEE095949F52F0DD645DAA96BD16A4BBC
		private void HK_87E1C36AEE095949F52F0DD645DAA96BD16A4BBC__OnValuesReceived()
		{
			ExecMethod( "../Initialization", "UpdateShutterTime" );
			ExecMethod( "../Initialization", "OnExposureChanged" );
		}

#endregion

#region GuiAction: 0DC1D8C6B62299F8CE843217FA514F3DFB615E50
		private void HK_0DC1D8C6B62299F8CE843217FA514F3DFB615E50__OnGuiAction()
		{
			Enable( false, "$buttonset" );
			Set( Value, "MinFrameRate" );

			Save( "MinFrameRate" );
			Reload( "../Initialization" );
		}

#endregion

#region GuiAction: 5B91805278F8F71CE8A372481B0B32839BD36CDB
		private void HK_5B91805278F8F71CE8A372481B0B32839BD36CDB__OnGuiAction()
		{
			Set( Value, "ShutterTime" );
			Enable( false, "$buttonset" );
			Save( "ShutterTime" );
			Reload( "../Initialization" );
		}

#endregion

#region GuiAction: 5B869C5DC2C7C2A096DC2FBE48846213516CD198
		private void HK_5B869C5DC2C7C2A096DC2FBE48846213516CD198__OnValuesReceived()
		{
			// Copies the system's supported ONVIF profiles into ONVIF_PROFILES each time values
			// arrive.
			Set( GetSysVal("$supported_onvif_profiles"), "ONVIF_PROFILES" );
		}

#endregion

#region GuiAction: F542EE946008DCCEB646515C5B7ECB2B1EFA9219
		private void HK_F542EE946008DCCEB646515C5B7ECB2B1EFA9219__OnValuesReceived()
		{
			Set( GetSysVal("$supported_onvif_profiles"), "ONVIF_PROFILES" );

			// ONVIF_SERVICES is written only when that key Exists, so this handler also works
			// where the key is absent.
			if( Exists( "ONVIF_SERVICES" ) == true )
			{
				Set( GetSysVal("$supported_onvif_services"), "ONVIF_SERVICES" );
			}
		}

#endregion

#region GuiAction: 6E715732FAB14B7128D39CFD0582431D75C4EF63
		private void HK_6E715732FAB14B7128D39CFD0582431D75C4EF63__OnLoad()
		{
			// The flag picks one of two lists whose numeric keys differ. For example, the first
			// list starts at 60 while the second starts at 50. MaxExposure likewise gets four
			// entries from its matching set.
			if( ConvertToBool(GetSysVal("$g4ad_isntsc")) == true )
			{
				SetValueMap( "1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000", "SHUTTER_SPEED" );
				SetValueMap( "4=15x|8=7.5x|15=4x|30=2x", "MaxExposure" );
			}
			else
			{
				SetValueMap( "1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000", "SHUTTER_SPEED" );
				SetValueMap( "3=16.7x|6=8.3x|12=4x|25=2x", "MaxExposure" );
			}
		}

#endregion

#region GuiAction: D05797F8AC3B55A18894FF79878AA5914E04E60F
		private void HK_D05797F8AC3B55A18894FF79878AA5914E04E60F__OnGuiAction()
		{
			// Saves CID without reloading, so the page keeps showing the values as edited.
			Save( CID );
		}

#endregion

#region GuiAction: 0B1CBF82C831746512F2CB8C090581B772691F01
		private void HK_0B1CBF82C831746512F2CB8C090581B772691F01__OnValuesReceived()
		{
			// CONF_MAINS_FREQUENCY 1 labels indices 0 and 1 as 1/50 and 1/100; any other value
			// labels them 1/60 and 1/120. Indices 2 to 7 are the same in both lists.
			if( ConvertToInt32( Get("CONF_MAINS_FREQUENCY") ) == 1 )
			{
				SetValueMap( "0=1/50|1=1/100|2=1/250|3=1/500|4=1/1000|5=1/2000|6=1/5000|7=1/10000", "DefaultShutterTime" );
			}
			else
			{
				SetValueMap( "0=1/60|1=1/120|2=1/250|3=1/500|4=1/1000|5=1/2000|6=1/5000|7=1/10000", "DefaultShutterTime" );
			}

			// Value 0 enables the shutter but not Sensitivity, 1 enables both, and 2 disables
			// both. Any other value changes neither.
			if( ConvertToInt32( Value ) == 0 )
			{
				Enable( true, "DefaultShutterTime" );
				Enable( false, "Sensitivity" );
				SetLabel( tr( "Fixed shutter" ), "DefaultShutterTime" );
				// GetFromValueMap turns the stored shutter figure into an index for
				// DefaultShutterTime. Both 50 and 60 give 0, and 100 and 120 give 1, so one index
				// works with either mains list. For example, SHUTTER_SPEED 120 gives 1, which
				// shows as 1/120 under the 60 list.
				Set( GetFromValueMap( Get("SHUTTER_SPEED"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7" ), "DefaultShutterTime" );
			}
			else if( ConvertToInt32( Value ) == 1 )
			{
				Enable( true, "DefaultShutterTime" );
				Enable( true, "Sensitivity" );
				SetLabel( tr( "Default shutter" ), "DefaultShutterTime" );
				// Modes 1 and 2 read SHUTTER_AUTO instead of SHUTTER_SPEED.
				Set( GetFromValueMap( Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7" ), "DefaultShutterTime" );
			}
			else if( ConvertToInt32( Value ) == 2 )
			{
				Enable( false, "DefaultShutterTime" );
				Enable( false, "Sensitivity" );
				SetLabel( tr( "Default shutter" ), "DefaultShutterTime" );
				Set( GetFromValueMap( Get("SHUTTER_AUTO"), "50=0|60=0|100=1|120=1|250=2|500=3|1000=4|2000=5|5000=6|10000=7" ), "DefaultShutterTime" );
			}

			// Only modes 0 and 1 set the gain label and value. Mode 2 leaves MAX_FIXED_GAIN
			// untouched.
			if( ConvertToInt32( Value ) == 0 )
			{
				SetLabel( tr( "Fixed gain" ), "MAX_FIXED_GAIN" );
				Set( Get("AGC_MANUAL"), "MAX_FIXED_GAIN" );
			}
			else if( ConvertToInt32( Value ) == 1 )
			{
				SetLabel( tr( "Maximum gain" ), "MAX_FIXED_GAIN" );
				Set( Get("AGC_AUTO_MAX"), "MAX_FIXED_GAIN" );
			}
		}

#endregion

#region GuiAction: 24F7E2D9AD8A5F0AD984AE0BFC7D3F4D963097B6
		private void HK_24F7E2D9AD8A5F0AD984AE0BFC7D3F4D963097B6__OnValuesReceived( Status status )
		{
			// On any status other than Ok, every white balance control and Saturation is disabled,
			// so no stale value can be edited.
			if( status != Status.Ok )
			{
				Enable( false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Saturation" );
			}
			else
			{
				// Modes 0 and 3 limit the red and blue gains to -5..5 and disable GGain. Mode 5
				// widens them to -30..30 and enables GGain. Any other mode matches no case and
				// changes nothing.
				switch( GetInt("WhiteBalance/Mode") )
				{
				case 0 :
					// COLOUR_SPEED is enabled only in mode 0.
					Enable( true, "COLOUR_SPEED" );
					Enable( false, "WhiteBalance/GGain" );
					Enable( true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain", "Saturation" );
					// The limits are set before the values, so each Set is applied against the
					// range for the current mode.
					SetMin( -5, "WhiteBalance/RGain" );
					SetMax( 5, "WhiteBalance/RGain" );
					SetMin( -5, "WhiteBalance/BGain" );
					SetMax( 5, "WhiteBalance/BGain" );
					Set( Get("RED_GAIN_AUTO"), "WhiteBalance/RGain" );
					Set( Get("BLUE_GAIN_AUTO"), "WhiteBalance/BGain" );

					break;

				case 3 :
					Enable( false, "COLOUR_SPEED" );
					Enable( false, "WhiteBalance/GGain" );
					Enable( true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain", "Saturation" );
					SetMin( -5, "WhiteBalance/RGain" );
					SetMax( 5, "WhiteBalance/RGain" );
					SetMin( -5, "WhiteBalance/BGain" );
					SetMax( 5, "WhiteBalance/BGain" );
					Set( Get("RED_GAIN_HOLD"), "WhiteBalance/RGain" );
					Set( Get("BLUE_GAIN_HOLD"), "WhiteBalance/BGain" );

					break;

				case 5 :
					Enable( false, "COLOUR_SPEED" );
					Enable( true, "WhiteBalance/GGain" );
					Enable( true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain", "Saturation" );
					SetMin( -30, "WhiteBalance/RGain" );
					SetMax( 30, "WhiteBalance/RGain" );
					SetMin( -30, "WhiteBalance/BGain" );
					SetMax( 30, "WhiteBalance/BGain" );
					Set( Get("RED_GAIN_MANUAL"), "WhiteBalance/RGain" );
					Set( Get("BLUE_GAIN_MANUAL"), "WhiteBalance/BGain" );
					Set( Get("GREEN_GAIN"), "WhiteBalance/GGain" );

					break;
				}
			}
		}

#endregion

#region GuiAction: 4F9F8594DB858168962BAC75AAFD1714A9BFDC9A
		private void HK_4F9F8594DB858168962BAC75AAFD1714A9BFDC9A__OnValuesSaved( Status status )
		{
			// Disables the white balance controls only after a successful save. A failed save
			// leaves them as they were.
			if( status == Status.Ok )
			{
				Enable( false, "WhiteBalance/Mode", "COLOUR_SPEED", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Saturation" );
			}
		}

#endregion

#region GuiAction: 6B0409A2B9B35F22EBDF11FA8DB8E0B404F910AD
		private void HK_6B0409A2B9B35F22EBDF11FA8DB8E0B404F910AD__OnValuesReceived()
		{
			// V_PHASE is editable only when .INST_LOCKING is 0.
			if( ConvertToInt32( Get(".INST_LOCKING") ) == 0 )
			{
				Enable( true, ".V_PHASE" );
			}
			else
			{
				Enable( false, ".V_PHASE" );
			}
		}

#endregion

#region GuiAction: F398B430DC7AB0DA807D61CFCD6E6800320B2128
		private void HK_F398B430DC7AB0DA807D61CFCD6E6800320B2128__OnGuiAction()
		{
			// Send runs only when the user answers Yes. Answering No sends nothing and changes
			// nothing.
			if( ShowDialog("MessageBox", tr("Do you really want to reset all camera settings?"), tr("Warning"), "YesNo", "Warning" ) == System.Windows.Forms.DialogResult.Yes )
			{
				Send( "bicom:0002017080us" );
			}
		}

#endregion

#region GuiAction: 125406414C1D13BB31D6FD46E3B558A917915027
		private void HK_125406414C1D13BB31D6FD46E3B558A917915027__OnLoad()
		{
			// Applies the same two lists as the SHUTTER_SPEED handler above, here to ShutterTime
			// and .MaxExposure.
			if( ConvertToBool(GetSysVal("$g4ad_isntsc")) == true )
			{
				SetValueMap( "1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000", "ShutterTime" );
				SetValueMap( "4=15x|8=7.5x|15=4x|30=2x", ".MaxExposure" );
			}
			else
			{
				SetValueMap( "1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000", "ShutterTime" );
				SetValueMap( "3=16.7x|6=8.3x|12=4x|25=2x", ".MaxExposure" );
			}
		}

#endregion

#region GuiAction: CBD7B4C265BBF0D4361716A98FD40DA36EB6E37A
		private void HK_CBD7B4C265BBF0D4361716A98FD40DA36EB6E37A__OnGuiAction()
		{
			// Saves and reloads only CID, without refreshing "../Initialization".
			Save( CID );
			Reload( CID );
		}

#endregion

#region GuiAction: FC0C8C7FEC93560BE9FAC482B360AA1BBC958F95
		private void HK_FC0C8C7FEC93560BE9FAC482B360AA1BBC958F95__OnGuiAction()
		{
			Save( CID );
		}

#endregion

#region GuiAction: 414BF5FB81F03BDA5617D00817B4D75BDD1415EA
		private void HK_414BF5FB81F03BDA5617D00817B4D75BDD1415EA__OnValuesReceived()
		{
			// Applies the same INST_LOCKING rule as above in a single Enable, using the names
			// without the dot.
			Enable( ConvertToInt32( Get("INST_LOCKING") ) == 0, "V_PHASE" );
		}

#endregion

#region GuiAction: 552F0B17A492BECCCDF8CBC7CA6B568FC16FDF92
		private void HK_552F0B17A492BECCCDF8CBC7CA6B568FC16FDF92__OnValuesReceived()
		{
			// RGain and BGain are enabled only when the whole selection shares one mode and that
			// mode is 5. A mixed selection disables both.
			Enable( ( MultipleValue( "WhiteBalance/Mode" ) == false ) && ( GetInt( "WhiteBalance/Mode" ) == 5 ), "WhiteBalance/RGain", "WhiteBalance/BGain" );
		}

#endregion

#region GuiAction: FF1C447954EC6E01F68C246463166819A2E3662F
		private void HK_FF1C447954EC6E01F68C246463166819A2E3662F__OnValuesReceived()
		{
			// MaxGain stays editable whenever AGC is anything but 0.
			Enable( ( GetInt( "AGC" ) != 0 ), "MaxGain" );
			// FREQUENCY 0 loads the 50x list and 1 loads the 60x list, each passed through tr. Any
			// other value keeps the previous map.
			if( GetInt( "FREQUENCY" ) == 0 )
			{
				SetValueMap( tr("1=50x|2=25x|3=16.7x|6=8.3x|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000"), "ShutterTime" );
			}
			else if( GetInt( "FREQUENCY" ) == 1 )
			{
				SetValueMap( tr("1=60x|2=30x|4=15x|8=7.5x|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000"), "ShutterTime" );
			}
		}

#endregion

	}
}
