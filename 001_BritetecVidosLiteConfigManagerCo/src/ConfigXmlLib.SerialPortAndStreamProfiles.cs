using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using System.Diagnostics;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    // ConfigXmlLibBase:
    //     Base class to load configuration dialogs from XML files.
    //
    // HowTo:
    // To add your own methods and events editFor and editConfigXmlLib.cs
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
// hk: End of section for user editable controls.

#region  Handler functions

/*
 * The handler functions are called automatically by the ConfigManager GUI The handler functions are defined as
 * Name__EventName
 *
 * Name is the unique identification of the GUI object and EventName is the name of the GUI event that triggers
 * the handler function.
 * 
 * Examples:
 * The handler called after a GUI object is loaded:
 * OnLoad__Load
 * The handler called after a GUI object has been clicked with the mouse:
 * OnButton3__Click
 */

// PAGEDAT:CONFIG_DIGITAL_OPTION:OnValuesReceived
private void HK_7316716D1ED900229C23B29E3686A64170FA52F9__OnValuesReceived( ConfigXmlLibBase.Status status )
{
   if ( status == ConfigXmlLibBase.Status.Success )
   {
      // Mixed values across the selected devices show no single encryption state, so the key
      // controls stay disabled, just as on failure.
      if ( MultipleValue( "APP_OPTION_ENCR" ) )
      {
         Enable( false, "CRYPT_KEY_GENERATE_ALL", "PUBLISH_MEDIA_KEYS" );
      }
      else if ( BitSet( GetByte( "APP_OPTION_ENCR", -1 ), 2 ) ) // 1 << bitpos = bitmask = 1 << 2 = 4
      {
         Enable( true, "CRYPT_KEY_GENERATE_ALL", "PUBLISH_MEDIA_KEYS" );
      }
      else
      {
         Enable( false, "CRYPT_KEY_GENERATE_ALL", "PUBLISH_MEDIA_KEYS" );
      }
   }
   else
   {
      Enable( false, "CRYPT_KEY_GENERATE_ALL", "PUBLISH_MEDIA_KEYS" );
   }
}

// checkboxset:CONFIG_DIGITAL_OPTION_INFO:CRYPT_KEY_GENERATE_ALL:OnGuiAction
private void HK_D98F3A4E2BBECD9B46F8EC17329F31EAA760705A__OnGuiAction()
{
   // A check only publishes keys and enables saving. Clearing the box is the path that can delete
   // keys, so it asks for confirmation first.
   if ( ConvertToBool( Get( "CRYPT_KEY_GENERATE_ALL" ) ) )
   {
      Set( true, "PUBLISH_MEDIA_KEYS" ); // when all keys should be changed, also all keys should be published
      Enable( true, "$buttonset" );
      return;
   }

   DialogResult res = ShowDialog( "MessageBox",
                                  tr( "All keys which are currently saved in the device will be deleted if encryption is turned off. "
                                    + "Do you want to turn off encryption now?" ),
                                  tr( "Warning" ),
                                  "YesNo",
                                  "Warning" );
   if ( res == DialogResult.No )
   {
       // The whole page is reloaded on "No", which puts the checkbox back to the device value
       // instead of leaving it cleared.
       Reload( "PAGE" );
       return;
   }
   Set( false, "PUBLISH_MEDIA_KEYS" );
   Enable( true, "$buttonset" );
}

// PAGEDAT:CAM_PARAMETER_LENS_DEFAULT:OnValuesReceived
private void HK_52183B3BF02EF113E9C4AC043632D9396A2AB0D9__OnValuesReceived()
{
   // MaxGain can only be edited while AGC is non-zero.
   Enable( GetInt( "AGC" ) != 0, "MaxGain" );

   // The shutter steps follow the mains frequency. 50 Hz lists 25=1x and 1/50, while 60 Hz lists
   // 30=1x and 1/60. Any other FREQUENCY leaves the map unchanged.
   if ( GetInt ( "FREQUENCY" ) == 0 )    //50 Hz
   {
      SetValueMap( tr( "1=32x|2=16x|4=8x|7=4x|15=2x|25=1x|50=1/50|100=1/100|250=1/250|500=1/500|1000=1/1000|2000=1/2000|4000=1/4000|10000=1/10000" ),
                     "ShutterTime" );
   }
   else if ( GetInt ( "FREQUENCY" ) == 1 ) //60 Hz, OutdoorSport
   {
      SetValueMap( tr( "1=32x|2=16x|4=8x|7=4x|15=2x|30=1x|60=1/60|120=1/120|250=1/250|500=1/500|1000=1/1000|2000=1/2000|4000=1/4000|10000=1/10000" ),
                     "ShutterTime" );
   }
}

// checkboxset:CONFIG_ARCH_HARD_RESET:CONF_PROC_HARD_RESET_MODE_VAL:OnGuiAction
private void HK_8A56AEBB9F8E90F7B2C1385761C423E08991790A__OnGuiAction()
{
    // Type IDs 65 and 66 need a power cycle. Other device types save without asking.
    ushort[] type_id_list = { 65, 66 };
    if ( AllDeviceTypeIDsMatch( type_id_list ) ) // NWC DEC
    {
        DialogResult res = ShowDialog( "MessageBox",
                                      tr( "You must remove and then reapply power to the device for this change to take effect." ),
                                      tr( "Information" ),
                                      "YesNo",
                                      "Information" );
        if ( res == DialogResult.No )
        {
            // Declining reloads the control without saving, which restores the device value.
            Reload( CID );
            return;
        }
    }
    // Save is followed by Reload so the control shows what the device accepted.
    Save( CID );
    Reload( CID );
}

// checkbutton:CONFIG_MASK_LIVE:$buttonreglive:OnGuiAction
private void HK_E2944F33A8B40F2B19C58063C5F9C70C12E61499__OnGuiAction()
{
  // A single-input device opens the snapshot in mode 1. Multi-input devices pass the selected
  // video line from the LiveVideo page instead.
  if( ConvertToInt32( GetSysVal( "$videoinputcount" ) ) == 1 ) //single camera
  {
      ShowDialog ( "Snapshot", 1, "TemporaryPTZControl" ); //mode 1: TemporaryPTZControl
  }
  else //multi camera
  {
     //from file LiveVideo
     ShowDialog ( "Snapshot", Get ( "../LiveVideo/VIDEO_LINE_SWITCH" ) );
  }
}

// checkboxset:CONFIG_ARCH_HARD_RESET:CONF_PROC_MODE_VAL:OnGuiAction
private void HK_134B713638983E460B753FD817EDFA49B42C9F5A__OnGuiAction()
{
    ushort[] type_id_list = { 65, 66 };
    if ( AllDeviceTypeIDsMatch( type_id_list ) ) // NWC DEC
    {
        DialogResult res = ShowDialog( "MessageBox",
                                      tr( "You must remove and then reapply power to the device for this change to take effect." ),
                                      tr( "Information" ),
                                      "YesNo",
                                      "Information" );
        if ( res == DialogResult.No )
        {
            Reload( CID );
            return;
        }
    }
    Save( CID );
    Reload( CID );
}

// checkbutton:CONFIG_MASK_LIVE:$buttonregsnapshot:OnGuiAction
private void HK_E06E01566716AA1DA3404085B150789610D5FC8B__OnGuiAction()
{
  //from file Snapshot
  ShowDialog ( "Snapshot", 1, "TemporaryPTZControl" ); //mode 1: TemporaryPTZControl
}

// PAGEDAT:CONFIG_TOUR_OPT:OnLoad
private void HK_6A9ECF0E825C376501701FE1C87E3E2E930B28F8__OnLoad()
{
  // The flag is returned by the "$fw_version_be(...)" system value. When it is true, both tour
  // states are set to IDLE on load.
  if ( ConvertToBool( GetSysVal ( "$fw_version_be(551" + ")" ) ) )
  {
      Set( "IDLE", "STATE_TOUR_A" );
      Set( "IDLE", "STATE_TOUR_B" );
  }
}

// PAGEDAT:CONFIG_NETWORK_ALARM:OnValuesReceived
private void HK_32A1B732BD1A0A9DEC0CDA996731FDE9BB662016__OnValuesReceived()
{
   // A hostname is lockable only on DEC-platform devices. Everywhere else it is always editable.
   bool advancedUser = true;
   if ( Exists( "HostName" ) && ContainsDevicePlatform( "DEC" ) ) // NWC DEC
   {
      advancedUser = GetSysValBool( "$ExtendedConfigurationMode" );
   }
   if ( !advancedUser )
   {
      Lock( true, tr( "Enable \"Extended (Security) configuration mode\" to configure this settings" ), "HostName" );
   }
}

// DIO-Input events
// PAGEDAT:CONFIG_EVENT_INPUT_EDIT:OnValuesReceived
private void HK_E0EDA441929DE8C1AD3799C67D4C86F06175FF8D__OnValuesReceived()
{
   string tmp = "0";
   // The value map is loaded before Set is called, so the joined key can be resolved against it.
   SetValueMap( GetValueMap ( "CONF_ALARM_INPUT_008D_0B87", "0" ), "Active" );
   if ( MultipleValue("CONF_ALARM_INPUT_LH_VAL_1") || MultipleValue("CONF_ALARM_INPUT_SUPERVISED_1") )
   {
      Enable( false, "Active" );
   }
   else 
   {
      // Joins the two digits as text. For example, LH value "1" and supervised "0" give "10",
      // which has to match a key in the value map taken from CONF_ALARM_INPUT_008D_0B87.
      tmp = "" + Get("CONF_ALARM_INPUT_LH_VAL_1")+Get("CONF_ALARM_INPUT_SUPERVISED_1");
      Set(tmp, "Active");
   }

   SetValueMap( Get( "VCOL_MODENAME", "viom_s1_value" ), "ActiveMode" );
   SetValueMap( Get( "VCOL_MODENAME", "viom_s1_value" ), "InactiveMode" );

   string action = tr( "0=None|1=Monochrome" );
   // is day/night given?
   if( ( GetImagePipeFeature ( "UserModes" ) ) ) 
   {
      action += "|" + tr( "2=Switch mode" ); 
   }
   SetValueMap( action, "Action" );
}

// PAGEDAT:CONFIG_EVENT_INPUT_EDIT:OnLoad
private void HK_DE1F0EEC4BBABB22C19A48416D7450779467DC0E__OnLoad()
{
   string list = tr( "Off=Off|Connect=Connection" );
   
   // Video loss is only offered when the device is not a camera.
   if ( !GetSysValBool( "$iscamera" ) )
   {
      list += tr( "|VideoAlarm1=Video loss" );
   }

   list += tr( "|Motion1=Analysis alarm" );

   int digitalInputCount = GetSysValInt( "$digitalinputcount" );
   // One "Input{n}" entry is added per digital input, numbered from 1. A count of 0 adds none.
   for ( int i = 1; i <= digitalInputCount; i++ )
   {
      list += "|" + string.Format( tr( "Input{0}=Local input {0}" ), i );
   }

   list += tr( "|Remote1=Remote input 1|Remote2=Remote input 2|Remote3=Remote input 3|Remote4=Remote input 4" );

   list += tr( "|VirtualAlarm1=Virtual alarm 1|VirtualAlarm2=Virtual alarm 2|VirtualAlarm3=Virtual alarm 3|VirtualAlarm4=Virtual alarm 4" );

   int manipulationalarmcount = GetSysValInt( "$nbrofmanipulationalarms" );
   if( manipulationalarmcount > 0 )
   {
       for( int j = 1; j <= manipulationalarmcount; j++ )
       {
           list += "|" + string.Format( tr( "ManipulationAlarm{0}=Manipulation alarm {0}" ), j );
       }
   }

   // is day/night given? only for PR or non-tx-camera
   if ( ( GetImagePipeFeature( "DayNightSwitch" ) && !GetSysValBool( "$DevCap.FireDetection" ) ) )
   {
      list += tr( "|NightMode=Day/Night" );
   }

   SetValueMap( list, "Follow" );
}

// PAGEDAT:CONF_SERIAL_PORT_EDIT:OnLoad
private void HK_F07BCBEB6080B9EE577729B8A4EB2023B666593E__OnLoad()
{
  // changes in FW 5.31 - FW 5.72, used by VRX800x, VRX500x, GJD900, VIP500, VIP400, VIP900(no changes can be done)
  if ( ConvertToBool( GetSysVal ( "$fw_version_be(400" + ")" ) ) )  
  {
      SetValueMap( "600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|38400=38400|57600=57600|115200=115200", "BaudRate" );
  }
  else   // changes in FW >= 5.80, used by VirRx, VirTx, Allegro, AutoDome
  {
      SetValueMap( "600=600|1200=1200|2400=2400|4800=4800|9600=9600|19200=19200|57600=57600|115200=115200", "BaudRate" );
  }
  
  //TransparentDataMode
  if( Exists ( "Function" ) )       //exists only for Allegro/AutoDome, deactivated by default
  {
    if( ConvertToBool ( GetSysVal ( "$isipmatrixavailable" ) ) )
    {
      SetValueMap( "0=Terminal|255=Transparent data|251=Keyboard", "Function" );
    }
    else if( ConvertToBool ( GetSysVal ( "$fw_version_be(95" + "0)" ) ) ) //Allegro/AutoDome 5.75 or 5.80
    {
      SetValueMap( "0=Terminal|255=Transparent data", "Function" );                
    }
    else
    {
      SetValueMap( "1=Sony EVI-D30/31|255=Transparent data", "Function" );                
    }
  }
}    // end PAGEDAT:CONF_SERIAL_PORT_EDIT:OnLoad


// PAGEDAT:CONF_SERIAL_PORT_REMOTE_MAIN:OnValuesReceived
private void HK_7E79891C86CE0A9537665BF188DEF64F0AED1E76__OnValuesReceived()
{
   // Mode is only worked out when both source values agree across devices. If neither rule
   // matches, Mode keeps its previous value.
   if ( !MultipleValue ( "CONF_SERIAL_PORT_MODE_VAL" ) && !MultipleValue ( "CONF_SERIAL_PORT_HD_MODE_VAL" ) )
   {
     // MODE_VAL 1 wins regardless of HD_MODE_VAL. Only other MODE_VAL values look at HD_MODE_VAL.
     if ( ConvertToInt32 ( Get ( "CONF_SERIAL_PORT_MODE_VAL" ) ) == 1 ) //RS485
     {
        Set ( 1, "Mode" );
     }
     else if ( ConvertToInt32 ( Get ( "CONF_SERIAL_PORT_HD_MODE_VAL" ) ) == 0 ) //RS485Video, unidirectional
     {
        Set ( 2, "Mode" );
     }
     else if ( ConvertToInt32 ( Get ( "CONF_SERIAL_PORT_HD_MODE_VAL" ) ) == 1 ) //RS485Video, bidirectional
     {
        Set ( 3, "Mode" );
     }
     else if ( ConvertToInt32 ( Get ( "CONF_SERIAL_PORT_HD_MODE_VAL" ) ) == 2 ) //ASCII
     {
        Set ( 4, "Mode" );
     }
   }
   else
   {
      // Mode stays enabled even when mixed, so that one mode can be chosen for all devices.
      SetMultipleValue ( "Mode" );
      Enable ( true, "Mode" );
   }
}    // end PAGEDAT:CONF_SERIAL_PORT_REMOTE_MAIN:OnValuesReceived

// PAGEDAT:CONF_SERIAL_PORT_REMOTE_MAIN:OnSave
private void HK_B8CD7EBF8A63A4FDF282139D38A3C4CC1F239E42__OnSave()
{   
    // Save only runs when one Mode is chosen and the user changed it. A mixed or unchanged Mode
    // returns before anything is sent.
    if( MultipleValue( "Mode" ) )
    {
      //nothing to do
      return;     
    }
    else if ( Changed ( "Mode" ) )
    {
      // The changed flag is cleared on the virtual Mode control. Its meaning is written instead
      // into the two real device values below.
      SetChanged( false, "Mode" );
    }
    else
    {
      return;      // do not save unchanged controls !
    }
   
   // This is only sent when the "Function" control is absent, and it is sent before the mode
   // values are written.
   if ( !Exists ( "Function" ) )  //not exists for VRx, LTC8500, VIP-X16
   {
      SendVal( 01, "rcpp:01F10130n1", false ); //exclusive function has to be RS485, 
   }

   // This is the reverse of the mapping in OnValuesReceived. Mode 1 gives (1,0), 2 gives (2,0), 3
   // gives (2,1) and 4 gives (2,2). Both tables must change together.
   switch ( ConvertToInt32( Get ( "Mode" ) ) )
   {
   case 1: // RS485
      Set( 1, "CONF_SERIAL_PORT_MODE_VAL" );
      Set( 0, "CONF_SERIAL_PORT_HD_MODE_VAL" );
      SetChanged( true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL" );
      break;

   case 2: // RS485Video, unidirectional
      Set( 2, "CONF_SERIAL_PORT_MODE_VAL" );
      Set( 0, "CONF_SERIAL_PORT_HD_MODE_VAL" );
      SetChanged( true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL" );
      break;

   case 3: // RS485Video, bidirectional
      Set( 2, "CONF_SERIAL_PORT_MODE_VAL" );
      Set( 1, "CONF_SERIAL_PORT_HD_MODE_VAL" );
      SetChanged( true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL" );
      break;

   case 4: // ASCII
      Set( 2, "CONF_SERIAL_PORT_MODE_VAL" );
      Set( 2, "CONF_SERIAL_PORT_HD_MODE_VAL" );
      SetChanged( true, "CONF_SERIAL_PORT_MODE_VAL", "CONF_SERIAL_PORT_HD_MODE_VAL" );
      break;
      
   // Any other Mode leaves both device values untouched and unmarked, so nothing is saved for
   // them.
   default:
     break;
   }
}    // end PAGEDAT:CONF_SERIAL_PORT_REMOTE_MAIN:OnSave

// PAGEDAT:CONF_SERIAL_PORT_MAIN:OnValuesSaved
private void HK_B3FF3B13E33BBE131AFD57C873D7E3921406FED7__OnValuesSaved()
{
   // This refreshes the device selection after a save, but only when an IP matrix is available.
   if ( ConvertToBool ( GetSysVal ( "$isipmatrixavailable" ) ) )
   {
      Reload ( "SEL_DEVICES" );
   }
}

// checkbutton:CONF_SERIAL_PORT_PROTOCOL_SELECT:RBactiveforremote:OnGuiAction
private void HK_270C63CD350561E958492ABD4912F6A7640A7918__OnGuiAction()
{
   // Activating for remote forces Mode to 1 and enables saving.
   Set ( 1, "Mode" );
   Enable ( true, "$buttonset" );
}    // end checkbutton:CONF_SERIAL_PORT_PROTOCOL_SELECT:RBactiveforremote:OnGuiAction

// checkbutton:CONF_SERIAL_PORT_PROTOCOL_SELECT:RBnotactive:OnGuiAction
private void HK_0AD3CD430E04CC1CA29EFBE8175A8E8E64F7F0D5__OnGuiAction()
{
   Enable ( true, "$buttonset" );
}    // end checkbutton:CONF_SERIAL_PORT_PROTOCOL_SELECT:RBnotactive:OnGuiAction

// PAGEDAT:CTRL_WHITE_BALANCE:OnValuesReceived
private void HK_536F0715D7EA845C26A11B10ABAFFD39A3272826__OnValuesReceived()
{
  bool multipleWBMode = MultipleValue( "WhiteBalance/Mode" );
  // A white balance mode of 0 is treated as unknown, so the gains stay locked.
  bool unknown = ( GetInt( "WhiteBalance/Mode" ) == 0 );

  if( multipleWBMode )
  {
      // With mixed modes the gains show as mixed as well, since any one value would mislead.
      SetMultipleValue( "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain" );
  }
  Enable( !unknown && !multipleWBMode, "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain" );
}


// checkbutton:CTRL_WHITE_BALANCE:CTRL_WHITE_BALANCE:OnGuiAction
private void HK_200D6BD680D6BD44AE6BAAB07AD2F21C11CCF8D6__OnGuiAction()
{
  // Save the mode and then reload everything, because the gains depend on the mode.
  Save( CID );
  Reload( "" );
}

// checkbutton:CTRL_WHITE_BALANCE:WB__ATW:OnGuiAction
private void HK_38416D04AA7B57F4B42C0227E58917ADF2A6EAA9__OnGuiAction()
{
  // Sends each value listed in the trailing comments, then reloads so the controls show the new
  // state.
  SendVal( 1, "bicom:0004046208us" ); // ICAM_ACTNLM_UWHITE   1
  SendVal( 1, "bicom:0004046308us" ); // ICAM_ACTNLM_BWHITE   1
  SendVal( 1, "bicom:0004046108us" ); // ICAM_ACTNLM_DYNAMIC  1
  SendVal( 1, "bicom:0004019308ss" ); // ICAM_ACTDET_SENS     1
  SendVal( 1, "bicom:0004019508ss" ); // ICAM_ACTDET_SPEED    1
  SendVal( 1, "bicom:0004019408ss" ); // ICAM_ACTDET_RATIO    1
  SendVal( 1, "bicom:0004019108us" ); // ICAM_ACTDET_GRADCONT 1
  Reload( "" );
}

// pictbutton:CTRL_WHITE_BALANCE:BW__MULTI:OnGuiAction
private void HK_858F0A5123E9CFC2066A32ACD7CF5531B0850B14__OnGuiAction()
{
  Save( CID );
  Reload( CID );
}

// PAGEDAT:CONF_VIDEO_INPUT_FORM:OnValuesReceived
private void HK_EF9D3F0C5D953A42356E1A1A4663FD3B0B9A4A7C__OnValuesReceived()
{
   string map = "";

   //set affected framerate values
   if ( !MultipleValue ( "CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS" ) )
   {
      // The first byte of CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS holds the count of format codes, and
      // the codes follow at indices 1..count. If the count is 0, no entry is added.
      for ( int i = 0; i < GetByte ("CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS", 0); ++i )
      {		//map is index 1... ends with CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS[0]
	 // Codes without a case are skipped silently and never appear in BaseFramerate.
	 switch ( GetByte ( "CONF_VIDEO_INPUT_FORMAT_EX_OPTIONS", i + 1 ) )
	 {
	 case ( 3 ): //MODE_NTSC_525_60_4_3
	    map += "|3=30 ips";
	    break;

	 case ( 7 ): //MODE_PAL_625_50_4_3
	    map += "|7=25 ips";
	    break;

	 case ( 8 ): //MODE_NTSC_525_60_16_9
	    map += "|8=30 ips";
	    break;

	 case ( 9 ):
	    map += "|9=50 ips";
	    break;

	 case ( 10 ): //MODE_NTSC_525_60_16_9
	    map += "|10=60 ips";
	    break;

	 case ( 11 ): //MODE_PAL_625_50_16_9
	    map += "|11=25 ips";
	    break;

	 case ( 12 ):
	    map += "|12=30 ips";
	    break;
	 
	 case ( 13 ):
	    map += "|13=12 ips";
	    break;
     
     case ( 14 ): //MODE_PAL_625_50_16_9
	    map += "|14=25 ips";
	    break;
    
     case ( 15 ):
	    map += "|15=30 ips";
	    break;
     }
      }

      // TrimStart drops the leading "|" that every entry adds. When the count is 0 or no code
      // matched a case, the map stays empty and the list gets no entries.
      SetValueMap ( map.TrimStart( '|' ), "BaseFramerate" );

      if ( !MultipleValue ( "CONF_VIDEO_INPUT_FORMAT_EX" ) )
      {
         Set ( Get( "CONF_VIDEO_INPUT_FORMAT_EX", "Format" ), "BaseFramerate" );
      }
      else
      {
         SetMultipleValue( "BaseFramerate" );
      }
   }

   //checkboxset an- or ausschalten 
   if ( ConvertToBool( GetSysVal ( "$DevCap.Vout" ) ) )
   {
      // Output buttons are disabled if either value differs between devices.
      if ( MultipleValue ( "CONF_VIDEO_OUT_STANDARD" ) || MultipleValue ( "CONF_VIDEO_OUT_DISPLAY_FORMAT" ) )
      {
	 Enable ( false, "AnalogOutput" ); // disable the buttons
      } 
      else if ( ConvertToInt32 ( Get ( "CONF_VIDEO_OUT_STANDARD" ) ) == 255 )
      {
	 Set ( 255, "AnalogOutput" ); // switch radio button
      }
      else
      {
	 Set ( Get ( "CONF_VIDEO_OUT_DISPLAY_FORMAT" ), "AnalogOutput" ); // switch radio button
      }
   }
}

// radiodoublebutton:CONF_VIDEO_INPUT_FORM:VideoFormat:OnGuiAction
private void HK_3A9E53B83497E17EF890B8442F6B8678E4C540BD__OnGuiAction()
{
   // The format is saved immediately. Reloading the page rebuilds the frame rate map for the new
   // format.
   Enable( false, "$buttonset" );
   //set values
   SetByKey( Value, "Format", "CONF_VIDEO_INPUT_FORMAT_EX" );
   Save( "CONF_VIDEO_INPUT_FORMAT_EX" );
   Reload( "PAGE" );
}

// radiodoublebutton:CONF_VIDEO_INPUT_FORM:ANALOG_OUT:OnGuiAction
private void HK_141E56EEE54B3657777ED44BB82ADA7C4534E035__OnGuiAction()
{
   // Choosing 255 writes only the standard. Any other choice resets the standard to 0 and stores
   // the choice as display format.
   if ( ConvertToInt32 ( Value ) == 255 )
   {
      Set ( Value, "CONF_VIDEO_OUT_STANDARD" );
   }
   else
   {
      Set ( 0, "CONF_VIDEO_OUT_STANDARD" );
      Set ( Value, "CONF_VIDEO_OUT_DISPLAY_FORMAT" );
   }
   // Saving is disabled because the values are saved right away, and the page reload shows the
   // result.
   Enable ( false, "$buttonset" );
   Save ( "CONF_VIDEO_OUT_STANDARD", "CONF_VIDEO_OUT_DISPLAY_FORMAT" );
   Reload ( "PAGE" );
}

// checkboxset:CONF_VIDEO_INPUT_FORM:REG_LINS_ALL:OnGuiAction
private void HK_C482173AD42599312B5B2234645A828F574F07A9__OnGuiAction()
{
  // open lens wizard on browser
  ushort[] type_id_list = { 56, 58 };
  // Type IDs 56 and 58 get the lens wizard page. All others get the back focus page.
  if ( AllDeviceTypeIDsMatch( type_id_list ) )
  {
     OpenInBrowser( GetSysVal( "$device_http_url" ), "lenswizard.htm" );
  }
  else
  {
     OpenInBrowser( GetSysVal( "$device_http_url" ), "backfocus.htm" );
  }
}

// checkbutton:CONF_VIDEO_INPUT_FORM:Reg_Def:OnGuiAction
private void HK_37FD9A04149BA5485D7C193EEE6D10B93137EC65__OnGuiAction()
{
    DialogResult res = ShowDialog( "MessageBox",
                     tr( "Do you really want to reset all camera settings?" ),
                     tr( "Warning" ),
                     "YesNo",
                     "Warning" );
    // The reset command is only sent after an explicit "Yes".
    if ( res == DialogResult.Yes )
    {
       SendVal( true , "rcpp:093D0031n0", false );
    }
}    

// PAGEDAT:CONF_MPEG:OnValuesReceived
private void HK_61D4B354C20FDFC32907A05560696596CA3A59A3__OnValuesReceived() //Whenever Streaming Profile Dialog is displayed
{
  //activate the streaming profile setting of the device
  if ( !MultipleValue ( "ACTIVE_PROFILE_STREAM_1_VC" ) )
  {
    // The preset follows the active profile of stream 1 only when all devices agree. Otherwise it
    // shows as mixed.
    Set ( Get ( "ACTIVE_PROFILE_STREAM_1" ), "../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET" );
  }
  else  //no active profile is known -> no profile selected
  {
    SetMultipleValue ( "../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET" );
  }
}

// PAGEDAT:CONF_MPEG:OnSave
private void HK_26EDF402D155E894F95B02098DE5E98585F215A1__OnSave() //If Save is performed
{
  //re-evaluate the streaming encoder presets
  if ( ConvertToBool ( ExecMethod ( "../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT", "EncoderChanged" ) ) ) //ExecMethod returns session values
  {
    // If the encoder presets changed, the active profile values are not saved, so they are not
    // overwritten.
    SetChanged ( false, "ACTIVE_PROFILE_STREAM_1_VC", "ACTIVE_PROFILE_STREAM_2_VC" );  //don't touch those values
  }
}

//A file specific method
// SetControlValuesOnReceived
private void HK_AB75280E92A97112DB491141CD66FB895A1F4525__SetControlValuesOnReceived( string mpeg4namecollection, string streamctrl, string mpeg4curpar )
{
    //fill streaming profile listbox
    SetValueMap ( Get ( mpeg4namecollection, "viom_s1_value" ), streamctrl ); //get user viom and set as valuemap of streaming listbox

    //set streaming profile
    if ( !MultipleValue ( mpeg4curpar ) )
    {
      // Selecting the profile requires the value map set just above.
      Set ( Get ( mpeg4curpar ), streamctrl );  //select profile in streaming profile listbox
    }
    else
    {
      SetMultipleValue ( streamctrl ); //no profile is active on the device
    }
}    // end SetControlValuesOnReceived

//A file specific method
// SetControlValuesOnGuiAction
private void HK_762A87AF23AE091ABAE84E60114C0691D0C07DEC__SetControlValuesOnGuiAction( int actprofstream, string streamctrl, string mpeg4curpar )
{
    //query encoder and autoselect actual profile
    Set ( actprofstream, "../MPEG_4_ENCODER_PROFILE_CONF_AUTODETECT/MPEG4_ENCODER_PRESET" ); 

    //to activate save button
    Enable ( true, "$buttonset" ); 
    
    //save profile
    Set ( Get ( streamctrl ), mpeg4curpar ); //get current value of listbox, save to user's static database
    // The profile is marked changed so that the next save writes it.
    SetChanged ( true, mpeg4curpar ); 
}    // end SetControlValuesOnGuiAction

//A file specific method
// SetCoderVideoOperationModeValueMap
private void HK_74DC7A56EDD52320936B62CE7DA671B8F96F49F4__SetCoderVideoOperationModeValueMap( string scrcid )
{
    //set ValueMap
    if( MultipleBits( "APP_OPTION", -1, 7, 1 ) )
    {
        //H264 Modus not available
        SetValueMap( "1=MPEG-4 SH++", scrcid );
    }
    else if( BitSet( ConvertToInt32( GetByte( "APP_OPTION", -1 ) ), 7 ) ) // 7
    {
        //H264 Modus not available
        SetValueMap( "1=MPEG-4 SH++", scrcid );
    }
    else //not existing / not defined
    {
        //H264 Modus available
        SetValueMap( "1=MPEG-4 SH++|2=H.264", scrcid );
    }
}

// PAGEDAT:CONF_MPEG_S1:OnValuesReceived
private void HK_E84A1E40E5790F9983BEDA1256676CE7A88C751B__OnValuesReceived()
{
    ExecMethod( "",
        "SetControlValuesOnReceived", 
        "CONF_MPEG4_NAME__COLLECTION",
        "ACTIVE_PROFILE_STREAM_1",
        "ACTIVE_PROFILE_STREAM_1_VC");
}

// PAGEDAT:CONF_MPEG_S1:OnGuiAction
private void HK_7A0A4D6F4DC29F2D41E3E77F515F8BDDD955BBE0__OnGuiAction()
{
    ExecMethod( "",
        "SetControlValuesOnGuiAction",
        GetInt( CID ),
        "ACTIVE_PROFILE_STREAM_1",
        "ACTIVE_PROFILE_STREAM_1_VC");
}

// PAGEDAT:CONF_MPEG_S1_CODER_SETTINGS:OnValuesReceived
private void HK_97519E9B616557C82765C671E38B1B7463B0D161__OnValuesReceived()
{
    ExecMethod( "",
        "SetCoderVideoOperationModeValueMap",
        "CTRL_CODER_VIDEO_OPERATION_MODE_S1" );
    
    // The coder mode mirrors the value of CID, or shows as mixed.
    if ( MultipleValue( CID ) )
    {
        SetMultipleValue( "CTRL_CODER_VIDEO_OPERATION_MODE_S1" );
    }
    else
    {
        Set( Value, "CTRL_CODER_VIDEO_OPERATION_MODE_S1" );
    }
}

// PAGEDAT:CONF_MPEG_S1_CODER_SETTINGS:OnGuiAction
private void HK_885965E6ED6F9B0DB4664F6D54B765E236736CBB__OnGuiAction()
{
    // The change is moved from CID to CODER_VIDEO_OPERATION_MODE_S1, so only that value is saved.
    SetChanged( false, CID );
    Set( Value, "CODER_VIDEO_OPERATION_MODE_S1" );
    SetChanged( true, "CODER_VIDEO_OPERATION_MODE_S1" );
    Enable( true, "$buttonset" );
}

// PAGEDAT:CONF_MPEG_S2:OnValuesReceived
private void HK_C7E3164BB12DAE67302A8009F7AB80A95C2EF374__OnValuesReceived()
{
    // Stream 2 runs the shared helpers with its own value names, through the relative path.
    ExecMethod( "../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT",
        "SetControlValuesOnReceived",
        "CONF_MPEG4_NAME__COLLECTION",
        "ACTIVE_PROFILE_STREAM_2",
        "ACTIVE_PROFILE_STREAM_2_VC");
}

// PAGEDAT:CONF_MPEG_S2:OnGuiAction
private void HK_BDC333584B2F5E9D89CAB03BAAF1A8AC0E770074__OnGuiAction()
{
    ExecMethod( "../MPEG_4_ENCODER_PROFILE_SEL_AUTODETECT",
        "SetControlValuesOnGuiAction",
        GetInt( CID ),
        "ACTIVE_PROFILE_STREAM_2",
        "ACTIVE_PROFILE_STREAM_2_VC");
}

#endregion
// hk: Start of section for user editable controls when running WinControl under Visual Studio.
    }   // end ConfigXmlLib
} // end namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
