/*
 * Event handlers for a partial config class covering image settings, audio, sector blanking and
 * user access. OnValuesReceived handlers run when values arrive: they turn them into control state
 * such as enabled flags, option maps, ranges and read-only attributes. OnGuiAction handlers copy
 * the user's edit into the underlying key and mark that key as changed. Most of them also enable
 * "$buttonset", so the edit can then be applied. The one OnLoad handler sets starting states and
 * the sector-count choices before any values are shown.
 */
using System;
using Britetec.VidosLite.ConfigManager.Collections;
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib:ConfigXmlLibBase
	{
		private void HK_F97A94F74BBD061C5C75EF33D8906B8E5832F602__OnValuesReceived()
		{
			// Sharpness level is editable only while the mode is 0.
			if(Exists("Sharpness/Mode"))
			{
				Enable(GetInt("Sharpness/Mode")==0,"Sharpness/Level");    
			}
			if(Exists("Defog/Intelligent")&&Exists("Defog/Intensity")) {
				Enable(GetInt("Defog/Intelligent")!=2, "Defog/Intensity");
			}
			if(Exists("Defog/Mode")){
    			string tmp;
    			// Defog/Mode and Defog/Intelligent both take their option list from the same
    			// capability map entry. An empty map leaves the existing options in place.
    			tmp=GetValueMap("BiComDeviceCapabilities.Defog");
    			if(!string.IsNullOrEmpty(tmp)){
    				SetValueMap(tmp,"Defog/Mode" );
    			}
    		}
			if(Exists("Defog/Intelligent")){
    			string tmp;
    			tmp=GetValueMap("BiComDeviceCapabilities.Defog");
    			if(!string.IsNullOrEmpty(tmp)){
    				SetValueMap(tmp,"Defog/Intelligent" );
    			}
    		}
			if(Exists("Sharpness/Level"))
			{
				// The level range comes from the device capabilities. A null result leaves the
				// current range untouched.
				RangeInt minMax = GetMinMax("BiComDeviceCapabilities.Sharpness/Level");
				if (minMax != null)
				{
					SetByKey(
					    minMax,
					    "range",
					    "Sharpness/Level" );
				}
			}
			
			// When FwVersionBE(1632) holds, the stabilization choices come from the capability
			// map, and the control is hidden if that map is empty. Otherwise the choices are
			// picked from fixed lists by device type and variant IDs.
			if(FwVersionBE(1632))
	        {
			   string tmp;
			   tmp=GetValueMap("BiComDeviceCapabilities.StabilizationMode");
	           if (!string.IsNullOrEmpty(tmp))
	           {
	               SetValueMap(tmp, "Stabilization");
	           }
	           else
	           {
				   Visible(false,"Stabilization");
			  }
			}else{
	           // Three options including Auto are offered only when the type IDs and the variant
	           // IDs both match. The second branch checks type IDs alone.
	           if (AllDeviceTypeIDsMatch(
	               68, 69, 150, 153)
	               &&
	               AllDeviceVariantIDsMatch(
	                   8, 9,
	                   12, 13))
	           {
	               SetValueMap(tr("0=Off|1=On|2=Auto"), "Stabilization");
	           }
	           else if (AllDeviceTypeIDsMatch(
	               67, 70, 71, 72))
	           {
	               SetValueMap(tr("0=Off|1=On"), "Stabilization");
	           }
	           else
	           {
	               Visible(false, "Stabilization");
	           }
			}
			// This is the last Enable call on Defog/Intensity in this method. It enables intensity
			// for any Intelligent value other than 0.
			if(Exists("Defog/Intelligent")&&Exists("Defog/Intensity")) {
				Enable(GetInt("Defog/Intelligent")!=0, "Defog/Intensity");
			}
		}
		
		private void HK_C787EEA73C8C1F86259864C12572DBD12D43EEB8__OnValuesReceived()
		{
			int mode;
			if(Exists("NoiseReduction/Mode"))
			{
				// The two firmware branches use different numbers for On: 2 in the newer map and 1
				// in the older one.
				if (FwVersionBE(1904))
					SetValueMap("2=On|0=Off|3=Auto", "NoiseReduction/Mode");
				else
					SetValueMap("1=On|0=Off", "NoiseReduction/Mode");
				
				if (Exists("NoiseReduction/Level"))
				{
					mode = GetInt("NoiseReduction/Mode");
					// Accepting mode 1 or 2 covers On under either map. For example, Auto (3) or
					// Off (0) disables the level.
					Enable(((mode == 1) || (mode == 2)), "NoiseReduction/Level");
								
				}
				
				if(Exists("NoiseReduction/Level-2D"))
				{
					// Devices with separate 2D/3D levels hand off to the named method, which
					// applies the same 1-or-2 rule to both controls.
					ExecMethod("EnableXDNoiseReductionLevelControls");
				}
			}
		}
		
		private void HK_50E69117D11B51320392307059A05D3E142EC352__EnableXDNoiseReductionLevelControls()
		{
			int mode;
			mode = GetInt("NoiseReduction/Mode");
			// Modes 1 and 2 enable both level controls. Any other mode, including 3 (Auto),
			// disables them.
			switch(mode)
			{
				case 1:
					Enable(true, "NoiseReduction/Level-2D", "NoiseReduction/Level-3D");
					break;
				case 2:
					Enable(true, "NoiseReduction/Level-2D", "NoiseReduction/Level-3D");
					break;
				default:
					Enable(false, "NoiseReduction/Level-2D", "NoiseReduction/Level-3D");
					break;
			}
		}
		
		private void HK_4C225412D2BA76875F90656F0ACFB53D02EE1A5D__OnValuesReceived()
		{
			if(Exists("OperationRange")) {
				// The operation range list is copied from the OperationalZoomRange map.
				SetValueMap( GetValueMap("OperationalZoomRange"), "OperationRange");
			}
		}
		
		private void HK_59B4FCC8BADD6D5E8C34503B5FF6D972479A0498__OnValuesReceived()
		{
			// Each audio input is handled only when its system flag is set. Its max is applied
			// only when the device reports a single value. The level shows either that single
			// value or the multiple-value state.
			if(GetSysValBool("$audioinput1")){
				if(!MultipleValue("CONF_AUDIO_INPUT_MAX_1")){
					var value=Get("CONF_AUDIO_INPUT_MAX_1");
					SetMax(value,"InputLevel/1");
				}
				if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_1"))
				{
					Set(Get("CONF_AUDIO_INPUT_LEVEL_1"), "InputLevel/1");
				}
				else
				{
					SetMultipleValue("InputLevel/1");
				}
			}
			
			if(GetSysValBool("$audioinput2")){
				if(!MultipleValue("CONF_AUDIO_INPUT_MAX_2")){
					var value=Get("CONF_AUDIO_INPUT_MAX_2");
					SetMax(value,"InputLevel/2");
				}
				if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_2"))
				{
					Set(Get("CONF_AUDIO_INPUT_LEVEL_2"), "InputLevel/2");
				}
				else
				{
					SetMultipleValue("InputLevel/2");
				}
			}
			if(GetSysValBool("$audioinput3")){
				if(!MultipleValue("CONF_AUDIO_INPUT_MAX_3")){
					var value=Get("CONF_AUDIO_INPUT_MAX_3");
					SetMax(value,"InputLevel/3");
				}
				if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_3"))
				{
					Set(Get("CONF_AUDIO_INPUT_LEVEL_3"), "InputLevel/3");
				}
				else
				{
					SetMultipleValue("InputLevel/3");
				}
			}
			if(GetSysValBool("$audioinput4")){
				if(!MultipleValue("CONF_AUDIO_INPUT_MAX_4")){
					var value=Get("CONF_AUDIO_INPUT_MAX_4");
					SetMax(value,"InputLevel/4");
				}
				if (!MultipleValue("CONF_AUDIO_INPUT_LEVEL_4"))
				{
					Set(Get("CONF_AUDIO_INPUT_LEVEL_4"), "InputLevel/4");
				}
				else
				{
					SetMultipleValue("InputLevel/4");
				}
			}
			// The output uses one max key but takes its level from the _N1 key.
			if(GetSysValBool("$audiooutput1")){
				if(!MultipleValue("CONF_AUDIO_OUTPUT_MAX")){
					var value=Get("CONF_AUDIO_OUTPUT_MAX");
					SetMax(value,"OutputLevel");
				}
				if (!MultipleValue("CONF_AUDIO_OUTPUT_LEVEL_N1"))
				{
					Set(Get("CONF_AUDIO_OUTPUT_LEVEL_N1"), "OutputLevel");
				}
				else
				{
					SetMultipleValue("OutputLevel");
				}
			}
			
		}
		
		private void HK_12C3EDADFB93465D9735168ED1AE357488B97B33__OnGuiAction()
		{
			// The edit is copied into the CONF key, and only that key is marked changed. Clearing
			// CID's own changed flag means the control itself is not counted as a change.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL_1");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL_1");
			
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_DDC57D363DCD8FF1AE4A02B7797EB4DCF95677A4__OnGuiAction()
		{
			// Same copy-and-mark pattern as input 1, for input 2.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL_2");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL_2");
			
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_E4A3547A78E6CB1767BE4C8B113C0B7F5B9501D4__OnGuiAction()
		{
			// Same pattern, for input 3.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL_3");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL_3");
			
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_8B723C8068AACF8C58E8FE4144BF7C695F3FEE1F__OnGuiAction()
		{
			// Same pattern, for input 4.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL_4");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL_4");
			
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_660C70B60482150B33F32606C8267D97CFDA3A81__OnGuiAction()
		{
			// Same pattern, for the output level key.
			Set(Value,"CONF_AUDIO_OUTPUT_LEVEL_N1");
			SetChanged(true,"CONF_AUDIO_OUTPUT_LEVEL_N1");
			
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_865BF93125876A88C827578623E6AFA9C4A779FF__OnValuesReceived()
		{	int format;
			// CID folds two device keys into one choice. Values 0 to 2 mirror the recording format
			// directly. Format 3 is split into choice 3 or 4 by the AAC bitrate.
			if(MultipleValue("CONF_AUDIO_REC_FORMAT"))	
			{
				SetMultipleValue(CID);
			}
			else
			{
				if(GetInt("CONF_AUDIO_REC_FORMAT")!=3)
				{
					Set(Get("CONF_AUDIO_REC_FORMAT"),CID);
				}
				else  /*handling the case where the value of "CONF_AUDIO_REC_FORMAT" is "3" - AAC-LD, where value of CID must be 3 or 4 accoriding to "CONF_AUDIO_AAC_BITRATE" attribute*/
				{
					format=0;
					if(MultipleValue("CONF_AUDIO_AAC_BITRATE"))
					{
						SetMultipleValue(CID);
					}
					else
					{
						// The split point is 64000. For example, a bitrate of 48000 gives choice 3
						// and 80000 gives choice 4, matching the bitrates that the GUI action
						// below writes.
						if(GetInt("CONF_AUDIO_AAC_BITRATE")<64000)
						{
							format=3;
						}
						else
						{
							format=4;
						}
						Set(format,CID);
					}
					
				}
			}
		}
		
		private void HK_35B3263577998474BA41558FB51F8DB523D8DE81__OnGuiAction()
		{
			// Worked example: choice 4 writes bitrate 80000 and format 3. Choice 3 writes bitrate
			// 48000 and, through the else branch below, format "3". Choices 0 to 2 leave the
			// bitrate untouched.
			if(ConvertToInt32(Value)<=2)
			{
				//do nothing, the value of CID is equal to one of the following: "CONF_AUDIO_REC_FORMAT 0 - PCM_8BIT_MONO", "CONF_AUDIO_REC_FORMAT - 1 PCM_16BIT_MONO", "CONF_AUDIO_REC_FORMAT - 2 PCM_16BIT_STEREO". 
			}
			else
			{
				//set "CONF_AUDIO_REC_FORMAT" and "CONF_AUDIO_AAC_BITRATE" according to the value of CID - it's either 3 (AAC-LD 48kbps) or 4 (AAC-LD 80kbps) //
				if(ConvertToInt32(Value)==3)
				{
					Set(48000,"CONF_AUDIO_AAC_BITRATE");
				}
				else
				{
					Set(80000,"CONF_AUDIO_AAC_BITRATE");
				}
			}
			if(ConvertToInt32(Value)>3)	//if CID is equal to (3 or 4) , value of "CONF_AUDIO_REC_FORMAT" attribute is set to 3. Otherwise , I'm simply setting it to CID's value
			{
				Set(3,"CONF_AUDIO_REC_FORMAT");
			}
			else
			{
				Set(Value,"CONF_AUDIO_REC_FORMAT");
			}
			
			// Both device keys are flagged together, even when only the format was written, so
			// they are handled as one change.
			SetChanged(true,"CONF_AUDIO_REC_FORMAT","CONF_AUDIO_AAC_BITRATE");
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		private void HK_EC175B36A4450B6BB2D3A535A50A82D8C8265064__OnGuiAction()
		{
			// Opens Settings.html relative to the URL held in "$masterurl_vjt7k".
			OpenInBrowser(GetSysVal("$masterurl_vjt7k"),"Settings.html");
		}
		
		private void HK_A8755270C23330F00AA6F0307E769C7BABFDFC8C__OnLoad()
		{
			// Both tour states start at "IDLE" each time this handler loads.
			Set("IDLE","STATE_TOUR_A");
			Set("IDLE","STATE_TOUR_B");
			if(Exists("NumberOfSectors"))
			{
				// Capability value 1 offers 4, 8, 12 or 16 sectors, and value 2 adds 6 and 9. Any
				// other value leaves the sector-count map as it was.
				switch(GetSysValInt("$DevCap.BiComDeviceCapabilities.ConfigurableNumberOfSectors"))
				{
					case 1: 
						SetValueMap("4=4|8=8|12=12|16=16","NumberOfSectors");
						break;
					case 2:
						SetValueMap("4=4|6=6|8=8|9=9|12=12|16=16","NumberOfSectors");
						break;
				}
			}
		}
		
		private void HK_770C2810EE45D871FBED3942C65D8C89FFE7D1EA__OnValuesReceived()
		{
			int numberOfSectors, i;
			string tmpNumStr;
			if (Exists("NumberOfSectors"))
			{
				numberOfSectors = GetInt("NumberOfSectors");
				// A count of zero or less changes nothing.
				if (numberOfSectors > 0)
				{
					// All sixteen slots are visited, and each index is written as one hex digit.
					// For example, i=10 gives "A", which addresses TITLEA and BLANKINGACTRL. With
					// 8 sectors, slots 0 to 7 are enabled and 8 to F are disabled. A count above
					// 16 enables all of them.
					for (i = 0; i < 0x10; i++)
					{
						tmpNumStr = String.Format("{0:X1}",i);
						Enable(
							(i < numberOfSectors),
							"TITLE" + tmpNumStr,
							"BLANKING" + tmpNumStr + "CTRL");
					}
				}
			}
		}
		
		private void HK_899573571B729C4AC11C8DE46A761EF80FFC9708__OnValuesReceived()
		{
			// Each sector has a pair of handlers. This one turns the device value into a checkbox
			// state, true only for exactly 1.
			Set(GetInt(CID) == 1, "BLANKING0CTRL");
		}
		
		private void HK_344986DFAA418DCDEB452C16091347EC99EBF38E__OnGuiAction()
		{
			// The reverse direction writes 1 or 0 back to the device key, marks it changed and
			// enables "$buttonset". The pairs for sectors 1 to F below repeat this with their own
			// keys.
			Set(GetBool(CID) ? 1 : 0, "BLANKING0");
			SetChanged(true, "BLANKING0");
			Enable(true, "$buttonset");
		}
		
		private void HK_3E85BCB2CE506663658327955CB59090D26AFE07__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING1CTRL");
		}
		
		private void HK_85D20E2613B7769D1B75D342BCF55EF555E62AD5__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING1");
			SetChanged(true, "BLANKING1");
			Enable(true, "$buttonset");
		}
		
		private void HK_2BEEE19125CBD171F4468BE8012B451E799DBE16__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING2CTRL");
		}
		
		private void HK_09D6FC5A309280E2D43B25A4DE073A4D0DA0F64A__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING2");
			SetChanged(true, "BLANKING2");
			Enable(true, "$buttonset");
		}
		
		private void HK_A36A7FCE86FBD9C111D04F339F81D85AD79EA4E1__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING3CTRL");
		}
		
		private void HK_7A032D752BEBFC90B446A436C296F7BD6E11EBDB__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING3");
			SetChanged(true, "BLANKING3");
			Enable(true, "$buttonset");
		}
		
		private void HK_9E25DC38A693D7167435052D13C853CBA2E03010__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING4CTRL");
		}
		
		private void HK_17EEF8351B5A70DE152E93C5739241A04B275C14__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING4");
			SetChanged(true, "BLANKING4");
			Enable(true, "$buttonset");
		}
		
		private void HK_57177034F0167D22CBD0B6B1C505C8830A8E9E63__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING5CTRL");
		}
		
		private void HK_E7F1741B6D73926DD0A92060A233273661E1A7DC__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING5");
			SetChanged(true, "BLANKING5");
			Enable(true, "$buttonset");
		}
		
		private void HK_06D48C108FBDE8E8B080C55D67DBF88C876480FB__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING6CTRL");
		}
		
		private void HK_1FBBF03B2821C67456CA6D21AB7323DBC573D5AE__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING6");
			SetChanged(true, "BLANKING6");
			Enable(true, "$buttonset");
		}
		
		private void HK_0282F7DB0EAE56A49D8E4D4C2E8A6CF5CB36C3B4__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING7CTRL");
		}
		
		private void HK_94729B7C9434866D7D76967A39C403D9E8D11438__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING7");
			SetChanged(true, "BLANKING7");
			Enable(true, "$buttonset");
		}
		
		private void HK_F20C636974DE45EF3E04051BF517EBC2FAA8ADFB__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING8CTRL");
		}
		
		private void HK_A694DF1D643B6456F2418A3147EA4DBB64131A90__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING8");
			SetChanged(true, "BLANKING8");
			Enable(true, "$buttonset");
		}
		
		private void HK_F36098DDD838385EE18712575A13A3F15BD94E7F__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKING9CTRL");
		}
		
		private void HK_95DD32B434E465C3F7B4FCD136096FAC75151B42__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKING9");
			SetChanged(true, "BLANKING9");
			Enable(true, "$buttonset");
		}
		
		private void HK_8D1A109F3377727E66D7423A80E051673B3E0497__OnValuesReceived()
		{
			// From sector 10 on, the keys use the hex letter, matching the names built in the
			// sector loop.
			Set(GetInt(CID) == 1, "BLANKINGACTRL");
		}
		
		private void HK_7A4161919D14AE7A8D0D9BBF8FDA1BB8C04EF970__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGA");
			SetChanged(true, "BLANKINGA");
			Enable(true, "$buttonset");
		}
		
		private void HK_851D38990D924EB304415B98C1E1468A9ED870DB__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKINGBCTRL");
		}
		
		private void HK_2C785B1F484386E7A0CEE0DF63B3A6D6FB0BAF0C__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGB");
			SetChanged(true, "BLANKINGB");
			Enable(true, "$buttonset");
		}
		
		private void HK_20BD465D7A823E39ADB5F056FBD9F8C928D8C992__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKINGCCTRL");
		}
		
		private void HK_53640F3041AF18A0CE5A5B28932E394DFA91C4D0__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGC");
			SetChanged(true, "BLANKINGC");
			Enable(true, "$buttonset");
		}
		
		private void HK_0DC08FAACD3624F1D9D2DA3360395BA3C5BBAEB1__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKINGDCTRL");
		}
		
		private void HK_0494ACEC7131AC51FEDCA84F3394317217B28D18__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGD");
			SetChanged(true, "BLANKINGD");
			Enable(true, "$buttonset");
		}
		
		private void HK_C81CD7267F8DBA76ECF3DF0B61AB50EBBEA9BD41__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKINGECTRL");
		}
		
		private void HK_E6E4C2A607B1DAB2E0C441C8320B8815E4105E5D__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGE");
			SetChanged(true, "BLANKINGE");
			Enable(true, "$buttonset");
		}
		
		private void HK_1282EFD041619F862B8FA12CC881259B5400D4DF__OnValuesReceived()
		{
			Set(GetInt(CID) == 1, "BLANKINGFCTRL");
		}
		
		private void HK_28D45CA58835F47182973385982168983284E21F__OnGuiAction()
		{
			Set(GetBool(CID) ? 1 : 0, "BLANKINGF");
			SetChanged(true, "BLANKINGF");
			Enable(true, "$buttonset");
		}
		
		private void HK_57E5EADC19FB9BB677A518E556879556F2293971__OnValuesReceived()
		{	
			// Each user field is read-only unless every field before it holds one non-empty value.
			Enable(true, "User/1");
			int User1Length = Get("User/1").Length;
			// User/2 is locked when User/1 has multiple values or is empty.
			bool readOnlyUser2 =  MultipleValue("User/1") || User1Length ==0;
			SetAttribute(readOnlyUser2.ToString(), "readonly", "User/2");
			
			int User2Length = Get("User/2").Length;
			bool readOnlyUser3 = MultipleValue("User/2" )|| User2Length == 0;
			// User/3 is locked if either earlier condition holds. For example, with User/1 filled
			// and User/2 empty, User/2 stays editable and User/3 is locked.
			SetAttribute((readOnlyUser2 || readOnlyUser3).ToString(), "readonly", "User/3");
		}
		
		private void HK_A28083A54FC59D5A116556672BC31A4B521528D8__OnGuiAction()
		{
			// After a user edit, the ../Access entry's OnValuesReceived logic is run again so the
			// read-only chain can follow the new text.
			ExecMethod("../Access","OnValuesReceived");
			Enable(true,"$buttonset");
			
			// Device access is disabled only where that entry exists.
			if( Exists("../DeviceAccess/DeviceAccess" )){
				Enable(false,"../DeviceAccess/DeviceAccess");
			}
			
		}
		
		private void HK_19F182DC3C718600E7A087F5809822D934C8F917__OnGuiAction()
		{
			// Same refresh as above, without touching device access.
			ExecMethod("../Access","OnValuesReceived");
			Enable(true,"$buttonset");
		}
	}
}
