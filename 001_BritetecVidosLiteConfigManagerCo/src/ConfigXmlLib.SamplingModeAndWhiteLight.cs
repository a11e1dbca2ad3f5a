/*
 * Event handlers for a device configuration page, called by the base class on GUI actions, on
 * load, when values arrive from the device and when values are saved. Device-side keys such as
 * CONF_VID_IN_SAMPLING_MODE (sub-keys SM, SR, ET and BF), CONF_ASPECT_RATIO and the CONF_AUDIO_*
 * family are unpacked into GUI controls on receipt. When the user edits a control, the handler
 * packs the value back into the key and either saves it at once or flags it as changed and enables
 * $buttonset. All state goes through the base class's Get/Set store, so handlers that read a
 * control must run after the handler that filled it. The sampling-mode helpers are reached by name
 * through ExecMethod, often on the "../Initialization" path.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
	using System;
	using System.CodeDom.Compiler;
	using Garnerex.DormeTra;
	using System.Windows.Forms;
	
	public partial class ConfigXmlLib: ConfigXmlLibBase
	{
		/// <summary>
		/// Each NO_WHITE_LIGHT7 to NO_WHITE_LIGHTF handler follows this pattern. The current
		/// control value is converted to a bool and stored as 1 or 0 in the matching key. The key
		/// is then flagged as changed and $buttonset is enabled.
		/// </summary>
		private void HK_3B27FDD540D334B518127BD41331EB0C4F7E1A87__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHT7");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHT7");
		    }
			// Set only stores the value. This call flags the key as changed, and enabling
			// $buttonset afterwards makes the button set usable for the pending edit.
			base.SetChanged(true, "NO_WHITE_LIGHT7");
			base.Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Same pattern as the handler above, for NO_WHITE_LIGHT8.
		/// </summary>
		private void HK_C4869EB13A33723C67EB790E544EDCA5826AC772__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHT8");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHT8");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHT8");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_489F595158B7912374A952F3A1655AA0508CCF4E__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHT9");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHT9");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHT9");
			base.Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Same pattern, for NO_WHITE_LIGHTA.
		/// </summary>
		private void HK_DA772B76A147D81F86C1685EF582BE2498EFA79C__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTA");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTA");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTA");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_1885EC29276C806751A58BDA303A634026BB42F5__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTB");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTB");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTB");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_700E013A766CCDD906C0C1B4D2693D0EA10D2E33__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTC");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTC");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTC");
			base.Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Same pattern, for NO_WHITE_LIGHTD.
		/// </summary>
		private void HK_1A8D7A304CA149AFF3DEA4F7D8262DEC49A0155E__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTD");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTD");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTD");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_202BAE6E0C896CFBA7EBEA740BCED41487992EC6__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTE");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTE");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTE");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_1091DBF1F620B18C5219610919B10836BFD30F60__OnGuiAction()
		{
			if(base.ConvertToBool(base.Value))
			{
			   base.Set((int) 1, "NO_WHITE_LIGHTF");
		    }
			else
			{
			   base.Set((int) 0, "NO_WHITE_LIGHTF");
		    }
			base.SetChanged(true, "NO_WHITE_LIGHTF");
			base.Enable(true, "$buttonset");
		}
		
		/// <summary>
		/// Writes 128 to all three picture keys and saves only those three at once, instead of
		/// flagging them for a later save.
		/// </summary>
		private void HK_6B63CC177655D00C2A6B7CF964A3C37B47A33BC7__OnGuiAction()
		{
			base.Set((int) 128, "Brightness", "Contrast", "Saturation");
			base.Save("Brightness", "Contrast", "Saturation");
		}
		
		private void HK_F3188E010930270F626D654B07DDF84CC62C699E__OnValuesReceived()
		{
			// Both gains are enabled only when Mode is a single value equal to 5; a multiple value
			// disables them. GGain is not touched here, unlike in the white-balance handler
			// further down.
			base.Enable(!base.MultipleValue("WhiteBalance/Mode") && base.GetInt("WhiteBalance/Mode") == (int) 5, "WhiteBalance/RGain", "WhiteBalance/BGain");
		}
		
		private void HK_17D3004ACBFE4A29AE23EFB41611D6951C82E5BE__OnValuesReceived()
		{
			// MaxGain is usable for any AGC value other than 0.
			base.Enable(!(base.GetInt("AGC") == (int) 0), "MaxGain");
		}
		
		private void HK_B3B07E4D4D8805978C13ECD2C584C1668F871A81__OnLoad()
		{
			// Each map entry has the form "raw=label" and entries are separated by "|". When
			// $g4ad_isntsc is true, a stored 60 shows as "1/60"; otherwise the entry 50 shows as
			// "1/50". The MaxExposure map changes along with it.
			if(base.ConvertToBool(base.GetSysVal("$g4ad_isntsc")))
			{
			   base.SetValueMap("1=60x|2=30x|4=15x|8=7.5|15=4x|30=2x|60=1/60|90=1/90|100=1/100|125=1/125|180=1/180|250=1/250|350=1/350|500=1/500|725=1/725|1000=1/1000|1500=1/1500|2000=1/2000|3000=1/3000|4000=1/4000|6000=1/6000|10000=1/10000", "ShutterTime");
			   base.SetValueMap("4=15x|8=7.5x|15=4x|30=2x", "MaxExposure");
		    }
			else
			{
			   base.SetValueMap("1=50x|2=25x|3=16.7x|6=8.3|12=4x|25=2x|50=1/50|75=1/75|100=1/100|120=1/120|150=1/150|215=1/215|300=1/300|425=1/425|600=1/600|1000=1/1000|1250=1/1250|1750=1/1750|2500=1/2500|3500=1/3500|6000=1/6000|10000=1/10000", "ShutterTime");
			   base.SetValueMap("3=16.7x|6=8.3x|12=4x|25=2x", "MaxExposure");
		    }
			// Repeats the AGC rule from the values-received handler, so MaxGain also gets its
			// enable state on load.
			base.Enable(!(base.GetInt("AGC") == (int) 0), "MaxGain");
		}
		
		private void HK_206EC8A5A6B96249DFE378CB92F7CF3AA31D076B__OnGuiAction()
		{
			// Saving and then reloading the same control makes it display what was actually
			// stored.
			base.Save(base.CID);
			base.Reload(base.CID);
		}
		
		private void HK_9A13CA20E6D5675BAFD6157266B43504F7B4AB27__OnGuiAction()
		{
			base.SendVal((int) 0, "bicom:0004050580us", false);
		}
		
		private void HK_B48D963792C572A292CF1FB62FA821429496656E__OnValuesSaved()
		{
			base.ResetDevice((int) 0);
		}
		
		private void HK_C8550CCDD3EACA78A709AFCB9BC78D2F5B5886DA__OnGuiAction()
		{
			base.SetChanged(false, base.CID);
			// The changed flag is cleared before asking. If the user answers No, nothing is left
			// pending, and the setting is saved only on Yes.
			System.Windows.Forms.DialogResult dialogResult= base.ShowDialog("MessageBox", base.tr("To change this setting the device must be rebooted. Do you want to change the setting and reboot the device now?"), base.tr("Warning"), "YesNo", "Warning");
			if(dialogResult == System.Windows.Forms.DialogResult.Yes)
			{
			   base.Save(base.CID);
		    }
		}
		
		private void HK_8FE1250316D463C04B3C8CB5E022EDB035986902__OnValuesReceived()
		{
			base.Enable(true, "../DeviceAccess/DeviceAccess");
		}
		
		private void HK_1F5D7008D20E5D15ECE4B579047C05110B64B304__OnValuesReceived()
		{
			// The firmware checks run from newest to oldest. At "00000107" or later the map offers
			// five ratios including 100=1:1, at "00000106" four, and below that only 4:3 and 16:9.
			if(base.IsFirmwareVersion(">=", "00000107"))
			{
			   base.SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4|100=1:1", "AspectRatio");
		    }
			else
			{
			   if(base.IsFirmwareVersion(">=", "00000106"))
			   {
			      base.SetValueMap("0=4:3|1=16:9|2=9:16|3=3:4", "AspectRatio");
		       }
			   else
			   {
			      base.SetValueMap("0=4:3|1=16:9", "AspectRatio");
		       }
		    }
			// When CONF_ASPECT_RATIO holds a single value, it is copied into the AspectRatio
			// control so that the control's map above can display it.
			if(base.MultipleValue("CONF_ASPECT_RATIO"))
			{
			   base.SetMultipleValue("CONF_ASPECT_RATIO");
		    }
			else
			{
			   base.Set(base.Get("CONF_ASPECT_RATIO"), "AspectRatio");
		    }
		}
		
		private void HK_72290006A36340756D32836CD23E705E0AD3BBAB__OnGuiAction()
		{
			base.Set(base.Value, "CONF_ASPECT_RATIO");
			base.SetChanged(true, "CONF_ASPECT_RATIO");
			// Only the backing key stays flagged; the control's own flag is cleared, so
			// CONF_ASPECT_RATIO is what is pending.
			base.SetChanged(false, base.CID);
			base.Enable(true, "$buttonset");
		}
		
		private void HK_44A1554CDF00E79C7525C4C1DA029290B1A09FAF__OnValuesReceived()
		{
			string[] sealingStatus= base.GetSealingStatus();
			// The status must be a two-element array: element 0 goes to Info and element 1 to
			// Icon. If it is null or has any other length, both controls are left as they were.
			if(!(sealingStatus == null || sealingStatus.Length != (int) 2))
			{
			   base.Set(sealingStatus[(int) 0], "Info");
			   base.Set(sealingStatus[(int) 1], "Icon");
		    }
		}
		
		private void HK_28B251EB0999A2A9042789432F56E831AA14F931__OnValuesReceived()
		{
			// The activation key field is blanked on every receipt, so no earlier entry remains.
			base.Set("", "ActivationKey");
		}
		
		private void HK_16A2914EF69A756A7C8B094A9D70A81CCFD81A64__OnGuiAction()
		{
			string installationCode= base.Get("InstallationCode");
			// Clipboard.SetText throws on a null or empty string, so an empty installation code is
			// skipped.
			if(!string.IsNullOrEmpty(installationCode))
			{
			   System.Windows.Forms.Clipboard.SetText(installationCode);
		    }
		}
		
		private void HK_4A567E61B973B5CE8E29C98E58FE656F458CA27A__OnValuesReceived()
		{
			// Splits the device's "; "-separated list onto separate lines. For example, "A; B"
			// becomes "A", CRLF, "B".
			base.Set(base.Get(base.CID).Replace("; ", "\r\n"), "InstalledLicenses");
		}
		
		private void HK_579DE555E1E3BC240A8290561A31AD2B58130DF4__OnValuesSavedCtrl(ConfigXmlLibBase.Status status)
		{
			// The message is shown whatever status is passed in.
			base.ShowResetDevicesMessage();
		}
		
		private void HK_C6568246B165BE64105633975FC0ECA0F40B6A74__OnGuiAction()
		{
			// Unlike the aspect-ratio handler, this one does not clear the control's own changed
			// flag.
			base.Set(base.Get(base.CID), "CONF_APP_OPTION_SET");
			base.SetChanged(true, "CONF_APP_OPTION_SET");
			base.Enable(true, "$buttonset");
		}
		
		private void HK_89319E8C6172038E7B1FEFD3901F4A32AA5428B8__OnValuesReceived()
		{
			// If the sampling key holds multiple values, only MainFrequency is marked multiple,
			// and the dependent helpers are not run.
			if(base.MultipleValue("CONF_VID_IN_SAMPLING_MODE"))
			{
			   base.SetMultipleValue("MainFrequency");
		    }
			else
			{
			   // SM 0 maps to ExposureMode 0, and any other SM maps to 1. In the same way, BF 0
			   // maps to Operation 0 and any nonzero BF (for example 60000) maps to 1.
			   switch(base.ConvertToInt32(base.Get("CONF_VID_IN_SAMPLING_MODE", "SM")))
			   {
			      case 0:
			      {
			         base.Set((int) 0, "ExposureMode");
			         break;
			      }
			      default:
			      {
			         base.Set((int) 1, "ExposureMode");
			         break;
			      }
			   }
			   base.Set(base.Get("CONF_VID_IN_SAMPLING_MODE", "SR"), "MainFrequency");
			   switch(base.ConvertToInt32(base.Get("CONF_VID_IN_SAMPLING_MODE", "BF")))
			   {
			      case 0:
			      {
			         base.Set((int) 0, "Operation");
			         break;
			      }
			      default:
			      {
			         base.Set((int) 1, "Operation");
			         break;
			      }
			   }
			   // These helpers read ExposureMode, Operation and MainFrequency. They must run after
			   // the Set calls above, or they would act on stale control values.
			   base.ExecMethod("OnSamplingModeChanged");
			   base.ExecMethod("SetShutterTimeCtrlValue");
			   base.ExecMethod("SetMainFrequencyInfo");
		    }
			// The tooltips are refreshed whether or not the sampling value was multiple.
			base.SetAttribute(base.GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
			base.SetAttribute(base.GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");
		}
		
		private void HK_0D940A230E8438C85CA8EB8A5E0C590D3BE8AEA9__SetMainFrequencyInfo()
		{
			if(base.MultipleValue("MainFrequency"))
			{
			   base.SetAttribute(base.tr("(Base ips = multiple)"), "msg", "BaseFramerate");
		    }
			else
			{
			   // Only 25000 yields "25". Every other single MainFrequency value, not just 30000,
			   // shows "30".
			   if(base.ConvertToInt32(base.Get("MainFrequency")) == (int) 25000)
			   {
			      base.SetAttribute(base.tr("(Base ips = 25)"), "msg", "BaseFramerate");
		       }
			   else
			   {
			      base.SetAttribute(base.tr("(Base ips = 30)"), "msg", "BaseFramerate");
		       }
		    }
		}
		
		private void HK_AE9A510DBC2C9EFA9D518601360522C96C39485B__OnSamplingModeChanged()
		{
			// ExposureMode 0 enables BaseFramerate and 1 enables ShutterTime. Any other value
			// leaves both enable states unchanged.
			switch(base.ConvertToInt32(base.Get("ExposureMode")))
			{
			   case 0:
			   {
			      base.Enable(true, "BaseFramerate");
			      base.Enable(false, "ShutterTime");
			      break;
			   }
			   case 1:
			   {
			      base.Enable(false, "BaseFramerate");
			      base.Enable(true, "ShutterTime");
			      break;
			   }
			}
		}
		
		private void HK_96B37EE057E14FC22ABC3E97C9FAF2F7809302EF__SetShutterTimeCtrlValue()
		{
			// If either input is multiple, ShutterTime is marked multiple, and neither the map nor
			// the ET value is applied.
			if(base.MultipleValue("Operation") || base.MultipleValue("MainFrequency"))
			{
			   base.SetMultipleValue("ShutterTime");
		    }
			else
			{
			   // With Operation 1, only four shutter values tied to the frequency are offered.
			   // Otherwise the full list is used, and the 25000 list adds 40000=1/25.
			   if(base.ConvertToInt32(base.Get("Operation")) == (int) 1)
			   {
			      if(base.ConvertToInt32(base.Get("MainFrequency")) == (int) 25000)
			      {
			         base.SetValueMap("10000=1/100|20000=1/50|30000=1/33|40000=1/25", "ShutterTime");
			     }
			      else
			      {
			         base.SetValueMap("8333=1/120|16667=1/60|25000=1/40|33333=1/30", "ShutterTime");
			     }
			  }
			   else
			   {
			      if(base.ConvertToInt32(base.Get("MainFrequency")) == (int) 25000)
			      {
			         base.SetValueMap("67=1/15000|133=1/7500|200=1/5000|400=1/2500|1000=1/1000|2000=1/500|4000=1/250|8333=1/120|10000=1/100|16667=1/60|20000=1/50|33333=1/30|40000=1/25", "ShutterTime");
			     }
			      else
			      {
			         base.SetValueMap("67=1/15000|133=1/7500|200=1/5000|400=1/2500|1000=1/1000|2000=1/500|4000=1/250|8333=1/120|10000=1/100|16667=1/60|20000=1/50|33333=1/30", "ShutterTime");
			     }
			  }
			   // ET is applied after the map is replaced, so the value is shown against the map
			   // that fits the current mode.
			   base.Set(base.Get("CONF_VID_IN_SAMPLING_MODE", "ET"), "ShutterTime");
		    }
		}
		
		private void HK_FD760EDFB281A1DF4DF6ACE8DCE70C9B1CF834D9__SaveSamplingRate()
		{
			// SM, SR and ET are written straight from their controls. BF is derived from Operation
			// and MainFrequency.
			base.SetByKey(base.Get("ExposureMode"), "SM", "CONF_VID_IN_SAMPLING_MODE");
			base.SetByKey(base.Get("MainFrequency"), "SR", "CONF_VID_IN_SAMPLING_MODE");
			base.SetByKey(base.Get("ShutterTime"), "ET", "CONF_VID_IN_SAMPLING_MODE");
			// With Operation 1, MainFrequency 30000 gives BF 60000, and a later receipt turns that
			// back into Operation 1. Any frequency other than 25000 or 30000 leaves BF unchanged,
			// and with Operation other than 1, BF becomes 0.
			if(base.ConvertToInt32(base.Get("Operation")) == (int) 1)
			{
			   switch(base.ConvertToInt32(base.Get("MainFrequency")))
			   {
			      case 25000:
			      {
			         base.SetByKey((int) 50000, "BF", "CONF_VID_IN_SAMPLING_MODE");
			         break;
			      }
			      case 30000:
			      {
			         base.SetByKey((int) 60000, "BF", "CONF_VID_IN_SAMPLING_MODE");
			         break;
			      }
			   }
			}
			else
			{
			   base.SetByKey((int) 0, "BF", "CONF_VID_IN_SAMPLING_MODE");
			}
			// The whole composite key is saved in one call after all four sub-keys are set.
			base.Save("CONF_VID_IN_SAMPLING_MODE");
		}
		
		private void HK_064E780E28D547D4F4B3982A993469B1E3CD4057__OnValuesSaved()
		{
			base.Reload("../Initialization");
		}
		
		/// <summary>
		/// With Operation 1, ET is moved to the first entry of the new frequency's short list
		/// (10000 for 25000, otherwise 8333), so the stored shutter fits the new map.
		/// </summary>
		private void HK_F80FCE970D3C4D5F7E2D90753EC627BA7737FFBF__OnGuiAction()
		{
			if(base.ConvertToInt32(base.Get("Operation")) == (int) 1)
			{
			   if(base.ConvertToInt32(base.Value) == (int) 25000)
			   {
			      base.SetByKey((int) 10000, "ET", "CONF_VID_IN_SAMPLING_MODE");
			  }
			   else
			   {
			      base.SetByKey((int) 8333, "ET", "CONF_VID_IN_SAMPLING_MODE");
			  }
			}
			// The refresh must run before the save. SaveSamplingRate writes ET from the
			// ShutterTime control, which the refresh has just set from ET.
			base.ExecMethod("../Initialization", "SetShutterTimeCtrlValue");
			base.ExecMethod("../Initialization", "SaveSamplingRate");
		}
		
		private void HK_8213073AEDC02B9D684516E1FF5C7ACF0122272F__OnGuiAction()
		{
			// Same refresh-then-save order as above, without adjusting ET.
			base.ExecMethod("../Initialization", "SetShutterTimeCtrlValue");
			base.ExecMethod("../Initialization", "SaveSamplingRate");
		}
		
		private void HK_F1F7A9C6A4F9C95DCFA6FFA34412D95BABC67180__OnGuiAction()
		{
			// The enable states are updated first, then the sampling key is written back.
			base.ExecMethod("../Initialization", "OnSamplingModeChanged");
			base.ExecMethod("../Initialization", "SaveSamplingRate");
		}
		
		private void HK_6ACBCFE93E6497AD1709058B15534457AF8C3E9A__OnGuiAction()
		{
			// $buttonset is disabled before the save, then the Initialization page is reloaded.
			base.Enable(false, "$buttonset");
			base.Save("BaseFramerate");
			base.Reload("../Initialization");
		}
		
		private void HK_40A2688F6638610EF5E81B73426EB4EEFEBDF7BB__OnGuiAction()
		{
			base.ExecMethod("../Initialization", "SaveSamplingRate");
		}
		
		private void HK_8FA7FAAA90D5874B527EAC428E3D8971C12D33D6__OnValuesReceived()
		{
			// Mode is read even when it is multiple, but in that case isMultiple alone decides the
			// result.
			bool isModeSet= base.GetInt("WhiteBalance/Mode") != (int) 0;
			bool isMultiple= base.MultipleValue("WhiteBalance/Mode");
			if(isMultiple)
			{
			   base.SetMultipleValue("WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
		    }
			// The gains are editable only for a single, nonzero Mode. A multiple Mode both marks
			// them multiple and disables them.
			base.Enable((isModeSet && !(isMultiple)), "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain");
		}
		
		private void HK_2D05D49CA4C7601954CB369E2A8CE75345A6FDA5__OnGuiAction()
		{
			// Two separate saves send Mode 2 and then Mode 1 in that order. Setting both before a
			// single save would store only the 1.
			base.Set((int) 2, "WhiteBalance/Mode");
			base.Save("WhiteBalance/Mode");
			base.Set((int) 1, "WhiteBalance/Mode");
			base.Save("WhiteBalance/Mode");
			base.Reload("");
		}
		
		private void HK_F0745450CD173323861177F4401F7DAB1CE8F1DE__OnGuiAction()
		{
			base.Set((int) 127, "Contrast", "Saturation", "Brightness");
			base.Set((int) 0, "WhiteBalance/Mode");
			// The three picture keys are saved, and the send goes directly to that address with
			// its third argument false. Everything is then reloaded.
			base.SendVal("7f7f7f", "rcpp:0AA90C30n1", false);
			base.Save("Contrast", "Saturation", "Brightness");
			base.Reload("");
		}
		
		private void HK_9787999110244FFBD4AD7531ACA35742A3BD9BED__OnValuesReceived()
		{
			// Device type 144 gets no Microphone choice.
			if(base.ContainsDeviceTypeID((ushort) 144))
			{
			   base.SetValueMap(base.tr("2=Off|0=Line In"), "Input");
		    }
			else
			{
			   base.SetValueMap(base.tr("2=Off|0=Line In|1=Microphone"), "Input");
		    }
			if(base.MultipleValue("CONF_AUDIO_OUTPUT_LEVEL"))
			{
			   base.SetMultipleValue("OutputLevel");
		    }
			else
			{
			   // Any nonzero output level maps to 1, so the control works as off/on. For example,
			   // a level of 7 shows as 1.
			   if(base.ConvertToInt32(base.Get("CONF_AUDIO_OUTPUT_LEVEL")) == (int) 0)
			   {
			      base.Set((int) 0, "OutputLevel");
		    }
			   else
			   {
			      base.Set((int) 1, "OutputLevel");
		    }
		    }
			// If any of the three audio keys is multiple, both controls are marked multiple and
			// the level is locked.
			if(base.MultipleValue("CONF_AUDIO_INPUT_LEVEL") || base.MultipleValue("CONF_AUDIO_MIC_LEVEL") || base.MultipleValue("CONF_AUDIO_INPUT"))
			{
			   base.SetMultipleValue("Input", "InputLevel");
			   base.Enable(false, "InputLevel");
		    }
			else
			{
			   // Line In is shown only when its level is above 0 and CONF_AUDIO_INPUT is 0. For
			   // example, INPUT 1 with MIC_LEVEL 0 falls through to Off with level 0.
			   if(base.ConvertToInt32(base.Get("CONF_AUDIO_INPUT_LEVEL")) > (int) 0 && base.ConvertToInt32(base.Get("CONF_AUDIO_INPUT")) == (int) 0)
			   {
			      base.SetMax(base.Get("CONF_AUDIO_INPUT_MAX"), "InputLevel");
			      base.Set(base.Get("CONF_AUDIO_INPUT_LEVEL"), "InputLevel");
			      base.Set((int) 0, "Input");
			      base.Enable(true, "InputLevel");
			  }
			   else
			   {
			      if(base.ConvertToInt32(base.Get("CONF_AUDIO_MIC_LEVEL")) > (int) 0 && base.ConvertToInt32(base.Get("CONF_AUDIO_INPUT")) == (int) 1)
			      {
			         base.SetMax(base.Get("CONF_AUDIO_MIC_MAX"), "InputLevel");
			         base.Set(base.Get("CONF_AUDIO_MIC_LEVEL"), "InputLevel");
			         base.Set((int) 1, "Input");
			         base.Enable(true, "InputLevel");
			     }
			      else
			      {
			         base.Set((int) 2, "Input");
			         base.Set((int) 0, "InputLevel");
			         base.Enable(false, "InputLevel");
			     }
			  }
		    }
		}
		
		private void HK_525D8BDBB6A2D697B80424642B8AB620B6ACBF5D__OnSave()
		{
			// A level of 0 means Off whatever Input shows: both the line level and the input
			// selector are zeroed.
			if(base.ConvertToInt32(base.Get("InputLevel")) == (int) 0)
			{
			   base.Set((int) 0, "CONF_AUDIO_INPUT_LEVEL");
			   base.Set((int) 0, "CONF_AUDIO_INPUT");
			   base.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT");
		    }
			else
			{
			   // Each case rebuilds the device keys from the controls, reversing the mapping of
			   // the receive handler. An Input value other than 0, 1 or 2 writes nothing.
			   switch(base.ConvertToInt32(base.Get("Input")))
			   {
			      case 2:
			      {
			         base.Set((int) 0, "CONF_AUDIO_INPUT_LEVEL");
			         base.Set((int) 0, "CONF_AUDIO_INPUT");
			         base.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT");
			         break;
			      }
			      case 0:
			      {
			         base.Set(base.Get("InputLevel"), "CONF_AUDIO_INPUT_LEVEL");
			         base.Set((int) 0, "CONF_AUDIO_INPUT");
			         base.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_INPUT");
			         break;
			      }
			      case 1:
			      {
			         // Choosing Microphone zeros the line level so that the receive handler's Line
			         // In test fails. The mic level is not cleared in the other cases.
			         base.Set((int) 0, "CONF_AUDIO_INPUT_LEVEL");
			         base.Set(base.Get("InputLevel"), "CONF_AUDIO_MIC_LEVEL");
			         base.Set((int) 1, "CONF_AUDIO_INPUT");
			         base.SetChanged(true, "CONF_AUDIO_INPUT_LEVEL", "CONF_AUDIO_MIC_LEVEL", "CONF_AUDIO_INPUT");
			         break;
			      }
			   }
		    }
		}
	}
}
