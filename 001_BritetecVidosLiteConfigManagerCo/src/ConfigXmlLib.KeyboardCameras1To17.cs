/*
 * Hooks configuration events for encoder profile saving, video-out overscan and the keyboard
 * camera rows, each of which has Line, Stream and Preset controls. The load handlers reset rows 1
 * to 32 to the widest choices (eight lines, two streams) and enable all three controls. Per-camera
 * handlers for cameras 1 to 17 then pass a device address to a DeviceChanged method, which reads
 * that device's input and stream counts and narrows, clamps and enables the row's controls to
 * match. Overscan is copied from CONF_VIDEO_OUT_OVERSCAN into its _CTRL control on receive and
 * back again on save.
 */
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  /// <summary>
  /// Methoden erweitern um benutzerspezifische Funktionen
  /// </summary>
  public partial class ConfigXmlLib : ConfigXmlLibBase
  {
    /// <summary>
    /// After values are sent, the two encoder stream profile keys are saved, but only when the
    /// EncoderChanged method's result converts to true.
    /// </summary>
    private void HK_B84A0158135507131C378128D05ED5E56FB66539__OnValuesSended()
    {
      if (ConvertToBool(ExecMethod("EncoderChanged")))
        Save("ENC_1_ACTIVE_PROFILE_STREAM_1", "ENC_1_ACTIVE_PROFILE_STREAM_2");
    }

    /// <summary>
    /// Forces the MPEG-4 defaults flag on and saves it together with both stream profile keys in a
    /// single Save call.
    /// </summary>
    private void HK_FF90ED5467F2609C084C931E0208EDBEA6F6CBCC__OnGuiAction()
    {
      // The flag is set before the Save call below so that the saved value is true.
      Set(true, "CONF_MPEG4_DEFAULTS");
      Save("CONF_MPEG4_DEFAULTS", "ENC_1_ACTIVE_PROFILE_STREAM_1",
      "ENC_1_ACTIVE_PROFILE_STREAM_2");
    }

    private void HK_EBECEACDD40C1449AE1ADEB5DD3C16A365A71F48__OnValuesReceived()
    {
      // When the received overscan value differs across the selected items, the control is put
      // into its multiple-value state instead of showing any single number.
      if (MultipleValue("CONF_VIDEO_OUT_OVERSCAN"))
        SetMultipleValue("CONF_VIDEO_OUT_OVERSCAN_CTRL");
      else if (ConvertToInt32(Get("CONF_VIDEO_OUT_OVERSCAN")) == 0)
        Set(0, "CONF_VIDEO_OUT_OVERSCAN_CTRL");
      else
        Set(ConvertToInt32(Get("CONF_VIDEO_OUT_OVERSCAN")), "CONF_VIDEO_OUT_OVERSCAN_CTRL");
    }

    /// <summary>
    /// Writes the control's value back to CONF_VIDEO_OUT_OVERSCAN on save, but only when the
    /// control holds one value; a multiple-value control leaves the stored setting untouched.
    /// </summary>
    private void HK_601874C01126DEB39F22902A51904D2418BEB1D2__OnSave()
    {
      if (!MultipleValue("CONF_VIDEO_OUT_OVERSCAN_CTRL"))
      {
        string test = Get("CONF_VIDEO_OUT_OVERSCAN_CTRL");
        // The value is copied as the raw string read from the control, with no integer conversion.
        Set(test, "CONF_VIDEO_OUT_OVERSCAN");

        // Marks the key as changed so that the copied value is treated as modified.
        SetChanged(true, "CONF_VIDEO_OUT_OVERSCAN");
      }
    }

    /// <summary>
    /// Resets the keyboard rows for cameras 1 to 16 to their full choices before any device is
    /// known; DeviceChanged later narrows each row to what its device reports.
    /// </summary>
    private void HK_10C1298C44281A5A38D1EDB247816127FED95CB1__OnLoad()
    {
      for (int i = 1; i <= 16; i++)
      {
        // The Line and Stream control keys follow the pattern cm:CONF_KBD_CONFIG_CAMERA{n}:Line
        // and :Stream; camera 3, for example, gives cm:CONF_KBD_CONFIG_CAMERA3:Line.
        string line = "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Line";
        string stream = "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Stream";
        // Eight line choices and two stream choices are the widest lists that DeviceChanged can
        // produce.
        SetValueMap("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", line);
        SetValueMap("1=1|2=2", stream);
        Enable(true, line);
        Enable(true, stream);
        // Preset is enabled here, while DeviceChanged turns it off again for a row whose device is
        // handled.
        Enable(true, "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Preset");
      }
    }

    /// <summary>
    /// Fits one camera row to the device at url: it narrows the Line and Stream value maps to the
    /// device's counts, keeps the stored choice if it is within range and otherwise sets 1, enables
    /// a control only when there is more than one choice, and disables Preset.
    /// </summary>
    private void HK_5CF5D5CD5016954A55EE3EAF977CABF5959F9452__DeviceChanged(string url,
      string structCtrl, string ctrlLine, string ctrlStream, string ctrlPreset)
    {
      // The count comes from the device's videoinputcount value, converted to an integer.
      int videoInputCount = ConvertToInt32(GetDevVal(url, "videoinputcount"));

      // Only counts 1, 2, 4 and 8 have a matching map; for any other count the Line map set
      // earlier stays as it is.
      switch (videoInputCount)
      {
        case 1: SetValueMap("1=1", ctrlLine); break;
        case 2: SetValueMap("1=1|2=2", ctrlLine); break;
        case 4: SetValueMap("1=1|2=2|3=3|4=4", ctrlLine); break;
        case 8: SetValueMap("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", ctrlLine); break;
      }

      // The stored choice is read from the struct key together with the control key, not from the
      // control alone.
      int configValue = ConvertToInt32(Get(structCtrl, ctrlLine));

      // For example, with 4 inputs and a stored line of 6, 6 > 4, so Line becomes 1; a stored line
      // of 3 is kept. A stored value of 0 or below also passes this check and is written back
      // unchanged.
      if (configValue <= videoInputCount)
        Set(configValue, ctrlLine);
      else
        Set(1, ctrlLine);

      // With a single input there is only one possible line, so the control is greyed out.
      if (videoInputCount > 1)
        Enable(true, ctrlLine);
      else
        Enable(false, ctrlLine);

      // The stream count is read from the device's streamcountnojpeg value.
      int streamCount = ConvertToInt32(GetDevVal(url, "streamcountnojpeg"));

      // Only counts 1 and 2 change the map; any other count leaves the Stream map as it was.
      switch (streamCount)
      {
        case 1: SetValueMap("1=1", ctrlStream); break;
        case 2: SetValueMap("1=1|2=2", ctrlStream); break;
      }

      configValue = ConvertToInt32(Get(structCtrl, ctrlStream));

      // Same clamp as for Line: with 1 stream, a stored stream of 2 becomes 1.
      if (configValue <= streamCount)
        Set(configValue, ctrlStream);
      else
        Set(1, ctrlStream);

      if (streamCount > 1)
        Enable(true, ctrlStream);
      else
        Enable(false, ctrlStream);

      // Preset is disabled at the end of every DeviceChanged call, whatever counts the device
      // reported.
      Enable(false, ctrlPreset);
    }

    /// <summary>
    /// Runs when values for camera 1's address arrive, and refits the row to that device.
    /// </summary>
    private void HK_C6FF9164F6F745FF95B6258A80CECB46FFC39305__OnValuesReceived()
    {
      // Nothing is done when the address differs across the selected items, because no single
      // device can be queried.
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA1", "cm:CONF_KBD_CONFIG_CAMERA1:Line",
          "cm:CONF_KBD_CONFIG_CAMERA1:Stream", "cm:CONF_KBD_CONFIG_CAMERA1:Preset");
    }

    private void HK_5FAF3B3A656B623AAC7DB0E59E312AC1890F2F54__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA1", "cm:CONF_KBD_CONFIG_CAMERA1:Line",
        "cm:CONF_KBD_CONFIG_CAMERA1:Stream", "cm:CONF_KBD_CONFIG_CAMERA1:Preset");
    }

    /// <summary>
    /// Camera 2's receive handler, with the same checks as camera 1, refits the CAMERA2 row.
    /// </summary>
    private void HK_F907DF216C08AE2D5000F08883D8317ADD805E8E__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA2", "cm:CONF_KBD_CONFIG_CAMERA2:Line",
          "cm:CONF_KBD_CONFIG_CAMERA2:Stream", "cm:CONF_KBD_CONFIG_CAMERA2:Preset");
    }

    /// <summary>
    /// Refits camera 2's row after a GUI change to its address.
    /// </summary>
    private void HK_A8D06863EE0888D4A2170B6B425357CF2ACBAD7B__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA2", "cm:CONF_KBD_CONFIG_CAMERA2:Line",
        "cm:CONF_KBD_CONFIG_CAMERA2:Stream", "cm:CONF_KBD_CONFIG_CAMERA2:Preset");
    }

    /// <summary>
    /// Camera 3 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_7A1575E2E9E61E7C3F06E8DED56984465C9FC2E4__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA3", "cm:CONF_KBD_CONFIG_CAMERA3:Line",
          "cm:CONF_KBD_CONFIG_CAMERA3:Stream", "cm:CONF_KBD_CONFIG_CAMERA3:Preset");
    }

    private void HK_249B2140CAF0BFD9063570468AA0C4918841175C__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA3", "cm:CONF_KBD_CONFIG_CAMERA3:Line",
        "cm:CONF_KBD_CONFIG_CAMERA3:Stream", "cm:CONF_KBD_CONFIG_CAMERA3:Preset");
    }

    /// <summary>
    /// Camera 4 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_E7C5FC3D5556C3CDD5CE012DEC49032AFA60A403__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA4", "cm:CONF_KBD_CONFIG_CAMERA4:Line",
          "cm:CONF_KBD_CONFIG_CAMERA4:Stream", "cm:CONF_KBD_CONFIG_CAMERA4:Preset");
    }

    private void HK_65E206DC856B396577251A330CE46A73BBBBB3D2__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA4", "cm:CONF_KBD_CONFIG_CAMERA4:Line",
        "cm:CONF_KBD_CONFIG_CAMERA4:Stream", "cm:CONF_KBD_CONFIG_CAMERA4:Preset");
    }

    /// <summary>
    /// Camera 5 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_FF31C255B79284B5DA28B4B1F84DC89CC43514F0__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA5", "cm:CONF_KBD_CONFIG_CAMERA5:Line",
          "cm:CONF_KBD_CONFIG_CAMERA5:Stream", "cm:CONF_KBD_CONFIG_CAMERA5:Preset");
    }

    private void HK_001CE3F101A68EF7C0E89395AC1FACD040C58066__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA5", "cm:CONF_KBD_CONFIG_CAMERA5:Line",
        "cm:CONF_KBD_CONFIG_CAMERA5:Stream", "cm:CONF_KBD_CONFIG_CAMERA5:Preset");
    }

    /// <summary>
    /// Camera 6 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_1551D6DD3C997124E90AFDB43265B7AC47AA5B78__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA6", "cm:CONF_KBD_CONFIG_CAMERA6:Line",
          "cm:CONF_KBD_CONFIG_CAMERA6:Stream", "cm:CONF_KBD_CONFIG_CAMERA6:Preset");
    }

    private void HK_10EEAAFA60989E92295EC80EF8C5562B010ED67C__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA6", "cm:CONF_KBD_CONFIG_CAMERA6:Line",
        "cm:CONF_KBD_CONFIG_CAMERA6:Stream", "cm:CONF_KBD_CONFIG_CAMERA6:Preset");
    }

    /// <summary>
    /// Camera 7 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_734546F9E91E9D57515903A53107AC0616F89F5F__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA7", "cm:CONF_KBD_CONFIG_CAMERA7:Line",
          "cm:CONF_KBD_CONFIG_CAMERA7:Stream", "cm:CONF_KBD_CONFIG_CAMERA7:Preset");
    }

    private void HK_66BADA58DCEE6EF29846115E8B105769D7DE623B__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA7", "cm:CONF_KBD_CONFIG_CAMERA7:Line",
        "cm:CONF_KBD_CONFIG_CAMERA7:Stream", "cm:CONF_KBD_CONFIG_CAMERA7:Preset");
    }

    /// <summary>
    /// Camera 8 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_955A0793FE26F1B0B8DC81E5EAC56226D14CDDD6__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA8", "cm:CONF_KBD_CONFIG_CAMERA8:Line",
          "cm:CONF_KBD_CONFIG_CAMERA8:Stream", "cm:CONF_KBD_CONFIG_CAMERA8:Preset");
    }

    private void HK_66F601287954F4E0CB778D66689D01C127DB30E8__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA8", "cm:CONF_KBD_CONFIG_CAMERA8:Line",
        "cm:CONF_KBD_CONFIG_CAMERA8:Stream", "cm:CONF_KBD_CONFIG_CAMERA8:Preset");
    }

    /// <summary>
    /// Camera 9 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_2634A672BAC0D8DDC9478D1AA5DE64D4AD664576__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA9", "cm:CONF_KBD_CONFIG_CAMERA9:Line",
          "cm:CONF_KBD_CONFIG_CAMERA9:Stream", "cm:CONF_KBD_CONFIG_CAMERA9:Preset");
    }

    private void HK_2125CAB89E66ACB84DE85F9DF4676401BC128221__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA9", "cm:CONF_KBD_CONFIG_CAMERA9:Line",
        "cm:CONF_KBD_CONFIG_CAMERA9:Stream", "cm:CONF_KBD_CONFIG_CAMERA9:Preset");
    }

    /// <summary>
    /// Camera 10 receive handler; from here on the two-digit number becomes part of each key, as in
    /// CONF_KBD_CONFIG_CAMERA10.
    /// </summary>
    private void HK_DBEE769C19C284CC8125E1C673F3FBD73E128B04__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA10", "cm:CONF_KBD_CONFIG_CAMERA10:Line",
          "cm:CONF_KBD_CONFIG_CAMERA10:Stream", "cm:CONF_KBD_CONFIG_CAMERA10:Preset");
    }

    private void HK_FB38A348E740E091D4B8A2074CBA7F2704EBF05C__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA10", "cm:CONF_KBD_CONFIG_CAMERA10:Line",
        "cm:CONF_KBD_CONFIG_CAMERA10:Stream", "cm:CONF_KBD_CONFIG_CAMERA10:Preset");
    }

    /// <summary>
    /// Camera 11 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_D088FC3B46312386306CC1487F5E82B26A2201D4__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA11", "cm:CONF_KBD_CONFIG_CAMERA11:Line",
          "cm:CONF_KBD_CONFIG_CAMERA11:Stream", "cm:CONF_KBD_CONFIG_CAMERA11:Preset");
    }

    private void HK_64EC2F9E829EF2DF171A05B4BEB1A6A2150E2D22__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA11", "cm:CONF_KBD_CONFIG_CAMERA11:Line",
        "cm:CONF_KBD_CONFIG_CAMERA11:Stream", "cm:CONF_KBD_CONFIG_CAMERA11:Preset");
    }

    /// <summary>
    /// Camera 12 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_D16D9B6DE86949800D80362DB04C16C586D75C4E__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA12", "cm:CONF_KBD_CONFIG_CAMERA12:Line",
          "cm:CONF_KBD_CONFIG_CAMERA12:Stream", "cm:CONF_KBD_CONFIG_CAMERA12:Preset");
    }

    private void HK_4430471B3813893FB3F5F13C12F5E69F17883F4A__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA12", "cm:CONF_KBD_CONFIG_CAMERA12:Line",
        "cm:CONF_KBD_CONFIG_CAMERA12:Stream", "cm:CONF_KBD_CONFIG_CAMERA12:Preset");
    }

    /// <summary>
    /// Camera 13 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_5BDE2CD9635F6D398470D0F0893E03A522400EFD__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA13", "cm:CONF_KBD_CONFIG_CAMERA13:Line",
          "cm:CONF_KBD_CONFIG_CAMERA13:Stream", "cm:CONF_KBD_CONFIG_CAMERA13:Preset");
    }

    private void HK_95187D4821F7A793C0A73674FC15FE4F45C54DEB__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA13", "cm:CONF_KBD_CONFIG_CAMERA13:Line",
        "cm:CONF_KBD_CONFIG_CAMERA13:Stream", "cm:CONF_KBD_CONFIG_CAMERA13:Preset");
    }

    /// <summary>
    /// Camera 14 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_52ECA2AF2FAC6A7F3BF7684E3C941A48754010D3__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA14", "cm:CONF_KBD_CONFIG_CAMERA14:Line",
          "cm:CONF_KBD_CONFIG_CAMERA14:Stream", "cm:CONF_KBD_CONFIG_CAMERA14:Preset");
    }

    private void HK_3E3BEAD120BAEAF9E2FE87A78D4B3258DB980DB4__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA14", "cm:CONF_KBD_CONFIG_CAMERA14:Line",
        "cm:CONF_KBD_CONFIG_CAMERA14:Stream", "cm:CONF_KBD_CONFIG_CAMERA14:Preset");
    }

    /// <summary>
    /// Camera 15 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_D4288D74D8C875187B44A1B363D4E638844002D0__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA15", "cm:CONF_KBD_CONFIG_CAMERA15:Line",
          "cm:CONF_KBD_CONFIG_CAMERA15:Stream", "cm:CONF_KBD_CONFIG_CAMERA15:Preset");
    }

    private void HK_3E3D64F6833F32097ED0691809F7FF5B5B7C08F6__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA15", "cm:CONF_KBD_CONFIG_CAMERA15:Line",
        "cm:CONF_KBD_CONFIG_CAMERA15:Stream", "cm:CONF_KBD_CONFIG_CAMERA15:Preset");
    }

    /// <summary>
    /// Camera 16 receive handler; only the row keys differ from camera 1.
    /// </summary>
    private void HK_FB67DDA3B6FB46BE1435AB8F03D9EE185D93AF30__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA16", "cm:CONF_KBD_CONFIG_CAMERA16:Line",
          "cm:CONF_KBD_CONFIG_CAMERA16:Stream", "cm:CONF_KBD_CONFIG_CAMERA16:Preset");
    }

    private void HK_1A228E1CF49137C6365EE4E74F26D4D3CFC25A08__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA16", "cm:CONF_KBD_CONFIG_CAMERA16:Line",
        "cm:CONF_KBD_CONFIG_CAMERA16:Stream", "cm:CONF_KBD_CONFIG_CAMERA16:Preset");
    }

    /// <summary>
    /// Does the same reset as the first load handler, but for rows 17 to 32.
    /// </summary>
    private void HK_0C0EFAC4A356B459486D025E726522E984E6A33F__OnLoad()
    {
      // The bounds are inclusive, so 16 rows are reset, numbered 17 through 32.
      for (int i = 17; i <= 32; i++)
      {
        string line = "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Line";
        string stream = "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Stream";
        SetValueMap("1=1|2=2|3=3|4=4|5=5|6=6|7=7|8=8", line);
        SetValueMap("1=1|2=2", stream);
        Enable(true, line);
        Enable(true, stream);
        Enable(true, "cm:CONF_KBD_CONFIG_CAMERA" + (i).ToString() + ":Preset");
      }
    }

    /// <summary>
    /// Camera 17 receive handler; it sends its row through the same IP_MATRIX_CAMERAS_1_1 path as
    /// cameras 1 to 16.
    /// </summary>
    private void HK_C44ECBADBF67E52810BD27034E7A98373292045F__OnValuesReceived()
    {
      if (MultipleValue(CID))
        return;

      if (Value != "0.0.0.0")
        ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
          "CONF_KBD_CONFIG_CAMERA17", "cm:CONF_KBD_CONFIG_CAMERA17:Line",
          "cm:CONF_KBD_CONFIG_CAMERA17:Stream", "cm:CONF_KBD_CONFIG_CAMERA17:Preset");
    }

    private void HK_29E2659E1910F8D63B1B2B1CFEB7D67954365071__OnGuiAction()
    {
      ExecMethod("../IP_MATRIX_CAMERAS_1_1", "DeviceChanged", Value,
        "CONF_KBD_CONFIG_CAMERA17", "cm:CONF_KBD_CONFIG_CAMERA17:Line",
        "cm:CONF_KBD_CONFIG_CAMERA17:Stream", "cm:CONF_KBD_CONFIG_CAMERA17:Preset");
    }
  }
}
