/*
 * Event handlers for a configuration page that cover encoder settings (resolution, frame rate,
 * I-frame distance, GOP structures, bitrates) and camera head settings (focus limits, digital
 * zoom, sectors, pan and tilt limits, tours, north point, home position). The values-received and
 * load handlers build value maps, limits and visibility from the values and device data they read.
 * The GUI-action handlers write values back, mark them changed, enable "$buttonset", save and
 * reload, or send bicom commands, mostly after a Yes/No confirmation. Handlers reach one another
 * by name through ExecMethod; for example, "UpdateMaxBitrate" runs after values arrive and after
 * either bitrate is edited. The STATE_TOUR_A and STATE_TOUR_B values are shared between the load
 * handler that resets them and the two tour buttons that switch them.
 */
using System;
using System.Text;
using System.Xml.Schema;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  public partial class ConfigXmlLib : Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLibBase
  {
    #region HK_406D7700CF3CDEAB0167598DE37DB66FE123ECB6 'onValuesReceived'

    #region User generated code for module 'HK_406D7700CF3CDEAB0167598DE37DB66FE123ECB6'
    /// <summary>
    /// Runs when values arrive. It fills the Resolution and FrameRate value maps, sets up the
    /// I-frame distance proxy, and then asks for the frame-rate, max-bitrate and target-bitrate
    /// rules to be re-evaluated by name. Those rules run last, so they see the maps set above.
    /// </summary>
    private void HK_406D7700CF3CDEAB0167598DE37DB66FE123ECB6__OnValuesReceived()
    {
      string vm;
      if (Exists("Resolution"))
      {
        // INFO2 is only toggled when the operation mode has one value across the selection. If
        // several devices disagree, its visibility stays as it was.
        if (Exists("CONF_ENC_BASE_OPERATION_MODE_TYPE") && !MultipleValue("CONF_ENC_BASE_OPERATION_MODE_TYPE"))
        {
          Visible(GetInt("CONF_ENC_BASE_OPERATION_MODE_TYPE") < 2, "INFO2");
        }
        vm = GetSDResolutions();
        SetValueMap(vm, "Resolution");
      }
      if (Exists("FrameRate"))
      {
        SetValueMap(GetFpsMap("/Video/CONF_VIN_BASE_FRAMERATE"), "FrameRate");
      }
      ExecMethod("", "SetFrameReteEnabled");
      //IFrame distance      
      if (Exists("Expert/IFrameDistance"))
      {
        // The proxy's value map depends on the maximum GOP length, the input frame rate, the
        // FrameRate control and the sampling mode. It has to be set before the current distance is
        // copied in below.
        vm = GetIFrameDistnaceMap("Expert/CONF_MAX_GOP_LENGTH_VALUE",
                                  "/Video/CONF_VIN_BASE_FRAMERATE", "FrameRate", "",
                                  "/Video/CONF_VID_IN_SAMPLING_MODE");
        SetAttribute(vm, "valuemap", "Expert/IFrameDistance");
        // Mirrors the device value into the proxy. If the selected devices differ, the proxy is
        // shown as a multiple value instead of taking one of them.
        if (!MultipleValue("Expert/CONF_MPEG4_INTRA_FRAME_DISTANCE"))
        {
          string val_idist = Get("Expert/CONF_MPEG4_INTRA_FRAME_DISTANCE");
          Set(val_idist, "Expert/IFrameDistance");
        }
        else
        {
          SetMultipleValue("Expert/IFrameDistance");
        }
      }
      ExecMethod("", "UpdateMaxBitrate");
      ExecMethod("", "SetTargetBitreteEnabled");
    }
    #endregion
    #endregion
    #region HK_DEBD8779E1ECBC73F05D9481831851D1B7FFF561 'onLoad'

    #region User generated code for module 'HK_DEBD8779E1ECBC73F05D9481831851D1B7FFF561'
    private void HK_DEBD8779E1ECBC73F05D9481831851D1B7FFF561__OnLoad()
    {
      if (Exists("MaxBitrate"))
      {
        // Sets a starting floor of 0 for MaxBitrate. UpdateMaxBitrate may later raise it.
        SetAttribute("0", "minval", "MaxBitrate");
      }
    }

    #endregion
    #endregion
    #region HK_9A22B11DE834BDAE1BDC751E1BF9E30865718D03 'SetFrameReteEnabled'

    #region User generated code for module 'HK_9A22B11DE834BDAE1BDC751E1BF9E30865718D03'
    private void HK_9A22B11DE834BDAE1BDC751E1BF9E30865718D03__SetFrameReteEnabled()
    {
      // The conditions are checked left to right and stop at the first true one, so GopStructure
      // is only read as an int when it exists. FrameRate stays editable on new enough firmware, on
      // the named platform, with no GOP setting, or when GopStructure is 0. Any other GopStructure
      // value disables it.
      bool enable = IsFirmwareVersion(">=", "00000580") || ContainsDevicePlatform("CPP4") || !Exists("Expert/GopStructure") || GetInt("Expert/GopStructure") == 0;
      if (Exists("FrameRate"))
      {
        Enable(enable, "FrameRate");
      }
    }

    #endregion
    #endregion
    #region HK_8184BAA8D4F88DFE8191D31C5B1A2B69EAD98F44 'UpdateMaxBitrate'

    #region User generated code for module 'HK_8184BAA8D4F88DFE8191D31C5B1A2B69EAD98F44'
    /// <summary>
    /// Keeps MaxBitrate at least about 10% above TargetBitrate by raising its "minval" attribute.
    /// Both controls must exist. For example, a target of 1000 gives a floor of roughly 1100 after
    /// MathCeiling rounds up. The floor is only applied when it is below MaxBitrate's "maxval".
    /// Otherwise "minval" keeps its earlier value, such as the 0 set on load.
    /// </summary>
    private void HK_8184BAA8D4F88DFE8191D31C5B1A2B69EAD98F44__UpdateMaxBitrate()
    {
      string max_br = "MaxBitrate";
      string t_br = "TargetBitrate";
      int max, t, max_val;
      if (Exists(max_br, t_br))
      {
        max = MathCeiling(GetInt(t_br) * 1.1);
        max_val = GetInt(max_br, "maxval");
        if (max < max_val)
        {
          SetAttribute((int)max, "minval", max_br);
        }
      }
    }

    #endregion
    #endregion
    #region HK_9D5AF79ED0B25B5A00EDDE067B5B71C74E4C9095 'SetTargetBitreteEnabled'

    #region User generated code for module 'HK_9D5AF79ED0B25B5A00EDDE067B5B71C74E4C9095'
    private void HK_9D5AF79ED0B25B5A00EDDE067B5B71C74E4C9095__SetTargetBitreteEnabled()
    {
      if (Exists("AveragingPeriod"))
      {
        // TargetBitrate is only meaningful with an averaging period above 0. A period of 0 or less
        // disables it and shows a warning on it, while an enabled control has its warning cleared
        // by passing an empty text.
        bool enable = GetInt("AveragingPeriod") > 0;
        Enable(enable, "TargetBitrate");
        SetWarningMessage(enable ? "" : "Averaging period not set", "TargetBitrate");
      }
    }

    #endregion
    #endregion
    #region HK_97EA5B2ECF143D1E9BBC54BE144BB1628564F536 'onGuiAction'

    #region User generated code for module 'HK_97EA5B2ECF143D1E9BBC54BE144BB1628564F536'
    /// <summary>
    /// Handles an edit of the target bitrate. The max-bitrate floor is recomputed first. Then both
    /// this control and TargetBitrate are flagged as changed, so the pair is saved together.
    /// </summary>
    private void HK_97EA5B2ECF143D1E9BBC54BE144BB1628564F536__OnGuiAction()
    {
      ExecMethod("", "UpdateMaxBitrate");
      this.SetChanged(true, CID);
      this.SetChanged(true, "TargetBitrate");
      Enable(true, "$buttonset");
    }

    #endregion
    #endregion
    #region HK_6F678CBE2814006A8E8340CCF095D77618C5BDB1 'onGuiAction'

    #region User generated code for module 'HK_6F678CBE2814006A8E8340CCF095D77618C5BDB1'
    /// <summary>
    /// Same as the target-bitrate edit, but flags MaxBitrate together with this control.
    /// </summary>
    private void HK_6F678CBE2814006A8E8340CCF095D77618C5BDB1__OnGuiAction()
    {
      ExecMethod("", "UpdateMaxBitrate");
      this.SetChanged(true, CID);
      this.SetChanged(true, "MaxBitrate");
      Enable(true, "$buttonset");
    }
    #endregion
    #endregion
    #region HK_C792E79A581B430E9FAFA768B76DC7921FA2779B 'onValuesReceived'

    #region User generated code for module 'HK_C792E79A581B430E9FAFA768B76DC7921FA2779B'
    private void HK_C792E79A581B430E9FAFA768B76DC7921FA2779B__OnValuesReceived()
    {
      // Supplies the text that INFO2 shows when the Resolution handler makes it visible.
      SetAttribute(tr("(only for SD streams)"), "msg", "INFO2");
    }

    #endregion
    #endregion
    #region HK_E1224B01668C2CD6262D25C35BFF44CD194D3B11 'onValuesReceivedCtrl'

    #region User generated code for module 'HK_E1224B01668C2CD6262D25C35BFF44CD194D3B11'
    /// <summary>
    /// Builds the GopStructure value map from a raw byte array. Byte 0 is a count, and the bytes
    /// after it are structure IDs. For example, [3,0,1,2] becomes "0=IP|1=IBP|2=IBBP".
    /// </summary>
    private void HK_E1224B01668C2CD6262D25C35BFF44CD194D3B11__OnValuesReceivedCtrl()
    {
      string GOP_STRUCTURE = "GopStructure";
      // When the selected devices disagree, GopStructure is shown as a multiple value and no map
      // is built.
      if (MultipleValue(CID))
      {
        SetMultipleValue(GOP_STRUCTURE);
        return;
      }
      byte[] allResolutionIDs = GetRawValue(CID, "bytes") as byte[];
      // The array is accepted only when its first byte equals the number of bytes after it. With a
      // null, empty or mismatched array, the value map is left untouched.
      if (allResolutionIDs == null || allResolutionIDs.Length == 0 || allResolutionIDs[0] != (allResolutionIDs.Length - 1))
      {
        // no structures
        return;
      }
      int numGopStructures = 0;
      StringBuilder n_val_str = new StringBuilder();
      bool previous_is_first_structure = true;

      for (int i = 1; i < allResolutionIDs.Length; i++)
      {
        string gop_name = string.Empty;
        // IDs 0 to 3 get translated names. Any other ID is skipped, so [2,0,9] yields just "0=IP".
        switch (allResolutionIDs[i])
        {
          case 0:
            gop_name = tr("IP");
            break;
          case 1:
            gop_name = tr("IBP");
            break;
          case 2:
            gop_name = tr("IBBP");
            break;
          case 3:
            gop_name = tr("IBBRBP");
            break;
          default:
            break;
        }

        if (string.IsNullOrEmpty(gop_name))
        {
          continue;
        }

        // The "|" separator goes before every entry except the first one actually added. Skipped
        // IDs therefore never leave an empty entry or a doubled separator.
        if (!previous_is_first_structure)
          n_val_str.Append("|");

        numGopStructures++;
        n_val_str.Append(allResolutionIDs[i]);
        n_val_str.Append('=');
        n_val_str.Append(gop_name);
        previous_is_first_structure = false;
      }

      if (Exists(GOP_STRUCTURE))
      {
        SetAttribute(n_val_str.ToString(), "valuemap", GOP_STRUCTURE);
        // With one structure or none there is nothing to choose, so the control is hidden. This
        // handler never makes it visible again.
        if (numGopStructures <= 1)
        {
          Visible(false, "GopStructure");
        }
      }
    }
    #endregion
    #endregion
    #region HK_D84AB86AD690736BDA33461E1D001FA569FE9CEF 'onGuiAction'

    #region User generated code for module 'HK_D84AB86AD690736BDA33461E1D001FA569FE9CEF'
    private void HK_D84AB86AD690736BDA33461E1D001FA569FE9CEF__OnGuiAction()
    {
      // A change here affects the frame-rate rule, which depends on GopStructure. The rule is
      // therefore re-run at the level above this control.
      ExecMethod(LevelUp(), "SetFrameReteEnabled");
      Enable(true, "$buttonset");
    }
    #endregion
    #endregion
    #region HK_E67CD4C3DC7FD15CE200EFAC07ED2FCB0A4DEE32 'onGuiAction'

    #region User generated code for module 'HK_E67CD4C3DC7FD15CE200EFAC07ED2FCB0A4DEE32'
    private void HK_E67CD4C3DC7FD15CE200EFAC07ED2FCB0A4DEE32__OnGuiAction()
    {
      // Re-evaluates TargetBitrate's enabled state and warning at the level above, which depends
      // on AveragingPeriod.
      ExecMethod(LevelUp(), "SetTargetBitreteEnabled");
      Enable(true, "$buttonset");
    }
    #endregion
    #endregion
    #region HK_A1C7549A3CD7DA0856E0F76370C08259BACF6C61 'onGuiAction'

    #region User generated code for module 'HK_A1C7549A3CD7DA0856E0F76370C08259BACF6C61'
    private void HK_A1C7549A3CD7DA0856E0F76370C08259BACF6C61__OnGuiAction()
    {
      // Writes the proxy's value into the real intra-frame distance setting and flags only that
      // setting as changed. The proxy itself is marked unchanged, so only the underlying value is
      // counted as modified.
      Set(this.Value, "CONF_MPEG4_INTRA_FRAME_DISTANCE");
      SetChanged(true, "CONF_MPEG4_INTRA_FRAME_DISTANCE");
      SetChanged(false, CID);
      Enable(true, "$buttonset");
    }

    #endregion
    #endregion
    #region HK_40730783A1EE6C71D3A66FF6BBEE6E589F563FA7 'onValuesReceived'

    #region User generated code for module 'HK_40730783A1EE6C71D3A66FF6BBEE6E589F563FA7'
    private void HK_40730783A1EE6C71D3A66FF6BBEE6E589F563FA7__OnValuesReceived()
    {
      if (Exists("EnhancedPrediction"))
      {
        // EnhancedPrediction is shown only when this control's value is greater than 1.
        Visible(GetInt(CID) > 1, "EnhancedPrediction");
      }
    }
    #endregion
    #endregion
    #region HK_B198D025E8951452EACDF5F1848A28A324D084BF 'onValuesReceivedCtrl'

    #region User generated code for module 'HK_B198D025E8951452EACDF5F1848A28A324D084BF'
    private void HK_B198D025E8951452EACDF5F1848A28A324D084BF__OnValuesReceivedCtrl()
    {
      if (!MultipleValue(CID))
      {
        // Needs at least three bytes. When byte 2 is above 0, both delta-QP controls get a floor
        // of 0. Otherwise their floors are left as they were.
        byte[] arr = GetByteArr(CID);
        if (arr != null && arr.Length > 2)
        {
          if (arr[2] > 0)
          {
            SetAttribute("0", "minval", "BackgroundDeltaQP");
            SetAttribute("0", "minval", "ObjectDeltaQP");
          }
        }
      }
    }
    #endregion
    #endregion
    #region HK_D9DB8D20111D3C3263E2E37B81A4C8C49ED0F5D3 'onValuesSaved'

    #region User generated code for module 'HK_D9DB8D20111D3C3263E2E37B81A4C8C49ED0F5D3'
    private void HK_D9DB8D20111D3C3263E2E37B81A4C8C49ED0F5D3__OnValuesSaved()
    {
      // Reloads the whole page after saving, so the controls show the values the device now holds.
      Reload("PAGE");
    }
    #endregion
    #endregion
    #region HK_9B844B4879B51B61ACE04B4BDD9AC4AD6BC0F237 'onGuiAction'

    #region User generated code for module 'HK_9B844B4879B51B61ACE04B4BDD9AC4AD6BC0F237'
    private void HK_9B844B4879B51B61ACE04B4BDD9AC4AD6BC0F237__OnGuiAction()
    {
      // Resetting defaults happens only after the user answers Yes. Only the defaults flag is set
      // and saved, and the other controls keep their pending edits.
      DialogResult dr = ShowDialog("MessageBox", tr("Reset settings for selected profile?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr != DialogResult.Yes)
        return;
      Set(true, "CONF_MPEG4_DEFAULTS");
      Save("CONF_MPEG4_DEFAULTS");
    }
    #endregion
    #endregion
    #region HK_17C8EA85F54F8A31BC565271372C3B510EDDA039 'onValuesReceived'

    #region User generated code for module 'HK_17C8EA85F54F8A31BC565271372C3B510EDDA039'
    private void HK_17C8EA85F54F8A31BC565271372C3B510EDDA039__OnValuesReceived()
    {
      // Copies each focus limit into its display control, for whichever of the two settings exist.
      if (Exists("NearFocusLimit"))
      {
        Set(GetDouble("NearFocusLimit"), "DayNearLimit");
      }
      if (Exists("NightNearFocusLimit"))
      {
        Set(GetDouble("NightNearFocusLimit"), "NightNearLimit");
      }
    }
    #endregion
    #endregion
    #region HK_904AA0742AC94FD8E5E6B45AD85E7956476BE214 'onGuiAction'

    #region User generated code for module 'HK_904AA0742AC94FD8E5E6B45AD85E7956476BE214'
    private void HK_904AA0742AC94FD8E5E6B45AD85E7956476BE214__OnGuiAction()
    {
      // Rounds the entered value to a whole number before saving. Math.Round on a decimal rounds
      // halves to even, so 2.5 becomes 2 and 3.5 becomes 4. The page is then reloaded with the
      // argument 1000.
      var nearFocus = System.Math.Round(GetDecimal(CID));
      Set(nearFocus, "NearFocusLimit");
      Save("NearFocusLimit");
      Reload(1000, "PAGE");
    }

    #endregion
    #endregion
    #region HK_61802B3928F11756817E4B7ABBE9A320D62EC3B4 'onGuiAction'

    #region User generated code for module 'HK_61802B3928F11756817E4B7ABBE9A320D62EC3B4'
    private void HK_61802B3928F11756817E4B7ABBE9A320D62EC3B4__OnGuiAction()
    {
      // Same as the day focus limit handler, but for the night limit.
      var nearFocus = System.Math.Round(GetDecimal(CID));
      Set(nearFocus, "NightNearFocusLimit");
      Save("NightNearFocusLimit");
      Reload(1000, "PAGE");
    }

    #endregion
    #endregion
    #region HK_001AD59A78ABC59CDCC314CDDDF2D9DB8617623E 'onLoad'

    #region User generated code for module 'HK_001AD59A78ABC59CDCC314CDDDF2D9DB8617623E'
    private void HK_001AD59A78ABC59CDCC314CDDDF2D9DB8617623E__OnLoad()
    {
      if (Exists("DigitalZoom"))
      {
        // Mode 1 offers two zoom choices and mode 2 offers three. Any other mode falls back to a
        // firmware and device-type check.
        switch (GetSysValInt("$DevCap.BiComDeviceCapabilities.DigitalZoomMode"))
        {
          case 1:
            SetValueMap("0=Off|1=On", "DigitalZoom");
            break;
          case 2:
            SetValueMap("0=Off|1=Standard|2=Enhanced", "DigitalZoom");
            break;
          default:// 0 - not available information.
            // The three-choice map is used only when the firmware flag is true and the device type
            // ID is none of the six listed. Every other case gets the two-choice map.
            if (GetSysValBool("$fw_version_be(600)")
            && !ContainsDeviceTypeID(74, 75, 76, 79, 78, 77))
            {
              //From upgrade phase
              SetValueMap("0=Off|1=Standard|2=Enhanced", "DigitalZoom");
            }
            else
            {
              //From manufacturing phase
              SetValueMap("0=Off|1=On", "DigitalZoom");
            }
            break;
        }
      }
    }

    #endregion
    #endregion
    #region HK_FD15297F0C4EFC663096E33A5C59E338B924A3EA 'onGuiAction'

    #region User generated code for module 'HK_FD15297F0C4EFC663096E33A5C59E338B924A3EA'
    private void HK_FD15297F0C4EFC663096E33A5C59E338B924A3EA__OnGuiAction()
    {
      // Saves only this control, right away.
      Save(CID);

    }
    #endregion
    #endregion
    #region HK_F22093A36C083D793AD3ECB97DC5647458BA3BB0 'onValuesReceived'

    #region User generated code for module 'HK_F22093A36C083D793AD3ECB97DC5647458BA3BB0'
    private void HK_F22093A36C083D793AD3ECB97DC5647458BA3BB0__OnValuesReceived()
    {
      if (Exists("Limit"))
      {
        // Builds the Limit choices from the device's value array. The arguments give an item
        // length of 2 and say the first item is a count.
        SetValueMap(GetValueMap("bicom:000601290Da", "ValueArray", "ItemLength", "2", "FirstItemIsCount"), "Limit");
      }
    }

    #endregion
    #endregion
    #region HK_D3B598A3CE99346D0347A71EC19C48C5DF99E180 'onLoad'

    #region User generated code for module 'HK_D3B598A3CE99346D0347A71EC19C48C5DF99E180'
    private void HK_D3B598A3CE99346D0347A71EC19C48C5DF99E180__OnLoad()
    {
      // When this firmware flag is set, both tours start as IDLE. The tour buttons rely on this
      // state to choose between starting and stopping.
      if (ConvertToBool(GetSysVal("$fw_version_be(551)")))
      {
        Set("IDLE", "STATE_TOUR_A");
        Set("IDLE", "STATE_TOUR_B");
      }
      if (Exists("NumberOfSectors"))
      {
        // Capability 1 allows 4, 8, 12 or 16 sectors, and capability 2 also allows 6 and 9. Any
        // other value keeps the control's existing map.
        switch (GetSysValInt("$DevCap.BiComDeviceCapabilities.ConfigurableNumberOfSectors"))
        {
          case 1:
            this.SetValueMap("4=4|8=8|12=12|16=16", "NumberOfSectors");
            break;
          case 2:
            this.SetValueMap("4=4|6=6|8=8|9=9|12=12|16=16", "NumberOfSectors");
            break;
          default:
            break;
        }
      }
    }
    #endregion
    #endregion
    #region HK_E0E2B1F99E8F08F6A16E26D9D1ADCA824D05F11A 'onGuiAction'

    #region User generated code for module 'HK_E0E2B1F99E8F08F6A16E26D9D1ADCA824D05F11A'
    private void HK_E0E2B1F99E8F08F6A16E26D9D1ADCA824D05F11A__OnGuiAction()
    {
      // The overwrite command is sent only on Yes. No and closing the dialog both send nothing.
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite left pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:000201B080a 070465");
      }
    }

    #endregion
    #endregion
    #region HK_7EBB01F970EFD1677063B43FE8F68FAAEFEAC386 'onGuiAction'

    #region User generated code for module 'HK_7EBB01F970EFD1677063B43FE8F68FAAEFEAC386'
    private void HK_7EBB01F970EFD1677063B43FE8F68FAAEFEAC386__OnGuiAction()
    {
      // Sent at once, with no confirmation.
      Send("bicom:0006010481us");
    }

    #endregion
    #endregion
    #region HK_961C83D0FEAFF6D39735005F6AFACCEFDBA4E9DD 'onGuiAction'

    #region User generated code for module 'HK_961C83D0FEAFF6D39735005F6AFACCEFDBA4E9DD'
    private void HK_961C83D0FEAFF6D39735005F6AFACCEFDBA4E9DD__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite right pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:000201B080a 070466");
      }
    }

    #endregion
    #endregion
    #region HK_9AE909B6B2F99F43CA17A3DF43E100772404A914 'onGuiAction'

    #region User generated code for module 'HK_9AE909B6B2F99F43CA17A3DF43E100772404A914'
    private void HK_9AE909B6B2F99F43CA17A3DF43E100772404A914__OnGuiAction()
    {
      Send("bicom:0006010381us");
    }

    #endregion
    #endregion
    #region HK_21DF4891C99F8E6B5D8A8C85F1A8A2B5B45EB622 'onGuiAction'

    #region User generated code for module 'HK_21DF4891C99F8E6B5D8A8C85F1A8A2B5B45EB622'
    private void HK_21DF4891C99F8E6B5D8A8C85F1A8A2B5B45EB622__OnGuiAction()
    {
      Save(CID);
      // Saves this control, then reloads just this control.
      Reload(CID);
    }
    #endregion
    #endregion
    #region HK_3623994DA44E15FDB5FE5333F0BC9489826E7A51  'onGuiAction'

    #region User generated code for module 'HK_3623994DA44E15FDB5FE5333F0BC9489826E7A51 '
    private void HK_3623994DA44E15FDB5FE5333F0BC9489826E7A51__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite tilt up limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        // The confirmed tilt commands: this one overwrites the limit, and the one below resets the
        // limits.
        Send("bicom:0006011D80a");
      }
    }
    #endregion
    #endregion
    #region HK_CD202324C460C3E226088A5DC81A4288E09AF0D6 'onGuiAction'

    #region User generated code for module 'HK_CD202324C460C3E226088A5DC81A4288E09AF0D6'
    private void HK_CD202324C460C3E226088A5DC81A4288E09AF0D6__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Reset tilt limits?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:0006011D82a");
      }
    }
    #endregion
    #endregion
    #region HK_E2B19F69CB80BBFEE608312E11B83642B5E2C985 'onGuiAction'

    #region User generated code for module 'HK_E2B19F69CB80BBFEE608312E11B83642B5E2C985'
    private void HK_E2B19F69CB80BBFEE608312E11B83642B5E2C985__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite left pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        // The confirmed overwrite and clear commands for the left limit. The command that follows
        // is sent without asking.
        Send("bicom:000602b080a");
      }
    }
    #endregion
    #endregion
    #region HK_8DC255FE1673BC78E04B5D34E80B7FBCDF4A8312 'onGuiAction'

    #region User generated code for module 'HK_8DC255FE1673BC78E04B5D34E80B7FBCDF4A8312'
    private void HK_8DC255FE1673BC78E04B5D34E80B7FBCDF4A8312__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Clear left pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:000602b082a");
      }
    }
    #endregion
    #endregion
    #region HK_3ECA4F91049A96586133EBCF3FD63E9A600A4311 'onGuiAction'

    #region User generated code for module 'HK_3ECA4F91049A96586133EBCF3FD63E9A600A4311'
    private void HK_3ECA4F91049A96586133EBCF3FD63E9A600A4311__OnGuiAction()
    {
      Send("bicom:000602b081a");
    }

    #endregion
    #endregion
    #region HK_8BCD988383F82264082880DF43B4033DB034011F 'onGuiAction'

    #region User generated code for module 'HK_8BCD988383F82264082880DF43B4033DB034011F'
    private void HK_8BCD988383F82264082880DF43B4033DB034011F__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite right pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        // The same confirm-then-send pattern for the right limit.
        Send("bicom:000602b180a");
      }
    }

    #endregion
    #endregion
    #region HK_E9E962E94C3EDEFA45390EF344FEF642126F2D07 'onGuiAction'

    #region User generated code for module 'HK_E9E962E94C3EDEFA45390EF344FEF642126F2D07'
    private void HK_E9E962E94C3EDEFA45390EF344FEF642126F2D07__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Clear right pan limit?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:000602b182a");
      }
    }
    #endregion
    #endregion
    #region HK_127205777DEA3B86260A46DB63057BEEB58A6417 'onGuiAction'

    #region User generated code for module 'HK_127205777DEA3B86260A46DB63057BEEB58A6417'
    private void HK_127205777DEA3B86260A46DB63057BEEB58A6417__OnGuiAction()
    {
      Send("bicom:000602b181a");
    }

    #endregion
    #endregion
    #region HK_474448C42F5BD9656C7AD2C26C694FA3CB34F7F8 'onGuiAction'

    #region User generated code for module 'HK_474448C42F5BD9656C7AD2C26C694FA3CB34F7F8'
    private void HK_474448C42F5BD9656C7AD2C26C694FA3CB34F7F8__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite Pan offset?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        // Overwriting and clearing the pan offset both need a Yes before the command is sent.
        Send("bicom:000602C180us");
      }
    }

    #endregion
    #endregion
    #region HK_AE48728D3B7DBF30840873C3C9B8550876F5F07B 'onGuiAction'

    #region User generated code for module 'HK_AE48728D3B7DBF30840873C3C9B8550876F5F07B'
    private void HK_AE48728D3B7DBF30840873C3C9B8550876F5F07B__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Clear Pan offset?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:000602C182us 0");
      }
    }
    #endregion
    #endregion
    #region HK_7811933A97EA07CAB031D129733C8C6422972B91 'onGuiAction'

    #region User generated code for module 'HK_7811933A97EA07CAB031D129733C8C6422972B91'
    private void HK_7811933A97EA07CAB031D129733C8C6422972B91__OnGuiAction()
    {
      DialogResult dr;
      // A tour toggles between IDLE and RECORDING. Starting from IDLE needs confirmation and sets
      // RECORDING. Any other state sends the stop command and goes back to IDLE without asking. If
      // the user answers No, the state stays IDLE.
      if (Get("STATE_TOUR_A") == "IDLE")
      {
        dr = ShowDialog("MessageBox", tr("Overwrite Tour A?"),
                                tr("Warning"), "YesNo", "Warning");
        if (dr == DialogResult.Yes)
        {
          Send(new string[] { "bicom:0006016080a" });
          Set("RECORDING", new string[] { "STATE_TOUR_A" });
        }
      }
      else
      {
        Send(new string[] { "bicom:0006016083a" });
        Set("IDLE", new string[] { "STATE_TOUR_A" });
      }
      // The caption follows the state after the step above. Tour B is disabled while A is
      // recording, so only one tour can record at a time.
      if (Get("STATE_TOUR_A") == "IDLE")
      {
        this.Set(this.tr("Start Recording"), new string[] { CID });
        Enable(true, new string[] { "TOUR_B" });
      }
      else
      {
        this.Set(this.tr("Stop Recording"), new string[] { CID });
        Enable(false, new string[] { "TOUR_B" });
      }
    }
    #endregion
    #endregion
    #region HK_3275DEDFED354D7D4F7F6E688AEAB9CB2A39E416 'onGuiAction'

    #region User generated code for module 'HK_3275DEDFED354D7D4F7F6E688AEAB9CB2A39E416'
    private void HK_3275DEDFED354D7D4F7F6E688AEAB9CB2A39E416__OnGuiAction()
    {
      DialogResult dr;
      // Mirror of the Tour A handler, with the tours' roles swapped.
      if (Get("STATE_TOUR_B") == "IDLE")
      {
        dr = ShowDialog("MessageBox", tr("Overwrite Tour B?"),
                                tr("Warning"), "YesNo", "Warning");
        if (dr == DialogResult.Yes)
        {
          Send(new string[] { "bicom:0006017080a" });
          Set("RECORDING", new string[] { "STATE_TOUR_B" });
        }
      }
      else
      {
        Send(new string[] { "bicom:0006017083a" });
        Set("IDLE", new string[] { "STATE_TOUR_B" });
      }
      // Tour A is disabled while B is recording.
      if (Get("STATE_TOUR_B") == "IDLE")
      {
        this.Set(this.tr("Start Recording"), new string[] { CID });
        Enable(true, new string[] { "TOUR_A" });
      }
      else
      {
        this.Set(this.tr("Stop Recording"), new string[] { CID });
        Enable(false, new string[] { "TOUR_A" });
      }
    }
    #endregion
    #endregion
    #region HK_C858A701A820F941BC513D70D72388EC47DFB9F3 'onGuiAction'

    #region User generated code for module 'HK_C858A701A820F941BC513D70D72388EC47DFB9F3'
    private void HK_C858A701A820F941BC513D70D72388EC47DFB9F3__OnGuiAction()
    {
      DialogResult dr;
      // A positive COMPASS value means a north point is set, so the button offers a reset.
      // Otherwise it offers to set one. This matches the Clear/Set name chosen in the values
      // handler below.
      if (GetInt("COMPASS") > 0)
      {
        dr = ShowDialog("MessageBox", tr("Reset North point to factory defaults?"),
                                 tr("Warning"), "YesNo", "Warning");
        if (dr == DialogResult.Yes)
        {
          Send(new string[] { "bicom:0006402182a" });
        }
      }
      else
      {
        dr = ShowDialog("MessageBox", tr("Overwrite North point?"),
                                 tr("Warning"), "YesNo", "Warning");
        if (dr == DialogResult.Yes)
        {
          Send(new string[] { "bicom:0006402180a" });
        }
      }
      // The page is reloaded with the argument 2000 whatever the user answered, so the COMPASS
      // value and the button name are read again.
      Reload(2000, new string[] { "PAGE" });
    }
    #endregion
    #endregion
    #region HK_F08A10C0F23E9461B4E90C29E400842D5D1B1BC1 'onValuesReceivedCtrl'

    #region User generated code for module 'HK_F08A10C0F23E9461B4E90C29E400842D5D1B1BC1'
    private void HK_F08A10C0F23E9461B4E90C29E400842D5D1B1BC1__OnValuesReceivedCtrl()
    {
      // Renames the north-point button to "Clear" when a north point exists (value above 0) and to
      // "Set" otherwise.
      if (GetInt(CID) > 0)
      {
        this.SetAttribute("Clear", "name", new string[] { "CTRL_COMPASS_NORTH_POS_SET_CLEAR" });
      }
      else
      {
        this.SetAttribute("Set", "name", new string[] { "CTRL_COMPASS_NORTH_POS_SET_CLEAR" });
      }
    }

    #endregion
    #endregion
    #region HK_32000900E337D09A0C3F6A980A7F39042170E173 'onGuiAction'

    #region User generated code for module 'HK_32000900E337D09A0C3F6A980A7F39042170E173'
    private void HK_32000900E337D09A0C3F6A980A7F39042170E173__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite alternative home position?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        // The next handler shows the same question but sends a different command.
        Send("bicom:0006015102us");
      }
    }
    #endregion
    #endregion
    #region HK_9A6ECD689AD62347AB21C4BA0488AB95CE525AE8 'onGuiAction'

    #region User generated code for module 'HK_9A6ECD689AD62347AB21C4BA0488AB95CE525AE8'
    private void HK_9A6ECD689AD62347AB21C4BA0488AB95CE525AE8__OnGuiAction()
    {
      DialogResult dr = ShowDialog("MessageBox", tr("Overwrite alternative home position?"),
                                   tr("Warning"), "YesNo", "Warning");
      if (dr == DialogResult.Yes)
      {
        Send("bicom:0006015182us");
      }
    }
    #endregion
    #endregion
    #region HK_247792202696ABC031B901447643B521F955C147 'onGuiAction'

    #region User generated code for module 'HK_247792202696ABC031B901447643B521F955C147'
    private void HK_247792202696ABC031B901447643B521F955C147__OnGuiAction()
    {
      // Switches to the page named "Pre-positions settings".
      SelectPage("Pre-positions settings");
    }
    #endregion
    #endregion
    #region HK_5043A317ADA30A2B58A2CDCBACCE1A3965DD6360 'onGuiAction'

    #region User generated code for module 'HK_5043A317ADA30A2B58A2CDCBACCE1A3965DD6360'
    private void HK_5043A317ADA30A2B58A2CDCBACCE1A3965DD6360__OnGuiAction()
    {
      Save(CID);
      Reload("PAGE");//reload the page to get the revert system value priority
    }

    #endregion
    #endregion
    #region HK_A0029EA8138C46206F79F4A5594C009892D8716D 'onGuiAction'

    #region User generated code for module 'HK_A0029EA8138C46206F79F4A5594C009892D8716D'
    private void HK_A0029EA8138C46206F79F4A5594C009892D8716D__OnGuiAction()
    {
      // Sends 1 to this address, and the next handler sends 0 to the same address.
      SendVal(1, "bicom:0004024001us");
    }

    #endregion
    #endregion
    #region HK_AB7A462F86D9F3C8D3F2888FDE2C3BC6DAB775DF 'onGuiAction'

    #region User generated code for module 'HK_AB7A462F86D9F3C8D3F2888FDE2C3BC6DAB775DF'
    private void HK_AB7A462F86D9F3C8D3F2888FDE2C3BC6DAB775DF__OnGuiAction()
    {
      SendVal(0, "bicom:0004024001us");
    }

    #endregion
    #endregion
    #region HK_DD5B9C6EB94ECDCF2B82E4E67FA860181AE44B76  'onGuiAction'

    #region User generated code for module 'HK_DD5B9C6EB94ECDCF2B82E4E67FA860181AE44B76 '
    private void HK_DD5B9C6EB94ECDCF2B82E4E67FA860181AE44B76__OnGuiAction()
    {
      // Sends 3 to a different address from the two handlers above.
      SendVal(3, "bicom:0004024101us");
    }

    #endregion
    #endregion
  }
}
