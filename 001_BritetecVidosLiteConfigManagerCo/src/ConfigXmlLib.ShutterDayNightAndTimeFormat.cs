/*
 * Handlers for a device configuration page, in two directions: OnValuesReceived/OnLoad handlers
 * read raw device parameters and fill GUI controls (value maps, labels, enable state, values), and
 * OnGuiAction handlers copy the user's choice back into raw parameters or cache keys and save
 * them. Several controls are shared views over two raw parameters picked by a mode, such as
 * shutter over SHUTTER_SPEED/SHUTTER_AUTO and gain over AGC_MANUAL/AGC_AUTO_MAX, so each reader
 * has a matching writer using the same mode test. Composite values (resolution, date/time format,
 * time zone, export types) are joined with a separator for one control and split back into several
 * keys. Where a source value reads as multiple, the control is marked multiple instead of filled.
 * Helpers such as SetReceiverCtrlValue and UpdateTimeFormatInCache are called by name through
 * ExecMethod.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
//#CODEGENERATION# using
//#CODEGENERATION_END#

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
  public partial class ConfigXmlLib : ConfigXmlLibBase
  {

    private void HK_DC66AFEA47FDC9C9E8AC1D85269EC8C8FB2E2A12__OnValuesReceived()
    {
// Only device type 3088 gets the third FL mode; all others offer Fixed and AES only.
if (AllBicomDeviceTypesMatch(new int[] { 3088 /* bdt_dinion_ip_hd_to_cpp6_vdc */ }))
{
  SetValueMap(tr("0=Fixed|1=AES|2=FL"), "Mode");
}
else
{
  SetValueMap(tr("0=Fixed|1=AES"), "Mode");
}

// The slowest shutter entry is prepended only for WDRBLC 0 or 1. Example: mains frequency 0 and
// WDRBLC 1 gives "25=1/25|50=1/50|100=1/100|" plus the fixed tail, and WDRBLC 2 drops the 1/25
// entry.
string valueMap=""; 
int wdrMode=ConvertToInt32(Get("WDRBLC"));
// Frequency 0 selects the 25-based series; any other value selects the 30-based series.
if (GetInt("CONF_MAINS_FREQUENCY") == 0)
{
  if (wdrMode == 0 || wdrMode == 1) valueMap = "25=1/25|";
  valueMap+="50=1/50|100=1/100|";
}
else
{
  if (wdrMode == 0 || wdrMode == 1) valueMap = "30=1/30|";
  valueMap+="60=1/60|120=1/120|";
} 
valueMap+="250=1/250|500=1/500|1000=1/1000|2000=1/2000|5000=1/5000|10000=1/10000";
SetValueMap(valueMap, "ShutterTime");

bool isEnabled=false;
string label=string.Empty;
string value=string.Empty;
// Mode decides which raw parameter the shared ShutterTime control mirrors; a Mode outside 0–2
// leaves label and value empty and disables both controls.
switch (ConvertToInt32(Get("Mode")))
{
  case 0: //Fixed
    isEnabled=true;
    label=tr("Fixed shutter");
    value=Get("SHUTTER_SPEED");
    break;
  case 1: //AES
  case 2: //FL
    // In FL mode (2) both controls are disabled but still show SHUTTER_AUTO.
    isEnabled=GetInt("Mode")==1; //Sensitivity
    label=tr("Default shutter");
    value=Get("SHUTTER_AUTO");
    break;
}
Enable(isEnabled, "ShutterTime", "Sensitivity");
SetLabel(label, "ShutterTime");
Set(value, "ShutterTime");

// AGC values other than 0 and 1 leave the MAX_FIXED_GAIN label and value as they were.
int gainControlMode=GetInt("AGC");
if (gainControlMode == 0) //Fixed
{
  SetLabel(tr("Fixed gain"), "MAX_FIXED_GAIN");
  Set(Get("AGC_MANUAL"), "MAX_FIXED_GAIN");
}
else if (gainControlMode == 1) //Automatic
{
  SetLabel(tr("Maximum gain"), "MAX_FIXED_GAIN");
  Set(Get("AGC_AUTO_MAX"), "MAX_FIXED_GAIN");
}
}
/// <summary>
/// Writes the shared control back to the raw parameter that the current Mode owns, using the same
/// split as the reader above; the view's changed flag is cleared and only the raw parameter is
/// saved.
/// </summary>
private void HK_09BB05669F51C71EE8D1B8F5062A47F55FA1A80B__OnGuiAction()
{
SetChanged(false, "ShutterTime");
if (GetInt("Mode") == 0) //Fixed
{
  Set(Value, "SHUTTER_SPEED");
  Save("SHUTTER_SPEED");
}
else
{
  Set(Value, "SHUTTER_AUTO");
  Save("SHUTTER_AUTO");
}
}
/// <summary>
/// Same pattern for gain: AGC 0 stores into AGC_MANUAL, every other AGC value into AGC_AUTO_MAX.
/// </summary>
private void HK_FB9BA33E441621502B33599C634C72D849D64076__OnGuiAction()
{
SetChanged(false, "MAX_FIXED_GAIN");
if (GetInt("AGC") == 0) //Fixed
{
  Set(Get("MAX_FIXED_GAIN"), "AGC_MANUAL");
  Save("AGC_MANUAL");
}
else
{
  Set(Get("MAX_FIXED_GAIN"), "AGC_AUTO_MAX");
  Save("AGC_AUTO_MAX");
}
}
    private void HK_24CE2C0F6581A1B14044FAB99BCDE82DD91F5247__OnValuesReceived()
    {
// When Mode differs across the selection, only the threshold is marked multiple and the handler
// stops, so value maps and enable states are not touched.
if (MultipleValue("Mode"))
{
  SetMultipleValue("DayNight/SwitchBackThreshold");
  return;
}

if (AllBicomDeviceTypesMatch(new int[] { 3088 /* bdt_dinion_ip_hd_to_cpp6_vdc */ }))
{
  SetValueMap(tr("0=Color|1=Monochrome|2=Auto video|3=Auto photocell"), "Mode");
}
else
{
  SetValueMap(tr("0=Color|1=Monochrome|2=Auto"), "Mode");
}
Set(Get("NIGHT_MODE"), "Mode"); //Auto: After changing the valuemap by a different profile, it is required to set the corresponding value

// Only auto modes show a threshold: 2 reads the video level, 3 the photocell level; for 0 and 1
// the control keeps its old value and is disabled below.
switch (ConvertToInt32(Get("Mode")))
{
  case 2: Set(Get("SWITCH_LEVEL_VIDEO"), "DayNight/SwitchBackThreshold"); break;
  case 3: Set(Get("SWITCH_LEVEL_PHOTO"), "DayNight/SwitchBackThreshold"); break;
}

//----------------------------------------------
switch (GetInt("NIGHT_MODE"))
{
  // Enable states are keyed on NIGHT_MODE, which was just copied into Mode, so both agree;
  // photocell mode keeps the threshold but disables Priority.
  case 0: //Color
    Enable(false, "DayNight/SwitchBackThreshold", "DayNight/Priority", "IR_CONTRAST", "ColorBurst");
    break;
  case 1: //Monochrome
    Enable(false, "DayNight/SwitchBackThreshold", "DayNight/Priority");
    Enable(true, "IR_CONTRAST", "ColorBurst");
    break;
  case 2: //Auto video
    Enable(true, "DayNight/SwitchBackThreshold", "DayNight/Priority", "IR_CONTRAST", "ColorBurst");
    break;
  case 3: //Auto photocell
    Enable(true, "DayNight/SwitchBackThreshold", "IR_CONTRAST", "ColorBurst");
    Enable(false, "DayNight/Priority");
    break;
}
}
private void HK_9EC88CC30CAD58029D9FD32AEF409939C448C7B5__OnGuiAction()
{
// Saving and then reloading the whole page reruns the received handlers, so the value map and
// enable states follow the new mode.
Set(Value, "NIGHT_MODE");
SetChanged(false, "NIGHT_MODE", "Mode");
Save("NIGHT_MODE");
Reload("PAGE");
}
private void HK_955E9994B1AFAEFD4DFEC4169546F64179455E89__OnGuiAction()
{
// The threshold is stored per source: mode 3 writes SWITCH_LEVEL_PHOTO and every other mode
// SWITCH_LEVEL_VIDEO, so a threshold edited in mode 2 lands where the reader shows it.
SetChanged(false, CID);

switch (ConvertToInt32(Get("Mode")))
{
  case 3: // Auto photo cell mode
    Set(Get("DayNight/SwitchBackThreshold"), "SWITCH_LEVEL_PHOTO");
    Save("SWITCH_LEVEL_PHOTO");
    break;
  default: // All other modes
    Set(Get("DayNight/SwitchBackThreshold"), "SWITCH_LEVEL_VIDEO");
    Save("SWITCH_LEVEL_VIDEO");
    break;
}
Reload(CID);
}
private void HK_DC8E095066C4ED4D2BCE00214E4A14D794F334B4__OnLoad()
{ 
// "2X Dynamic" is offered only when any of these four system flags is true; keys 0, 1 and 3 are
// the same in both maps.
if (ConvertToBool(GetSysVal("$bdt_flexidome_ndn_498_p_iva")) || ConvertToBool(GetSysVal("$bdt_flexidome_ndn_498_p")) || ConvertToBool(GetSysVal("$bdt_nei_30_ir_imager")) || ConvertToBool(GetSysVal("$bdt_dinion_nbn_498_p_iva")))
{
  SetValueMap("0=Off|1=XF Dynamic|2=2X Dynamic|3=Smart BLC", "DynamicEngine");
}
else
{
  SetValueMap("0=Off|1=XF Dynamic|3=Smart BLC", "DynamicEngine");
}
}
private void HK_E81AE73968F396FCC151E8003697CBCB91F34EDC__OnGuiAction()
{
OpenInBrowser(GetSysVal("$device_http_url"),"lenswizard.htm");
}
private void HK_9486DEF53A3E04100C61920F7ACCFCF4CA740697__OnGuiAction()
{
  DialogResult result;
  // ShowDialog's result is cast to DialogResult; the command is sent only on Yes, and any other
  // answer sends nothing.
  result = (DialogResult)ShowDialog("MessageBox", tr("Do you really want to reset all camera settings?"), tr("Warning"), "YesNo", "Warning");
  if (result == DialogResult.Yes)
  {
    Send("bicom:0002017080us");
  }
}
    private void HK_B850581EF8BE63176A32C56DFB586D7DAE0A0D15__OnValuesReceived()
    {
// Two device-type groups get a fixed map, load IO_OUTPUT_SOURCE, clear the changed flag and
// disable the button set; any other device type leaves the control marked multiple.
if (AllBicomDeviceTypesMatch(738988049, 755765265, 3092))
{
  SetValueMap(tr("0=External device|1=MOTION+/IVA|3=IR filter toggle|2=Monochrome mode"), CID); // non NDI
  Set(Get("IO_OUTPUT_SOURCE"), CID);
  SetChanged(false, CID);
  Enable(false, "$buttonset");
}
else
{
  if (AllBicomDeviceTypesMatch(738988563, 755765779)) 
  {
    SetValueMap(tr("0=External device|1=MOTION+/IVA"), CID); // NDI
    Set(Get("IO_OUTPUT_SOURCE"), CID);
    SetChanged(false, CID);
    Enable(false, "$buttonset");
  }
  else
  {
    SetMultipleValue(CID);
  }      	
}
}
private void HK_298D3BE13EE753ED8A8A95D1A6B96DA79E7C4854__OnGuiAction()
{
// Only marks the raw parameter changed for a later save; unlike the similar handler below, it does
// not enable $buttonset.
Set(Value, "IO_OUTPUT_SOURCE");
SetChanged(true, "IO_OUTPUT_SOURCE");
}
    /// <summary>
    /// Same shutter and gain logic as the first handler, but for DefaultShutterTime/MaxGain, with
    /// the frame series picked by the $g4ad_ispal flag and each mode setting enable states itself.
    /// </summary>
    private void HK_213F265F3E7DD37C072FC1C399810ACCBBF8C381__OnValuesReceived()
    {
string valueMap=""; 
int wdrMode=ConvertToInt32(Get("WDRBLC"));
// PAL true gives the 25-based series, e.g. WDRBLC 0 yields "25=1/25|50=1/50|100=1/100|..."; false
// gives the 30-based one.
if (ConvertToBool(GetSysVal("$g4ad_ispal")))
{
  if (wdrMode == 0 || wdrMode == 1)
  {
    valueMap = "25=1/25|";
  }
  valueMap+="50=1/50|100=1/100|";
}
else
{
  if (wdrMode == 0 || wdrMode == 1)
  {
    valueMap = "30=1/30|";
  }
  valueMap+="60=1/60|120=1/120|";
}
valueMap+="250=1/250|500=1/500|1000=1/1000|2000=1/2000|5000=1/5000|10000=1/10000";
SetValueMap(valueMap, "DefaultShutterTime");

// Mode values outside 0–2 leave both controls' enable state, label and value unchanged; FL
// disables both controls.
switch (GetInt("Mode"))
{
  case 0: //Fixed
    Enable(true, "DefaultShutterTime");
    Enable(false, "Sensitivity");
    SetLabel(tr("Fixed shutter"), "DefaultShutterTime");
    Set(Get("SHUTTER_SPEED"), "DefaultShutterTime");
    break;
  case 1: //AES
    Enable(true, "DefaultShutterTime");
    Enable(true, "Sensitivity");
    SetLabel(tr("Default shutter"), "DefaultShutterTime");
    Set(Get("SHUTTER_AUTO"), "DefaultShutterTime");
    break;
  case 2: //FL
    Enable(false, "DefaultShutterTime");
    Enable(false, "Sensitivity");
    SetLabel(tr("Default shutter"), "DefaultShutterTime");
    Set(Get("SHUTTER_AUTO"), "DefaultShutterTime");
    break;
}

int gainControlMode=GetInt("AGC");
if (gainControlMode == 0) //Fixed
{
  SetLabel(tr("Fixed gain"), "MaxGain");
  Set(Get("AGC_MANUAL"), "MaxGain");
}
else if (gainControlMode == 1) //Automatic
{
  SetLabel(tr("Maximum gain"), "MaxGain");
  Set(Get("AGC_AUTO_MAX"), "MaxGain");
}
}
private void HK_A83C1CEB4CD0F9E2C4809A89C274BD7A2A25373D__OnValuesSaved()
{
// After saving, the sibling Exposure page is reloaded so its views pick up the new values.
Reload("../Exposure");
}
private void HK_54218A8AD2AB232FBF60B63E8F7377A85473B410__OnGuiAction()
{
Save("Mode");
}
private void HK_A7A6EC437ED3854FEECE95FBE7D84F453645C593__OnGuiAction()
{
SetChanged(false, "DefaultShutterTime");
// Mode 0 stores into SHUTTER_SPEED, any other mode into SHUTTER_AUTO, matching the reader's split.
if (ConvertToInt32(Get("Mode")) == 0) //Fixed
{
  Set(Value, "SHUTTER_SPEED");
  Save("SHUTTER_SPEED");
}
else
{
  Set(Value, "SHUTTER_AUTO");
  Save("SHUTTER_AUTO");
}
}
private void HK_7E27114636880F689907CC5B1F1835F020A112BA__OnGuiAction()
{
// AGC is saved first, then both raw gain parameters and the MaxGain view are reloaded so the view
// switches to the parameter of the new mode.
Save("AGC");
Reload("AGC_AUTO_MAX", "AGC_MANUAL", "AGC", "MaxGain");
}
private void HK_21A0B71E10941D1E582E3FACA2EF0EDB9C8DF14D__OnGuiAction()
{
SetChanged(false, "MaxGain");
if (ConvertToInt32(Get("AGC")) == 0) //Fixed
{
  Set(Get("MaxGain"), "AGC_MANUAL");
  Save("AGC_MANUAL");
}
else //Auto
{
  Set(Get("MaxGain"), "AGC_AUTO_MAX");
  Save("AGC_AUTO_MAX");
}
}
private void HK_78BF31CA63AF202499AC9F8665C5D7CA6D11FCDE__OnGuiAction()
{
OpenInBrowser(GetSysVal("$device_http_url"),"backfocus.htm");
}
private void HK_8E9033428EC2848C977E56E8BDECF12E2128E620__OnValuesReceived()
{
Set(Get("IO_OUTPUT_SOURCE"), CID);
}
private void HK_F119A52D58E165C0B5C2E1D0177DF8CB833AAEBF__OnGuiAction()
{
Set(Value, "IO_OUTPUT_SOURCE");
SetChanged(true, "IO_OUTPUT_SOURCE");
Enable(true, "$buttonset");
}
private void HK_5897124311863B9D43E852E54A06BF3C2889D9E5__OnGuiAction()
{
//Use of start parameter because device doesnt set startpage from url by its own
OpenInBrowser(GetSysVal("$device_http_url")+"&config_start=1");
}
private void HK_A58A193615EA3D582363BF6F2B2CE9E55D3A2B84__OnLoad()
{
// An empty tool path disables the launch button, so ExecApp is only reachable when a path is set.
if (GetSysVal("$divar_ct_exe").Length == 0)
{
  Enable(false, "RUN_DIVAR_CONFIG_TOOL");
}
}
private void HK_BF9283A62C03F13EB1138D90532EAE39D2D3C963__OnGuiAction()
{
ExecApp("divar_ct_exe");
}
private void HK_83EFE630343836F0B98CDB4064972D5197CD3E87__OnGuiAction()
{
OpenInBrowser(GetSysVal("$device_http_url"));
}
private void HK_53907C2B664452BC87F211DEF3B62C78C1704BA6__OnValuesReceived()
{
  // Builds a pipe-joined list from two CMET flags: both "1" gives "DAV|ASF", only ASF gives "ASF",
  // neither gives "". Either flag being multiple marks the control multiple and stops.
  string type = "";

  string v = Get("CMET", "ExportType.DAV");
  if (v == "__MULTIPLE__")
  {		
    SetMultipleValue("ExportType");
    return;
  }
  else if (v == "1")
  {
    type = "DAV";
  }

  v = Get("CMET", "ExportType.ASF");
  if (v == "__MULTIPLE__")
  {		
    SetMultipleValue("ExportType");
    return;
  }
  else if (v == "1")
  {
    if (type.Length > 0) type += "|";
    type += "ASF";
  }

  Set(type, "ExportType");
}
private void HK_9794E505D5359AA315E3ECEEB1E32CB3F51C8102__OnGuiAction()
{
  // Substring tests split the joined value back: "DAV|ASF" sets both flags to "1", and a type not
  // present is written "0".
  string v = Value;
  string davValue = v.Contains("DAV") ? "1" : "0";
  SetByKey(davValue, "ExportType.DAV", "CMET");

  string asfValue = v.Contains("ASF") ? "1" : "0";
  SetByKey(asfValue, "ExportType.ASF", "CMET");

  // The view's flag is cleared because the two cache keys now hold the value.
  SetChanged(false, CID);
}
private void HK_08AB52C66E9A946E5AB3264D08344E0DB537E49D__OnGuiAction()
{
  DialogResult result;
  result = (DialogResult)ShowDialog("MessageBox", tr("Do you really want to reboot the device?"), tr("Warning"), "YesNo", "Warning");
  if (result == DialogResult.Yes)
  {
    ResetDevice(0);
  }
}
    private void HK_2E654E65973D28C6A36C147B39BB26CB63F68E80__OnValuesReceived()
    {
// Joins the three parts with 'x', e.g. 1920, 1080 and 60 become "1920x1080x60"; any part being
// multiple marks the control multiple.
string w = Get("../CMG/CGI", "VideoOut[0].Mode.Width");
string h = Get("../CMG/CGI", "VideoOut[0].Mode.Height");
string r = Get("../CMG/CGI", "VideoOut[0].Mode.RefreshRate");
if (w == "__MULTIPLE__" || h == "__MULTIPLE__" || r == "__MULTIPLE__")
{		
  SetMultipleValue("Resolution");
 	return;
}

Set(w + "x" + h + "x" + r, "Resolution");
}
    private void HK_C714589BFE61F149082A6829FD80E59593AF444D__OnValuesSaved()
    {
// After values are saved the device is reset with 5000, where the reboot prompt passes 0.
ResetDevice(5000);
}
private void HK_3A19233F7151C85C74967474B0231B78069E6660__OnGuiAction()
{
  // Exactly three parts are required; anything else returns before any cache key or the changed
  // flag is touched.
  string[] values = Get(CID).Split('x');
  if (values.Length != 3) return;
  SetByKey(values[0], "VideoOut[0].Mode.Width", "../CMG/CGI");
  SetByKey(values[1], "VideoOut[0].Mode.Height", "../CMG/CGI");
  SetByKey(values[2], "VideoOut[0].Mode.RefreshRate", "../CMG/CGI");
  SetChanged(false, CID);
}
    private void HK_A3DAE3435BCE5F8E916E612CD642B1A967E8C6FC__OnValuesReceived()
    {
SetValueMap(Get("../CMG/CMN", "VMTimeZones"), "TimeZone");

string timeFormat = Get("../CMG/CML", "Locales.TimeFormat");
if (timeFormat == "__MULTIPLE__")
{		
  SetMultipleValue(new string[] {"DateFormat", "TimeFormat"});
  return;
}

// The cached value holds date and time formats separated by one space; any other part count, e.g.
// a format containing a space, leaves both controls unchanged.
string[] formats = timeFormat.Split(' ');
if (formats.Length == 2)
{
  Set(formats[0], "DateFormat");
  Set(formats[1], "TimeFormat");
}
}
private void HK_E0A103BD70035B1ED56C3F93769045EFF5B42774__UpdateTimeFormatInCache()
{
// Rejoins both controls with one space, the inverse of the split in the reader, so changing only
// one half still writes the full pair.
string timeFormat = Get("DateFormat") + " " + Get("TimeFormat");

//update cache:
//This has to be a different cache than the dateTime/timeformat cache because of data isolation in CGI. Otherwise the value will be overwritten after the next GET request.
SetByKey(timeFormat, "Locales.TimeFormat", "../CMG/CML");
}
private void HK_5E97E7390E506F20C7B4C564EB37794AA93127D3__OnGuiAction()
{
//we need to update the time format in cache e.g. if user only changed "DateFormat", we have to set "TimeFormat" again (before save button action is triggered) because of multiple choice in cgi value
ExecMethod(".", "UpdateTimeFormatInCache");
}
private void HK_458A50F91397F694C965EFCE5284FFB46D10296F__OnGuiAction()
{
  // The control value is "zone#description"; anything other than two parts, e.g. a '#' inside the
  // description, writes nothing.
  string[] v = Get(CID).Split('#');
  if (v.Length != 2) return;
  SetByKey(v[0], "NTP.TimeZone", "../CMG/CMN");
  SetByKey(v[1], "NTP.TimeZoneDesc", "../CMG/CMN");
  SetChanged(false, CID);
}
    private void HK_50A36FF9B56F5D7E91CF45AFADE93E516E3E6306__OnValuesReceived()
    {
// Only the zone is checked for multiple; the description is joined as read.
string timeZone=Get("../CMG/CMN", "NTP.TimeZone");
string description=Get("../CMG/CMN", "NTP.TimeZoneDesc");
if (timeZone == "__MULTIPLE__")
{		
  SetMultipleValue("../DateTime/TimeZone");
}
else
{
  Set(timeZone + "#" + description, "../DateTime/TimeZone");
}
}
private void HK_EEB5842BF4B5F1E002B3249DA548D8A123BCC6C4__OnValuesReceived()
{
// Fills the three receiver controls, indices 0–2, each through the same helper with the index
// passed as a string.
ExecMethod(CID, "SetReceiverCtrlValue", "0");
ExecMethod(CID, "SetReceiverCtrlValue", "1");
ExecMethod(CID, "SetReceiverCtrlValue", "2");
}
private void HK_D2A5D415F827F133C161ECBBEDA9754D40F9CB02__SetReceiverCtrlValue(string index)
{
  string receiverPath = "Email.Receivers[" + index + "]";
  string receiverName = "Receiver" + index;
    
  string v = Get("CGI", receiverPath);
  if (v == "__MULTIPLE__")
  {      
    SetMultipleValue(receiverName);
    return;
  }
  string value = "";
  // The device stores "none" for an unset receiver; it is shown as an empty field.
  if (v != "none")
  {
    value = v;
  }
  Set(value, receiverName);
}
private void HK_765AD0AB77D7A7BB17F8D8C5F2CF36A281C1C413__SetReceiverVCValue(string index)
{
  string receiverPath = "Email.Receivers[" + index + "]";
  string receiverName = "Receiver" + index;
        
  string v = Get(receiverName);

  // Inverse of the reader: a null or empty field writes "none", so clearing a field clears the
  // receiver.
  string h=v;
  if (string.IsNullOrEmpty(v)) {
    h="none";
  }

  SetByKey(h, receiverPath, "CGI");
  SetChanged(false, receiverName);
}
private void HK_AC230692ADD2CF7BFF3DB2870A277DD92788EC06__OnGuiAction()
{
// Each receiver control calls the shared helper with its own index.
ExecMethod(".", "SetReceiverVCValue", "0");
}
private void HK_5DBBF28E943880BCB555394E361C004C13D6721D__OnGuiAction()
{
ExecMethod(".", "SetReceiverVCValue", "1");
}
private void HK_C577B3052DD490747BF999E9A0347468292327E7__OnGuiAction()
{
ExecMethod(".", "SetReceiverVCValue", "2");
}
    private void HK_05E10CFE142A871C14D68D9E7628B94426096E6E__OnValuesReceived()
    {
// Orientation is filled only on devices that have the ORIENTATION parameter.
if (Exists("ORIENTATION")) 
{
  if (MultipleValue( "ORIENTATION" ))
  {
    SetMultipleValue("Orientation");
  }
  else
  {
    Set(Get("ORIENTATION"), "Orientation");
  }
}

//Disable third option for VF
if (MultipleValue("CONF_VIDEO_INPUT_FORMAT_EX"))
{
  SetMultipleValue("BaseFramerate", "MAX_FRAME_RATE");
}
else
{
  // Byte 1 encodes base rate and frame limit: odd means BaseFramerate 0, even 1; only 9 and 10 set
  // MAX_FRAME_RATE 1. Example: 11 gives 0/0 and 12 gives base 1, max 0.
  byte opMode=GetByte("CONF_VIDEO_INPUT_FORMAT_EX", 1); //VF
  Set(opMode%2==1 ? 0 : 1, "BaseFramerate"); //Odd mode is 50Hz, even mode 60Hz
  switch (opMode)
  {
    case 9: //50:25
    case 10: //60:30
      Set(1, "MAX_FRAME_RATE");
      break;
    default:
      Set(0, "MAX_FRAME_RATE");
      break;
  }
}

SetAttribute(GetTooltipStringRestoreSettings(), "tooltiptext", "RestoreSettings");
SetAttribute(GetTooltipStringFactoryDefault(), "tooltiptext", "FactoryDefault");
}
private void HK_C92AF6689D1E559B7CF2CC08468286D3053EA539__SaveFrameFormat()
{
// Byte -2 is set to 0 before the mode byte is chosen.
SetByte(0, "CONF_VIDEO_INPUT_FORMAT_EX", -2);
int frameRate = ConvertToInt32(Get("MAX_FRAME_RATE"));
int base50_60 = ConvertToInt32(Get("BaseFramerate"));

// Inverse of the reader: the two settings map to mode byte 9–12, e.g. MAX_FRAME_RATE 1 with
// BaseFramerate 1 gives 10; any other combination leaves byte 1 unchanged.
if (frameRate == 1 && base50_60 == 0) //50:25
{
  SetByte(9, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
}
else if (frameRate == 1 && base50_60 == 1) //60:30
{
  SetByte(10, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
}
else if (frameRate == 0 && base50_60 == 0) //50
{
  SetByte(11, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
}
else if (frameRate == 0 && base50_60 == 1) //60
{
  SetByte(12, "CONF_VIDEO_INPUT_FORMAT_EX", 1);
}
// The parameter is marked changed and saved even when no branch matched.
SetChanged(true, "CONF_VIDEO_INPUT_FORMAT_EX");
Save();
}
  }
}
