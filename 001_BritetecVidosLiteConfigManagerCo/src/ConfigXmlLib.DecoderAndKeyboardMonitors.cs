/*
 * Handlers tied to configuration GUI controls. They copy device parameter values into controls
 * when values arrive, and write control edits back into those parameters. They also enable or
 * disable controls that depend on other values. When MultipleValue reports differing values across
 * a selection, the affected controls get a multiple-value marker instead. The keyboard-monitor
 * handlers forward to shared DeviceChanged and LineChanged routines, reached by ExecMethod on
 * "../IP_MATRIX_MONITORS_1_1". Those routines set the line control from the device's video output
 * count, then set the quadrant control from the line.
 */
using System.Windows.Forms;
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib; 


namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	public partial class ConfigXmlLib: ConfigXmlLibBase
	{

		#region Hidden functions


		////////////////////////////////////////////////////////////////////////////////
		//
		//
		// This file implements common Xml functions for applications
		// which use ConfigManager.Xml configuration file
		//
		
		
		
		
		void HK_D88793BE0171533AB8BD8546F1233E2345F692AA__OnValuesReceived()
		{
			// Level stays editable only while Enabled reads exactly 1; 0 or any other value
			// disables it.
			Enable(GetInt("NoiseReduction/Enabled")==1,"NoiseReduction/Level");
		}

		void HK_D3218FD4900185C094C5E0997AFCDBCA0FBA5FD8__OnGuiAction()
		{
			// This applies the same rule on a GUI change, reading the toggled control's own value
			// through CID.
			Enable(GetInt(CID)==1,"NoiseReduction/Level");
		}

		void HK_2553BAA08FBB0C7490B6398CB8D1C4FFC86E8282__OnValuesReceived()
		{
			// One Mode control combines two parameters. BANDING_MODE 0 shows MAINS_FREQUENCY, and
			// any other banding mode shows 2. Example: BANDING_MODE=0 and MAINS_FREQUENCY=1 give
			// Mode 1; BANDING_MODE=1 gives Mode 2. Differing values in either parameter give the
			// multiple marker.
			if (MultipleValue("BANDING_MODE")) {
				SetMultipleValue("FrequencyCompensation/Mode");
			}
			else {
				if (GetInt("BANDING_MODE")==0) {
					if (MultipleValue("MAINS_FREQUENCY")) {
						SetMultipleValue("FrequencyCompensation/Mode");
					}
					else {
						Set(Get("MAINS_FREQUENCY"),"FrequencyCompensation/Mode");
					}
				}	
				else {
					Set(2, "FrequencyCompensation/Mode");
				}
			}		
		}

		void HK_86EB470026C46313EE329893051E7D46197F637D__OnGuiAction()
		{
			// This is the inverse mapping. Mode 2 sets BANDING_MODE 1 and leaves MAINS_FREQUENCY
			// untouched. Any other value sets BANDING_MODE 0 and copies that value into
			// MAINS_FREQUENCY, so choosing 0 yields BANDING_MODE 0 and MAINS_FREQUENCY 0.
			if (ConvertToInt32(Value) == 2) {
				Set(1,"BANDING_MODE");
			}
			else {
				Set(0,"BANDING_MODE");				
				Set(Value,"MAINS_FREQUENCY");
			}

			// Save comes before Reload, so the reload runs after both parameters have been
			// written.
			Save("BANDING_MODE","MAINS_FREQUENCY");
			
			Reload("");

		}

		void HK_18096DFCC36705EB788FAE6A24D3A9A53652C36E__OnValuesReceived()
		{
            // The value map from the collection entry is installed first. The control is then set
            // to its current ENCODER_PRESET value, so that value is applied against the new map.
            SetValueMap(Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_kp_value"), "ENCODER_PRESET");
			Set(Get("ENCODER_PRESET"), "ENCODER_PRESET");
		}

		void HK_B1A7CA5E4D336F3E2C3B3E57CAEBA573C94A9673__OnGuiAction()
		{
			// This writes true to CONF_MPEG4_DEFAULTS and saves only that parameter at once,
			// without going through the button set.
			Set(true,"CONF_MPEG4_DEFAULTS");	
			Save("CONF_MPEG4_DEFAULTS");
		}





		void HK_EE61ED39D9669A798D0E982EC311E90204E4FD8A__OnValuesReceived()
		{
			// Each level control receives its maximum before its value, so the value is set
			// against the current limit. Input 1 is filled unconditionally, while input 2 and
			// output are filled only when their controls exist.
			SetMax(Get("CONF_AUDIO_INPUT_MAX"),"InputLevel/1");
			if (MultipleValue("CONF_AUDIO_INPUT_LEVEL")) {
				SetMultipleValue("InputLevel/1");
			}
			else {
				Set(Get("CONF_AUDIO_INPUT_LEVEL"),"InputLevel/1");
			}
			if (Exists("InputLevel/2")) {
				SetMax(Get("CONF_AUDIO_INPUT_MAX"),"InputLevel/2");
				if (MultipleValue("CONF_AUDIO_INPUT_LEVEL_2")) {
					SetMultipleValue("InputLevel/2");
				}
				else {
					Set(Get("CONF_AUDIO_INPUT_LEVEL_2"),"InputLevel/2");
				}
			}

			if (Exists("OutputLevel")) {
				SetMax(Get("CONF_AUDIO_OUTPUT_MAX"),"OutputLevel");
				if (MultipleValue("CONF_AUDIO_OUTPUT_LEVEL")) {
					SetMultipleValue("OutputLevel");
				}
				else {
					Set(Get("CONF_AUDIO_OUTPUT_LEVEL"),"OutputLevel");
				}			
			}

		}

		void HK_B04D9FD6EC18ABDD82391913A354FAB1ACFEFF9A__OnGuiAction()
		{
			// The slider value goes into the parameter, and the changed flag moves from the slider
			// (CID) to the parameter, so the edit is tracked on the parameter rather than on the
			// control.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL");
			SetChanged(false,CID);

			Enable(true,"$buttonset");
		}

		void HK_7FF422A6E836234E4DE0F0E1BDC360064BFECE8D__OnGuiAction()
		{
			// This follows the same pattern as the first input level, for the second input.
			Set(Value,"CONF_AUDIO_INPUT_LEVEL_2");
			SetChanged(true,"CONF_AUDIO_INPUT_LEVEL_2");
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}

		void HK_5192A13B8E055BE71CD6613FEA5D9C480F78ABFA__OnGuiAction()
		{
			// This follows the same pattern, for the output level.
			Set(Value,"CONF_AUDIO_OUTPUT_LEVEL");
			SetChanged(true,"CONF_AUDIO_OUTPUT_LEVEL");
			SetChanged(false,CID);
			Enable(true,"$buttonset");
		}
		
		void HK_39F6ABA2DFC7A1FC4A8F8C5D70DC444EDE986096__OnGuiAction()
		{
			// This reruns OnValuesReceived on ../Access, then disables the device user and
			// password controls if they exist.
			ExecMethod("../Access","OnValuesReceived");
			Enable(true,"$buttonset");
			if (Exists("../DeviceAccess/User")) {
				Enable(false,"../DeviceAccess/User");
			}
			if (Exists("../DeviceAccess/Password")) {
				Enable(false,"../DeviceAccess/Password");
			}
		}

		void HK_78C535C8DDD2E330D43D30FACE8E5E91787C02ED__OnValuesReceived()
		{
			// CONF_DEC_SHOW_FREEZE drives both controls: 0 means off, and nonzero means on, with
			// that number as the sensitivity. With multiple values, both controls are marked and
			// Enable is left enabled so one value can be chosen for all.
			if (MultipleValue("CONF_DEC_SHOW_FREEZE")) {
				SetMultipleValue("Enable","Sensitivity");
				
				Enable(true,"Enable");
			}
			else {
				// Example: a value of 3 gives Enable 1 with Sensitivity 3 editable; a value of 0
				// gives Enable 0 with Sensitivity 0 disabled.
				if (ConvertToInt32(Get("CONF_DEC_SHOW_FREEZE"))==0) {
					Set(0,"Enable");
					Enable(false,"Sensitivity");
				}
				else {
					Set(1,"Enable");
					Enable(true,"Sensitivity");
				}
				Set(Get("CONF_DEC_SHOW_FREEZE"),"Sensitivity");
			}
			
		}

		void HK_F00A69D276C88A72DB0FB61B260FD7268BE98963__OnSave()
		{
			// Writing back is skipped while Enable is multi-valued. Otherwise Sensitivity is
			// stored as the parameter, and the changed flags move off both controls onto
			// CONF_DEC_SHOW_FREEZE. Because a disabled Enable leaves Sensitivity at 0, saving then
			// stores 0, meaning off.
			if (!MultipleValue("Enable")) {
				Set(Get("Sensitivity"),"CONF_DEC_SHOW_FREEZE");
				SetChanged(true,"CONF_DEC_SHOW_FREEZE");
				SetChanged(false,"Enable");
				SetChanged(false,"Sensitivity");		
			}
		}

		void HK_5B8609E9651A6FC9E56AFC2DA4D6917101DC0211__OnGuiAction()
		{
			// Toggling Enable resets Sensitivity to 0 when off or 1 when on, keeping the 0-off,
			// nonzero-on encoding that OnValuesReceived and OnSave rely on.
			if (ConvertToInt32(Get("Enable"))==0) {
				Enable(false,"Sensitivity");
				Set(0,"Sensitivity");
			}
			else {
				Enable(true,"Sensitivity");
				Set(1,"Sensitivity");
			}
			SetChanged(true,"Sensitivity");
			Enable(true,"$buttonset");
		}



		void HK_C1437E7A03A96AFC11830EEEBB8A0A98652427CC__OnGuiAction()
		{
			// ShowDialog's result is cast to DialogResult, and the device is reset only on Yes; No
			// leaves the settings pending until a later reset.
			DialogResult answer = (DialogResult)ShowDialog("MessageBox",tr("Settings will be done after device reset. Reset device now?"),tr("Warning"),"YesNo","Warning");
			if (answer == DialogResult.Yes) {
				ResetDevice(0);
			}				
		}


		void HK_63C8573EE7F2EB1605FED2AB10F257042EB172E9__OnGuiAction()
		{
			ShowDialog("ShowUploadImageDialog",tr("Decoder Logo File Upload"),"logo.jpg");		
		}

		void HK_3EBD96F881605C69B924F8F85FD32B768A522A6E__OnGuiAction()
		{
			ShowDialog("ShowUploadImageDialog",tr("Decoder Video Loss Logo File Upload"),"NoCamLogo.jpg");	
		}
		
		void HK_4D80C4F13C16E2BA2F55AF1C7B8304ECB84507E9__OnLoad()
		{
			// This enables the Coder control of monitors 1 through 10; the loop number is
			// concatenated into the name, e.g. "cm:CONF_KBD_CONFIG_MONITOR3:Coder".
			for (int i=1; i <= 10; i++) {
				Enable(true,"cm:CONF_KBD_CONFIG_MONITOR"+i+":Coder");
			}
		}
		
		void HK_2729FA59AD133D08DF1A68C30A42C7DE8F065AE9__DeviceChanged(string url,string structCtrl,string lineCtrl,string quadrantCtrl,bool setChanged)
		{
			switch (ConvertToInt32(GetDevVal(url,"videooutputcount")))
			{
				case 1:
					Set(1,lineCtrl);
					if (!setChanged) {
						SetChanged(false,lineCtrl);
					}
					Enable(false,lineCtrl);
				break;
				case 4:
					Enable(true,lineCtrl);
				break;
			}
			// LineChanged then updates the quadrant for whatever line is now set. When setChanged
			// is false, $buttonset is disabled afterwards.
			ExecMethod(CID,"LineChanged",structCtrl,lineCtrl,quadrantCtrl,setChanged);
			
			if (!setChanged) {
				Enable(false,"$buttonset");
			}
		}

		void HK_EAD47777EED18ED1830040F2237724158611908B__LineChanged(string structCtrl,string lineCtrl,string quadrantCtrl,bool setChanged)
		{
			// The quadrant field name is the text after the last colon:
			// "cm:CONF_KBD_CONFIG_MONITOR1:Coder" gives "Coder". If extracting it throws, the
			// handler returns without touching the quadrant.
			int line = ConvertToInt32(Get(lineCtrl));
			string quadrant = "";			
			try {
				quadrant = quadrantCtrl.Substring(quadrantCtrl.LastIndexOf(":")+1);
			}
			catch {
				return;
			}
			switch (line) {
				case 2:
				case 4:
					Enable(false,quadrantCtrl);
					Set(1,quadrantCtrl);
				break;
				case 1:
				case 3:
					Enable(true,quadrantCtrl);
					Set(Get(structCtrl,quadrant),quadrantCtrl);
					break;
			}
			
			// Without setChanged, the quadrant value written above is not flagged as a change.
			if (!setChanged) {
				SetChanged(false,quadrantCtrl);
			}
		}

		void HK_537EB6028A09729F10D400C27076F6BB311195B6__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR1","cm:CONF_KBD_CONFIG_MONITOR1:Line","cm:CONF_KBD_CONFIG_MONITOR1:Coder",false);
			}
		}

		void HK_CD172B2EE9E068A46AFC1033269B0F4C0DF688A2__OnGuiAction()
		{
			// Picking a device in the GUI passes true, so forced line and quadrant values remain
			// flagged as changes and $buttonset is not disabled.
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR1","cm:CONF_KBD_CONFIG_MONITOR1:Line","cm:CONF_KBD_CONFIG_MONITOR1:Coder",true);
		}

		void HK_F8B2AAA483D147C3D7B32ABAEDF39D13F81AECA4__OnGuiAction()
		{
			// CID is passed as the line control, since the line control itself triggered this
			// handler.
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR1",CID,"cm:CONF_KBD_CONFIG_MONITOR1:Coder");
		}

		/// <summary>
		/// These are the monitor 2 counterparts, passing monitor 2's parameter name and Line and
		/// Coder controls.
		/// </summary>
		void HK_117FB4BEBB5B012501E8A97FF451F3A4341381C2__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR2","cm:CONF_KBD_CONFIG_MONITOR2:Line","cm:CONF_KBD_CONFIG_MONITOR2:Coder",false);
			}
		}

		void HK_771F25D00E3D9ABB9D4DFB2398E3D8E84AC33278__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR2","cm:CONF_KBD_CONFIG_MONITOR2:Line","cm:CONF_KBD_CONFIG_MONITOR2:Coder",true);
		}

		void HK_5843F155C4EBC90B3669CC50D0AF29EDC73D6BBC__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR2",CID,"cm:CONF_KBD_CONFIG_MONITOR2:Coder");
		}

		/// <summary>
		/// These are the monitor 3 counterparts.
		/// </summary>
		void HK_5F951A0AE5D3C86167F4B883A3FF2FCA89EFFAE0__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR3","cm:CONF_KBD_CONFIG_MONITOR3:Line","cm:CONF_KBD_CONFIG_MONITOR3:Coder",false);
			}
		}

		void HK_65A9AFE5DA0F27DF3B6C1F361937BD4AC6E0F0DD__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR3","cm:CONF_KBD_CONFIG_MONITOR3:Line","cm:CONF_KBD_CONFIG_MONITOR3:Coder",true);
		}

		void HK_9918C719B812A1D4D9BD7183C70A25BA1F2E335C__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR3",CID,"cm:CONF_KBD_CONFIG_MONITOR3:Coder");
		}

		/// <summary>
		/// These are the monitor 4 counterparts.
		/// </summary>
		void HK_904A5E0CC43B6227323EE6A7862AE16B101C66CE__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR4","cm:CONF_KBD_CONFIG_MONITOR4:Line","cm:CONF_KBD_CONFIG_MONITOR4:Coder",false);
			}
		}

		void HK_897A10E517A4ADA1ECD81663E10806D5126C3145__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR4","cm:CONF_KBD_CONFIG_MONITOR4:Line","cm:CONF_KBD_CONFIG_MONITOR4:Coder",true);
		}

		void HK_BC8E68BFBCB5FF4A7558C946E74C6D4A88A8FEED__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR4",CID,"cm:CONF_KBD_CONFIG_MONITOR4:Coder");
		}

		/// <summary>
		/// These are the monitor 5 counterparts.
		/// </summary>
		void HK_24B241F647A662AC182C65D860387E935005F695__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR5","cm:CONF_KBD_CONFIG_MONITOR5:Line","cm:CONF_KBD_CONFIG_MONITOR5:Coder",false);
			}
		}

		void HK_21F01B91AA822C787E845989029F7AC8E6F99378__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR5","cm:CONF_KBD_CONFIG_MONITOR5:Line","cm:CONF_KBD_CONFIG_MONITOR5:Coder",true);
		}

		void HK_0847ED471939ADEDDF443A5F101F606FEE984234__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR5",CID,"cm:CONF_KBD_CONFIG_MONITOR5:Coder");
		}

		/// <summary>
		/// These are the monitor 6 counterparts.
		/// </summary>
		void HK_CBE08B819C17F804755FC6689F6D36925AA019DA__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR6","cm:CONF_KBD_CONFIG_MONITOR6:Line","cm:CONF_KBD_CONFIG_MONITOR6:Coder",false);
			}
		}

		void HK_EEA0A64B7F338A3B190CC0B8539FE32F6F429894__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR6","cm:CONF_KBD_CONFIG_MONITOR6:Line","cm:CONF_KBD_CONFIG_MONITOR6:Coder",true);
		}

		void HK_1514665D721E5F0049DAB35E10B03FA6644DF694__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR6",CID,"cm:CONF_KBD_CONFIG_MONITOR6:Coder");
		}

		/// <summary>
		/// These are the monitor 7 counterparts.
		/// </summary>
		void HK_CD6DD0DED7FBFC3EBFA05BEF135356ECF8AB4A19__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR7","cm:CONF_KBD_CONFIG_MONITOR7:Line","cm:CONF_KBD_CONFIG_MONITOR7:Coder",false);
			}
		}

		void HK_4665FBF6CB2B0BB1DC5DCF1BE9A723B4EE702B7C__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR7","cm:CONF_KBD_CONFIG_MONITOR7:Line","cm:CONF_KBD_CONFIG_MONITOR7:Coder",true);
		}

		void HK_F88967E7FF2EFB624E79FE226A0ADD216F35E02F__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR7",CID,"cm:CONF_KBD_CONFIG_MONITOR7:Coder");
		}

		/// <summary>
		/// These are the monitor 8 counterparts.
		/// </summary>
		void HK_BE07092E051344DB86C45E5FBD7127D49E215FD6__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR8","cm:CONF_KBD_CONFIG_MONITOR8:Line","cm:CONF_KBD_CONFIG_MONITOR8:Coder",false);
			}
		}

		void HK_730B33C69C1509875BAB641CD77B6E1C3D21CB18__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR8","cm:CONF_KBD_CONFIG_MONITOR8:Line","cm:CONF_KBD_CONFIG_MONITOR8:Coder",true);
		}

		void HK_41B2A54A191F069F6B23F21B43F49C998F0E3619__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR8",CID,"cm:CONF_KBD_CONFIG_MONITOR8:Coder");
		}

		/// <summary>
		/// These are the monitor 9 counterparts.
		/// </summary>
		void HK_0994A1C57A7A67A283066586A91EF83BEEF2467E__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR9","cm:CONF_KBD_CONFIG_MONITOR9:Line","cm:CONF_KBD_CONFIG_MONITOR9:Coder",false);
			}
		}

		void HK_0FA8420E63FBE72128A38AD7D89D7D2E4A179620__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR9","cm:CONF_KBD_CONFIG_MONITOR9:Line","cm:CONF_KBD_CONFIG_MONITOR9:Coder",true);
		}

		void HK_5BD32D997DEAFFCAE7305779D28DD35D24A2C478__OnGuiAction()
		{
			ExecMethod("../IP_MATRIX_MONITORS_1_1","LineChanged","CONF_KBD_CONFIG_MONITOR9",CID,"cm:CONF_KBD_CONFIG_MONITOR9:Coder");
		}

		/// <summary>
		/// This is the monitor 10 counterpart for received values.
		/// </summary>
		void HK_180DE016FE5EF5691E368EB58836F263F710E227__OnValuesReceived()
		{
			if (MultipleValue(CID)) {
				return;
			}
			if (Value!="0.0.0.0")
			{
				ExecMethod("../IP_MATRIX_MONITORS_1_1","DeviceChanged",Value,"CONF_KBD_CONFIG_MONITOR10","cm:CONF_KBD_CONFIG_MONITOR10:Line","cm:CONF_KBD_CONFIG_MONITOR10:Coder",false);
			}
		}
		#endregion
	}
}
