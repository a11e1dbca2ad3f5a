/*
 * Event handlers for a camera configuration page, each bound to a control's save, values-received,
 * GUI-action, load or values-saved event. They cover the per-stream encoder streaming bitfield and
 * multicast address switches, day/night and white-balance gain controls, an output source mirror,
 * MPEG-4 encoder profile selection for two streams, and reset-to-defaults commands. The handlers
 * share no fields. They exchange state only through named configuration values read with Get and
 * written with Set. Save pushes those values to the device and Reload pulls them back, so the
 * order Set, then SetChanged, then Save, then Reload decides what reaches the device and what the
 * page shows afterwards.
 */
using Garnerex.DormeTra.ConfigManager;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  public partial class ConfigXmlLib : ConfigXmlLibBase {
    /// <summary>
    /// Folds the per-source, per-stream multicast checkboxes into one bitfield. It scans every
    /// video input and one or two streams each, and for each checkbox that exists it sets or clears
    /// that stream's coder bit. Bits with no matching checkbox keep their stored value.
    /// </summary>
    private void HK_BC514BAC483A96076BBBFCDD1FE8B04FC457C9B5__OnSave() //Select/ConfigXmlLib/IFADR/CONF_VIDEO_ENC_STREAMING(global, OnSave, execute)
    {
      //===

      ////////////////////////////////////
      /////// STREAM ID
      ////////////////////////////////////

      int stream_count=1;
      int sourceid;
      int streamnumber;
      uint bitfield;
      string cid;
      uint coderId;
      bool bcid;
      bool nbcdsbl;

      // Only one stream per input is scanned when $fw_version_be(450) is false and either
      // $dualstream is false or all devices match family "nbc". In every other case a second
      // stream is scanned as well.
      nbcdsbl = !ConvertToBool( GetSysVal("$fw_version_be(450)") ) && ( !ConvertToBool( GetSysVal("$dualstream") ) || AllDeviceFamilyMatch("nbc") );
      if(!nbcdsbl) {
        stream_count++; // dual stream
      }

      // Starting from the stored value rather than zero keeps the bits of coders that have no
      // checkbox on this page.
      bitfield = (uint) GetInt("CONF_VIDEO_ENC_STREAMING");


      // The bound is re-read from $videoinputcount on each pass. A count of zero or less runs no
      // iterations, and the bitfield is saved back unchanged.
      for (sourceid = 1; sourceid <= ConvertToInt32( GetSysVal("$videoinputcount")); sourceid++) {
        for (streamnumber = 1; streamnumber <= stream_count; streamnumber++) {

          // For example, source 2 and stream 1 give "../Multicast1/CONF_VIDEO_ENC_STREAMING_I2S1".
          cid = "../Multicast" + streamnumber + "/" + "CONF_VIDEO_ENC_STREAMING_I" + sourceid + "S" + streamnumber;

          // Skips source/stream pairs whose checkbox is absent, so their bits are neither set nor
          // cleared.
          if(Exists(cid)) {

            // Coder ids are treated as 1-based, so id 1 maps to mask 1 and id 4 maps to mask 8. C#
            // masks a uint shift count to its low five bits, so an id of 0 or above 32 does not
            // throw and lands on some other bit instead.
            coderId = ((uint) 1) << (GetVideoCoderId(sourceid, streamnumber) - 1);

            bcid = (bool) GetBool(cid);
            if(bcid)  {
              bitfield |= coderId;
            }
            else {
              bitfield &= ~coderId;
            }

          }

        }
      }

      // Writes the whole merged bitfield back in one value.
      Set(bitfield, "CONF_VIDEO_ENC_STREAMING");

      //===
    }

    /// <summary>
    /// When the address differs across the selected devices, the controls are left as they are,
    /// since no single enabled state can be shown.
    /// </summary>
    private void HK_A33B91CFA0E502118693CC00527933D60A60AAE0__OnValuesReceived() //Ctrl/ConfigXmlLib/IFADR/CONF_VIDEO_ENC_STREAMING_I1S1(global, OnValuesReceived, execute)
    {
      //===

      if(MultipleValue("M_ADDRESS_I1S1")) {
        return;
      }

      var location_address = Get("M_ADDRESS_I1S1")!="0.0.0.0";
      Set(location_address, "ENABLE_STREAMING_I1S1");
      SetAttribute( (!location_address).ToString(), "readonly", "M_ADDRESS_I1S1", "M_PORT_I1S1", "CONF_VIDEO_ENC_STREAMING_I1S1");

      //===
    }

    private void HK_9C5BF185687515CFDB30FA5B9F1D515628086A1C__OnGuiAction() //Ctrl/ConfigXmlLib/IFADR/CONF_VIDEO_ENC_STREAMING_I1S1(global, OnGuiAction, execute)
    {
      //===

      var control_value = !GetBool(CID);

      Set( control_value ? "0.0.0.0" : GetResponse("M_ADDRESS_I1S1"), "M_ADDRESS_I1S1");
      if(control_value) { Set(false, "CONF_VIDEO_ENC_STREAMING_I1S1"); }
      SetAttribute(control_value.ToString(), "readonly", "M_ADDRESS_I1S1", "M_PORT_I1S1", "CONF_VIDEO_ENC_STREAMING_I1S1");

      // Enables the button set so the user can apply or discard these pending edits.
      Enable(true, "$buttonset");

      //===
    }

    /// <summary>
    /// Same logic as the I1S1 handler, applied to the second stream's address, port and checkbox.
    /// </summary>
    private void HK_BCB09BF87C4AF3AB3173D92C875B62E8F7B5B869__OnValuesReceived() //Ctrl/ConfigXmlLib/IFADR/CONF_VIDEO_ENC_STREAMING_I1S2(global, OnValuesReceived, execute)
    {
      //===

      if(MultipleValue("M_ADDRESS_I1S2")) {
        return;
      }

      var location_address = Get("M_ADDRESS_I1S2")!="0.0.0.0";
      Set(location_address, "ENABLE_STREAMING_I1S2");
      SetAttribute( (!location_address).ToString(), "readonly", "M_ADDRESS_I1S2", "M_PORT_I1S2", "CONF_VIDEO_ENC_STREAMING_I1S2");

      //===
    }

    /// <summary>
    /// Same logic as the I1S1 GUI action, applied to the second stream's fields.
    /// </summary>
    private void HK_768E641E6BC2BBAAE7E0C2BA7BC05E25C7F3E907__OnGuiAction() //Ctrl/ConfigXmlLib/IFADR/CONF_VIDEO_ENC_STREAMING_I1S2(global, OnGuiAction, execute)
    {
      //===

      var control_value = !GetBool(CID);

      Set( control_value ? "0.0.0.0" : GetResponse("M_ADDRESS_I1S2"), "M_ADDRESS_I1S2");
      if(control_value) { Set(false, "CONF_VIDEO_ENC_STREAMING_I1S2"); }
      SetAttribute(control_value.ToString(), "readonly", "M_ADDRESS_I1S2", "M_PORT_I1S2", "CONF_VIDEO_ENC_STREAMING_I1S2");

      Enable(true, "$buttonset");

      //===
    }

    /// <summary>
    /// Clears the pending-change mark and saves Sensitivity at once, so the edit takes effect on
    /// click instead of waiting for the button set.
    /// </summary>
    private void HK_5F2E4C302982F6B0DBC2957A474A702109279113__OnGuiAction() //Ctrl/ConfigXmlLib/AJILE/Sensitivity(global, OnGuiAction, execute)
    {
      //===

      SetChanged(false, "Sensitivity");
      Save("Sensitivity");

      //===
    }

    /// <summary>
    /// NightSense is usable only when this control is non-zero (auto or night). A value of 0
    /// disables it.
    /// </summary>
    private void HK_CB422F07DB4F4A2830FAB22EE00C6BDBE25FDB47__OnValuesReceived() //Ctrl/ConfigXmlLib/AJILE/NightSense(global, OnValuesReceived, execute)
    {
      //===

      var notDay = GetInt(CID)!=0; // auto/night
      Enable(notDay, "NightSense");

      //===
    }

    /// <summary>
    /// After saving the day/night/auto choice, both this control and NightSense are reloaded so
    /// they show what the device accepted.
    /// </summary>
    private void HK_BA6B5E5564D7982B0B53F6DBBB4A53653011DFB0__OnGuiAction() //Ctrl/ConfigXmlLib/AJILE/NightSense(global, OnGuiAction, execute)
    {
      //===

      var notDay = GetInt(CID)!=0;
      Enable(notDay, "NightSense");

      Save(CID); // save day/night/auto    
      Reload(CID, "NightSense"); // update 

      //===
    }

    /// <summary>
    /// White-balance controls are disabled when NightSense or WHITE_BALANCE_POSSIBLE differ across
    /// devices. They are also disabled when NightSense is 1 or white balance is reported as not
    /// possible. Only otherwise are they enabled.
    /// </summary>
    private void HK_B4AFBF5F36C0732C940B7629D6CE8C8818CB193B__OnValuesReceived() //Ctrl/ConfigXmlLib/WLIB_WB/WLIB_WB_MODE(global, OnValuesReceived, execute)
    {

      if(MultipleValue("NightSense") || MultipleValue("WHITE_BALANCE_POSSIBLE")) {
        Enable(false, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain");
      }

      //===

      else if(ConvertToInt32(Get("NightSense"))==1 || ConvertToInt32(Get("WHITE_BALANCE_POSSIBLE"))==0) {
        Enable(false, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain");
      }
      else {
        Enable(true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain");
      }

      //===
    }

    /// <summary>
    /// Both AUTO (0) and PRESET (3) use a -5..5 gain range, but they load gains from different
    /// stored pairs. Any other mode leaves the gain controls' ranges and values untouched.
    /// </summary>
    private void HK_F3C7C68431FCE50934F588B4A3656581A170A101__OnValuesReceived() //Ctrl/ConfigXmlLib/WLIB_WB/WHITE_BALANCE_COLOUR_TEMPERATURE(global, OnValuesReceived, execute)
    {
      //===

      if(ConvertToInt32(Value)==0) // AUTO
      {
        SetMin(-5, "WhiteBalance/RGain");
        SetMax(5, "WhiteBalance/RGain");
        SetMin(-5, "WhiteBalance/BGain");
        SetMax(5, "WhiteBalance/BGain");
        Set(Get("AUTO_RED_PAINT"), "WhiteBalance/RGain");
        Set(Get("AUTO_BLUE_PAINT"), "WhiteBalance/BGain");
      }
      else if(ConvertToInt32(Value)==3) // PRESET
      {
        SetMin(-5, "WhiteBalance/RGain");
        SetMax(5, "WhiteBalance/RGain");
        SetMin(-5, "WhiteBalance/BGain");
        SetMax(5, "WhiteBalance/BGain");

        Set(Get("HOLD_RED_PAINT"), "WhiteBalance/RGain");
        Set(Get("HOLD_BLUE_PAINT"), "WhiteBalance/BGain");
      }

      //===
    }

    /// <summary>
    /// The gain control itself is marked unchanged, and its value is copied into the stored red
    /// paint for the current mode and saved. In modes other than 0 or 3 the edit is not saved
    /// anywhere.
    /// </summary>
    private void HK_C42C6D1442AD1450490F1BA2D879BEFACC8B1CD7__OnGuiAction() //Ctrl/ConfigXmlLib/WLIB_WB/WHITE_BALANCE_COLOUR_TEMPERATURE_red(global, OnGuiAction, execute)
    {
      //===

      SetChanged(false, "WhiteBalance/RGain");

      if( ConvertToInt32(Get("WhiteBalance/Mode"))==0 ) // AUTO
      {
        Set(Get("WhiteBalance/RGain"), "AUTO_RED_PAINT");
        Save("AUTO_RED_PAINT");
      }
      else if( ConvertToInt32(Get("WhiteBalance/Mode"))==3 ) // PRESET
      {
        Set(Get("WhiteBalance/RGain"), "HOLD_RED_PAINT");
        Save("HOLD_RED_PAINT");
      }

      //===
    }

    /// <summary>
    /// Mirror of the red handler for the blue gain, using the AUTO_BLUE_PAINT and HOLD_BLUE_PAINT
    /// stores.
    /// </summary>
    private void HK_4836895F6984CC2BECC46BE851BF4D107D9DCE93__OnGuiAction() //Ctrl/ConfigXmlLib/WLIB_WB/WHITE_BALANCE_COLOUR_TEMPERATURE_blue(global, OnGuiAction, execute)
    {
      //===

      SetChanged(false, "WhiteBalance/BGain");

      if( ConvertToInt32(Get("WhiteBalance/Mode")) == 0 ) // AUTO
      {
        Set(Get("WhiteBalance/BGain"), "AUTO_BLUE_PAINT");
        Save("AUTO_BLUE_PAINT");

      }
      else if( ConvertToInt32(Get("WhiteBalance/Mode")) == 3) // PRESET
      {
        Set(Get("WhiteBalance/BGain"), "HOLD_BLUE_PAINT");
        Save("HOLD_BLUE_PAINT");
      }

      //===
    }

    /// <summary>
    /// Saves AUTO_BLACK right away, then reloads this control so it reflects the device's state
    /// afterwards.
    /// </summary>
    private void HK_1BB8AAC6AE8E52C489BE9574D830864A9D4C9E30__OnGuiAction() //Ctrl/ConfigXmlLib/AJILE/BACKLIGHT__AUTO_BLACK(global, OnGuiAction, execute)
    {
      //===

      Save("AUTO_BLACK");
      Reload(CID); // refresh

      //===
    }

    /// <summary>
    /// Mirrors IO_OUTPUT_SOURCE into this control. It then marks the control unchanged, so the copy
    /// alone does not count as an edit to be saved.
    /// </summary>
    private void HK_72D1C0CFD87F99DDC1504405EE0EB4230D0ABCE8__OnValuesReceived() //Ctrl/ConfigXmlLib/OUFBR_MULTIPLEXER_AND_IO_RECORDING_SEL/OFF__OUTPUT_SOURCE_OFF__IO_OUTPUT_SOURCE_OFF(global, OnValuesReceived, execute)
    {
      //===
    
      Set(Get("IO_OUTPUT_SOURCE"), CID);
      SetChanged(false,CID);

      //===
    }

    /// <summary>
    /// On save, sends this control's value through SendVal to the fixed rcpp target instead of
    /// relying on the default save path.
    /// </summary>
    private void HK_DCD2906D597DF4706DCE4E8A86CDC1B5ED2356FD__OnSave() //Ctrl/ConfigXmlLib/OUFBR_MULTIPLEXER_AND_IO_RECORDING_SEL/OFF__OUTPUT_SOURCE_OFF(global, OnSave, execute)
    {
      //===

      SendVal( Value, "rcpp:00191430n0", false);

      //===
    }

    /// <summary>
    /// If the encoder profile settings changed, both stream selections are held back from this
    /// save. The values-sent handler for __RCP17C saves them after the encoder settings have gone
    /// out.
    /// </summary>
    private void HK_408BD1FF7A8D35F34D5B1E8CDB9D3526D282A003__OnSave() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC(global, OnSave, execute)
    {
      //===

      if(ConvertToBool(ExecMethod("../MPEG_4_ENCODER_PROFILE_CONF_DINION_VJX10_GEN4_3_0", "EncoderChanged"))) {
        SetChanged(false,
            "ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
      }

      //===
    }

    /// <summary>
    /// Builds the stream 1 choices from the profile name collection's viom_s1_value. A mixed
    /// selection across devices is shown as multiple. Otherwise the visible selector copies this
    /// value and the profile configuration page's preset follows it.
    /// </summary>
    private void HK_B05419E50BB0F1AAED8068105E8D16E618B13826__OnValuesReceived() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC(global, OnValuesReceived, execute)
    {
      //===

      SetValueMap( Get("CONF_MPEG4_NAME__COLLECTION", "viom_s1_value"), "ENC_1_ACTIVE_PROFILE_STREAM_1");
      if(MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1_VC")) {
        SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_1");
      }
      else {
        Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_1_VC"), "ENC_1_ACTIVE_PROFILE_STREAM_1");
        Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_VJX10_GEN4_3_0/MPEG4_ENCODER_PRESET");
      }

      //===
    }

    /// <summary>
    /// A user choice updates the profile configuration page's preset and enables the button set. It
    /// is then copied into the stored selection, which is marked changed so it is saved on apply.
    /// </summary>
    private void HK_5476DFD5A685A7D297FF540EF591D72924A0FC93__OnGuiAction() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_1(global, OnGuiAction, execute)
    {
      //===

      Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_VJX10_GEN4_3_0/MPEG4_ENCODER_PRESET");

      Enable(true, "$buttonset");
      /////////////////// STREAM 1
      Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_1"), "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");
      SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_1_VC");

      //===
    }

    /// <summary>
    /// Unlike stream 1, the value map is read from the collection without an attribute name, and
    /// the configuration page's preset is not updated here.
    /// </summary>
    private void HK_35B7648A96E29B948DFB713E8F8006D02D199B6D__OnValuesReceived() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_2_VC(global, OnValuesReceived, execute)
    {
      //===

      SetValueMap( Get("CONF_MPEG4_NAME__COLLECTION"), "ENC_1_ACTIVE_PROFILE_STREAM_2");
      if(MultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_2_VC")) {
        SetMultipleValue("ENC_1_ACTIVE_PROFILE_STREAM_2");
      }
      else {
        Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_2_VC"), "ENC_1_ACTIVE_PROFILE_STREAM_2");
      }


      //===
    }

    /// <summary>
    /// Same steps as the stream 1 action: set the preset, enable the buttons, and copy into the
    /// stream 2 stored value marked changed.
    /// </summary>
    private void HK_24CDC587B752424C9ECD9B968698D1DFD242EAE9__OnGuiAction() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_2(global, OnGuiAction, execute)
    {
      //===

      Set(Value, "../MPEG_4_ENCODER_PROFILE_CONF_DINION_VJX10_GEN4_3_0/MPEG4_ENCODER_PRESET");

      Enable(true, "$buttonset");
      /////////////////////// STREAM 2
      Set(Get("ENC_1_ACTIVE_PROFILE_STREAM_2"), "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
      SetChanged(true, "ENC_1_ACTIVE_PROFILE_STREAM_2_VC");

      //===
    }

    /// <summary>
    /// Runs after values are sent. When EncoderChanged is true, both stream selections are saved
    /// now, completing what the encoder-profile OnSave held back.
    /// </summary>
    private void HK_DFFEE07DD70377B8D0C08CA4213B8C6675AF1DC0__OnValuesSended() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/__RCP17C(global, OnValuesSended, execute)
    {
      //===

      if(ConvertToBool(ExecMethod("EncoderChanged"))) { // reload CONF_MPEG4_* if encoder changed
        Save("../MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC", "../MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_2_VC");
      }

      //===
    }

    /// <summary>
    /// Reports the result of Changed over the eight listed CONF_MPEG4 settings. Both the OnSave and
    /// OnValuesSended handlers use this result to decide when stream selections are saved.
    /// </summary>
    private bool HK_9364D5FAE75F3E1A889E5110B4B40978A3EF086A__EncoderChanged() //Ctrl/ConfigXmlLib/MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/__func_changed(local, EncoderChanged, execute)
    {
      //===
      
      return Changed("CONF_MPEG4_NAME",
                    "CONF_MPEG4_BANDWIDTH_KBPS",
                    "CONF_MPEG4_BANDWIDTH_KBPS_SOFT_LIMIT",
                    "CONF_MPEG4_I_FRAME_QUANT",
                    "CONF_MPEG4_P_FRAME_QUANT",
                    "CONF_MPEG4_INTRA_FRAME_DISTANCE",
                    "CONF_MPEG4_FRAME_SKIP_RATIO",
                    "CONF_MPEG4_RESOLUTION");
    }

    /// <summary>
    /// Writing true to CONF_MPEG4_DEFAULTS and saving it together with both stream selections in
    /// one call makes the selections get saved and reloaded along with the reset.
    /// </summary>
    private void HK_4E6F1ACE0BF35CAB8BE66A9FA0DEC668B3D1466F__OnGuiAction() //Ctrl/ConfigXmlLib/CONF_MPEG4/CONF_MPEG4_DEFAULTS(global, OnGuiAction, execute)
    {
      //===

      Set(true, "CONF_MPEG4_DEFAULTS"); // write reference value to reset settings
      Save("CONF_MPEG4_DEFAULTS", 
           "../MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_1_VC",
           "../MPEG_4_ENCODER_PROFILE_SEL_DINION_GEN4_VJX10_3_0/ENC_1_ACTIVE_PROFILE_STREAM_2_VC"); // RELOAD IS A MUST

      //===
    }

    /// <summary>
    /// Re-enables the reset button whenever values arrive, undoing the disable done when a reset
    /// was confirmed.
    /// </summary>
    private void HK_EBE9AC3981D33782597D5CFB5274CFD055957389__OnValuesReceived() //Ctrl/ConfigXmlLib/CONF_MPEG4/CTRL_DEFAULT(global, OnValuesReceived, execute)
    {
      //===

      Enable(true, "CTRL_DEFAULT");

      //===
    }

    /// <summary>
    /// Only runs on a Yes answer. The button is disabled first so the command cannot be sent twice
    /// before the page reloads.
    /// </summary>
    private void HK_7B28FA6C8C99F8D5E38A784A0A6FA3493B95F170__OnGuiAction() //Ctrl/ConfigXmlLib/CONF_MPEG4/CTRL_DEFAULT(global, OnGuiAction, execute)
    {
      //===

      if(ShowDialog("MessageBox", tr("Reset to default values?"), tr("Warning"), "YesNo", "Warning")==DialogResult.Yes) 
      {  
        Enable(false, "CTRL_DEFAULT");

        // Devices with type id 156 get a different bicom command than all others.
        if(ContainsDeviceTypeID(156))
        {
          Send("bicom:0004042008us_RND2");
        }
        else 
        {
          Send("bicom:0004042008us");
        }
        
        // The reload is passed 5000 as a delay so the page refreshes after the device has handled
        // the reset.
        Reload(5000, "PAGE"); // must reload to refresh "adjustable" controls
      }

      //===
    }

    /// <summary>
    /// Asks for confirmation, then sends the scene-mode reset command and reloads the page
    /// immediately, with no delay.
    /// </summary>
    private void HK_BBDBE1AA2919CB82A76C160B6EC74739AC44A7AF__OnGuiAction() //Ctrl/ConfigXmlLib/CONF_EXPRESS_SS/CTRL_DEFAULT(global, OnGuiAction, execute)
    {
      //===

      if(ShowDialog("MessageBox",
      tr("Do you want to set the settings of the current scene mode to their default values?"),
      tr("Restore Mode Defaults"), "YesNo", "Warning")==DialogResult.Yes) 
      {  
        Send("bicom:0004020080us");
        Reload("PAGE"); // must reload to refresh "adjustable" controls
      }

      //===
    }

    private void HK_EB580F7277D8D8C070793C924B59C5DC3DA07EC8__OnValuesReceived(Status status) //Part/Group_LDC/Part/AWB_MODE(global, OnValuesReceived, execute)
    {
      //===

      int limit, mode;

      // In standby all six colour controls are disabled and the method returns early, so gain
      // values and ranges keep their previous settings.
      if(status==Status.STANDBY) 
      {
        Enable(false, "WhiteBalance/Mode", "ColorSpeed", "WhiteBalance/RGain", "WhiteBalance/GGain", "WhiteBalance/BGain", "Saturation");
        return;
      }

      // AUTO and HOLD allow gains of ±5, while MANUAL allows ±30. For example, mode 5 gives every
      // gain a range of -30..30.
      const int LIMIT_RB = 5, LIMIT_GB = 30;

      limit = LIMIT_RB;
      mode = GetInt("WhiteBalance/Mode");

      // Green gain is only editable in MANUAL, and colour speed only in AUTO. Each mode loads the
      // red and blue gains from its own stored pair.
      if(mode==0) // AUTO
      {
        Enable(true, "ColorSpeed");
        Enable(false, "WhiteBalance/GGain"); 

        Set(Get("RED_GAIN_AUTO"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_AUTO"), "WhiteBalance/BGain");    
      }
      else if(mode==3) // HOLD
      {
        Enable(false, "ColorSpeed");
        Enable(false, "WhiteBalance/GGain"); 

        Set(Get("RED_GAIN_HOLD"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_HOLD"), "WhiteBalance/BGain");
      }
      else if(mode==5) // MANUAL
      {
        limit = LIMIT_GB;
        Enable(false, "ColorSpeed");
        Enable(true, "WhiteBalance/GGain");

        Set(Get("RED_GAIN_MANUAL"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_MANUAL"), "WhiteBalance/BGain");
        Set(Get("GREEN_GAIN"), "WhiteBalance/GGain");   
      }

      // A mode other than 0, 3 or 5 still enables the controls with the ±5 range. However, it
      // loads no gains and leaves the green gain and colour speed enable states as they were.
      Enable(true, "Saturation");

      Enable(true, "WhiteBalance/Mode", "WhiteBalance/RGain", "WhiteBalance/BGain");    
      SetMin(-limit, "WhiteBalance/RGain");
      SetMax(limit, "WhiteBalance/RGain");
      SetMin(-limit, "WhiteBalance/BGain");
      SetMax(limit, "WhiteBalance/BGain");
      SetMin(-limit, "WhiteBalance/GGain");
      SetMax(limit, "WhiteBalance/GGain");

      //===
    }

    /// <summary>
    /// The mode control starts disabled when the part loads. The AWB_MODE values-received handler
    /// re-enables it once values arrive outside standby.
    /// </summary>
    private void HK_E88826C34FAC281AE21CE15C776E700163C485A6__OnLoad() //Part/Group_LDC/Part/AWB_PRESET_RED_GAIN_HOLD(part, OnLoad, execute)
    {
      //===
 
      Enable(false, "WhiteBalance/Mode");

      //===
    }

    /// <summary>
    /// Stores the red gain edit in the slot for the current mode (AUTO 0, HOLD 3, MANUAL 5) and
    /// saves that slot. The gain control itself stays unchanged, so it is not saved as well.
    /// </summary>
    private void HK_423ED57CD6A943D69ED7698299EB1A90DB5A354F__OnGuiAction() //Part/Group_LDC/Part/AWB_PRESET_RED_GAIN_HOLD(part, OnGuiAction, execute)
    {
      //===

      SetChanged(false, CID);

      if(ConvertToInt32(Get("WhiteBalance/Mode"))==0) { 
        Set(Get(CID), "RED_GAIN_AUTO"); 
        Save("RED_GAIN_AUTO");
      }   
      else if(ConvertToInt32(Get("WhiteBalance/Mode"))==3) 
      { 
        Set(Get(CID), "RED_GAIN_HOLD"); 
        Save("RED_GAIN_HOLD"); 
      }
      else if(ConvertToInt32(Get("WhiteBalance/Mode"))==5) 
      { 
        Set(Get(CID), "RED_GAIN_MANUAL"); 
        Save("RED_GAIN_MANUAL"); 
      }
      
      //===
    }

    /// <summary>
    /// Green gain has one stored value, and edits are saved only in MANUAL mode. In any other mode
    /// the edit is dropped.
    /// </summary>
    private void HK_4512984C0414ED04BEC6657D21E9969402F7C5C6__OnGuiAction() //Part/Group_LDC/Part/AWB_PRESET_GREEN_GAIN(part, OnGuiAction, execute)
    {
      //===

      SetChanged(false, CID);
      
      if(ConvertToInt32(Get("WhiteBalance/Mode"))==5) 
      {
        Set(Get(CID), "GREEN_GAIN");
        Save("GREEN_GAIN"); 
      }     

      //===
    }

    /// <summary>
    /// Same per-mode routing as the red handler, using the BLUE_GAIN_* slots.
    /// </summary>
    private void HK_375FF395D2D2D65BB68322F0FCDFCF1F3A7E3A3C__OnGuiAction() //Part/Group_LDC/Part/AWB_PRESET_BLUE_GAIN_HOLD(part, OnGuiAction, execute)
    {
      //===

      SetChanged(false, CID);
      
      if(ConvertToInt32(Get("WhiteBalance/Mode"))==0) { 
        Set(Get(CID), "BLUE_GAIN_AUTO"); 
        Save("BLUE_GAIN_AUTO");
      }   
      else if(ConvertToInt32(Get("WhiteBalance/Mode"))==3) 
      { 
        Set(Get(CID), "BLUE_GAIN_HOLD"); 
        Save("BLUE_GAIN_HOLD"); 
      }
      else if(ConvertToInt32(Get("WhiteBalance/Mode"))==5) 
      { 
        Set(Get(CID), "BLUE_GAIN_MANUAL"); 
        Save("BLUE_GAIN_MANUAL"); 
      }

      //===
    }
    
    /// <summary>
    /// Saves the new mode at once and reloads this control with a delay argument of 1000, so the
    /// received-values handler reapplies gains and ranges.
    /// </summary>
    private void HK_F0EC481D854D3268C5B8F2BBA672F799D479D70B__OnGuiAction() //Part/Group_WLIB_WB/Part/AWB_MODE(part, OnGuiAction, execute)
    {
      //===

      Save(CID);
      Reload(1000, CID);
      
      //===
    }

    /// <summary>
    /// Same mode-to-gain mapping and ±5/±30 ranges as the Group_LDC handler. It has no standby
    /// check, no enable changes and no green gain.
    /// </summary>
    private void HK_A5371BEAC1E381320EF6BAD9D6CA4ACBAA786764__OnValuesReceived() //Part/Group_WLIB_WB/Part/AWB_MODE(part, OnValuesReceived, execute)
    {
      //===

      int limit=5;
      int mode = GetInt("WhiteBalance/Mode");
      if(mode==0) 
      {
        Set(Get("RED_GAIN_AUTO"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_AUTO"), "WhiteBalance/BGain");
      }
      else if(mode==3) 
      {
        Set(Get("RED_GAIN_HOLD"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_HOLD"), "WhiteBalance/BGain");
      }
      else if(mode==5) 
      { 
        limit=30;
        Set(Get("RED_GAIN_MANUAL"), "WhiteBalance/RGain");
        Set(Get("BLUE_GAIN_MANUAL"), "WhiteBalance/BGain");
      }

      SetMin(-limit, "WhiteBalance/RGain");
      SetMax(limit, "WhiteBalance/RGain");
      SetMin(-limit, "WhiteBalance/BGain");
      SetMax(limit, "WhiteBalance/BGain");

      //===
    }

    /// <summary>
    /// Shutter time and actual gain are reloaded only when every device matches one of these four
    /// type ids.
    /// </summary>
    private void HK_151553D925C9BFE950F43B748958A7ACC739DD69__OnValuesSaved() //Part/Group_WLIB_WB/Part/AWB_MODE(part, OnValuesSaved, execute)
    {
      //===
      
      var devicetypes = new int[] {
        0x2A0B1213, 0x2B0B1213, 0x2C0C1213, 0x2D0C1213
      };

      if(AllBicomDeviceTypesMatch(devicetypes)) {
        Reload("ShutterTime", "ActualGain");
      }

      //===
    }

    /// <summary>
    /// Same rule as the AJILE NightSense handler: NightSense is usable only for a non-zero value.
    /// </summary>
    private void HK_09DA0F86926E8913DB0A2530B148E25D1E7FC07C__OnValuesReceivedCtrl() //Part/Group_WLIB_WB/Ctrl/ConfigXmlLib/WLIB_NIGHTSENSE(part, OnValuesReceivedCtrl, execute)
    {
      //===

      var notDay = GetInt(CID)!=0; // auto/night
      Enable(notDay, "NightSense");

      //===
    }

    /// <summary>
    /// Saves the choice, then reloads it together with NightSense so both show the device's
    /// accepted state.
    /// </summary>
    private void HK_4A2086C69BFBAA400771946A63ADD854B667D2DC__OnGuiAction() //Part/Group_WLIB_WB/Ctrl/ConfigXmlLib/WLIB_NIGHTSENSE(part, OnGuiAction, execute)
    {
      //===

      var notDay = GetInt(CID)!=0; // auto/night
      Enable(notDay, "NightSense");

      Save(CID); // save auto/night
      Reload(CID, "NightSense"); // update 

      //===
    }

    private void HK_2566AEE8D0AC0FA78D2D3481201482AFB366BFBB__OnValuesSaved() //Part/Group_WLIB_WB/Ctrl/ConfigXmlLib/FACTORY_DEFAULTS(part, OnValuesSaved, execute)
    {
      //===     

      Reload("");

      //===
    }
  }
}
