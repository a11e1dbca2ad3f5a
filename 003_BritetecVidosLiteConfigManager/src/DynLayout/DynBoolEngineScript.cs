/*
 * Edits the alarm task script of a set of devices through dynamic layout controls. LoadValues
 * reads each device's compressed script, ten alarm connection IP strings, ten remote passwords and
 * a few camera values, and AddValue decompresses and parses each script into a BesManager for that
 * device. Once the counted reads have answered, OnValuesLoaded adds any missing template sections,
 * and SetValueToControl copies section contents onto the registered controls, or fixed defaults
 * where a section is empty. OnValueChanged records changed section names in m_sectionChanged;
 * SaveValues then writes either the hand-edited $SourceCode text or sections rebuilt from control
 * values, and CheckSaveStatus handles the device replies that MessageReceived counts. SendEmailNow
 * writes a throwaway mailing script, and CheckSaveStatus then puts back the kept scripts through
 * SaveOrigValues.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System;

using System.CodeDom.Compiler;
using System.Diagnostics;

using Microsoft.CSharp;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.BoolEngineScript;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Logging;
using static Britetec.VidosLite.ConfigManager.Utility.VersionTools;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Webcenter logic to control boolenginescript.
    /// </summary>
    public class DynBoolEngineScript : DynControlManager<object>, IMessageConsumer
    {
        /// <summary>
        /// The opcodes come in pairs. The lower value reads a value and is the one whose messages
        /// MessageReceived accepts. The value one higher is passed to WriteDeviceValue by the save
        /// paths. The script pair uses number 0; the connection string and password pairs use slot
        /// numbers 1 to 10.
        /// </summary>
        private const OpCode OpCodeBoolEngineScript = (OpCode)0x09F30C30;
        private const OpCode OpCodeBoolEngineScriptWrite = (OpCode)0x09F30C31;
        private const OpCode OpCodeAlarmConnectToIpStr = (OpCode)0x00811030;
        private const OpCode OpCodeAlarmConnectToIpStrWrite = (OpCode)0x00811031;
        private const OpCode OpCodeRemotePassword = (OpCode)0x010C1030;
        private const OpCode OpCodeRemotePasswordWrite = (OpCode)0x010C1031;
        /// <summary>
        /// Passed to device.GetDeviceValue to get a device's own connection IP strings when the
        /// shared slot containers hold differing values. The result is indexed by slot number,
        /// which is the list index plus one.
        /// </summary>
        private const ushort CommandAlarmConnectToIp = 0x0081;

        /// <summary>
        /// Lower boundary of the flat input list that SetBesVCAInputID and SetVcaInputID translate.
        /// With 4 alarm inputs and 4 virtual ones, indices 0 to 3 mean Input(1) to Input(4), 4 to 7
        /// mean VirtualAlarm(1) to VirtualAlarm(4), and 8 means NightMode. It stays 0 unless a
        /// caller sets it.
        /// </summary>
        private int m_numberOfAlarmInputs = 0;
        public int NumberOfAlarmInputs { get { return m_numberOfAlarmInputs; } set { m_numberOfAlarmInputs = value; } }
        /// <summary>
        /// Width of the VirtualAlarm block in the flat input list. CreateIfStatements also uses it
        /// as the number of VirtualAlarm if-statements it adds for version 4 scripts.
        /// </summary>
        private int m_numberOfVirtualAlarmInputs = 4;
        public int NumberOfVirtualAlarmInputs { get { return m_numberOfVirtualAlarmInputs; } set { m_numberOfVirtualAlarmInputs = value; } }

        /// <summary>
        /// Recomputed at the end of LoadValues from the accepted devices. It picks the connection
        /// template in CreateSectionConnect, the defaults for RemoteLine and LocalLine, and whether
        /// the RemoteLine or the LocalLine control decides if the coder control is enabled.
        /// </summary>
        private bool m_isEncoder = true;
        /// <summary>
        /// Static, so every instance shares the one ClassInfo that the getter below builds on first
        /// use.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Status put on a control whose script or section fails its checksum in SetValueToControl.
        /// Reset and OnCoverClicked remove it again through ClearStatus.
        /// </summary>
        public static StatusInfo InvalidChecksum = new StatusInfo(ControlStatus.Locked, null, tr("Alarm task script has been edited manually. \nAny changes on this page result in overwriting of all manual editing. \nClick on the icon to enable editing."));

        public override ClassInfo ClassInfo
        {
            get
            {
                // Built lazily on first access and kept afterwards. Both creation delegates point
                // at the same factory, so forms and web pages get the same kind of manager.
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();
                    m_classInfo.SetName("boolenginescript");
                    m_classInfo.SetProperties(DCProperties.CoverGroupOnError);

                    m_classInfo.createControl = CreateDynControlParams;
                    m_classInfo.createWebControl = CreateDynControlParams;
                }
                return m_classInfo;
            }
        }

        /// <summary>
        /// The attributes are ignored. Each call returns a fresh manager with its own script state.
        /// </summary>
        public static IDynControl CreateDynControlParams(Attributes a)
        {
            return new DynBoolEngineScript();
        }

        /// <summary>
        /// Every text passes through the translator under the fixed context name
        /// "DynBoolEngineScript".
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("DynBoolEngineScript", text);
        }

        /// <summary>
        /// Field initializers have already run when this body runs, but the two ten-slot arrays
        /// still hold null entries. Each slot must get its StringValueContainer here before
        /// LoadValues, Reset or SaveValues index into it. Auto-save is switched off, so values are
        /// written only through SaveValues.
        /// </summary>
        public DynBoolEngineScript() : base()
        {
            m_control = new object();
            SupportAutoSave = false;
            for (int i = 0; i < 10; i++)
            {
                m_svcAlarmConnectToIpStr[i] = new StringValueContainer();
                m_svcRemotePassword[i] = new StringValueContainer();
            }
        }

        /// <summary>
        /// Cleared by LoadValues as soon as one accepted device is not in the Authenticated state.
        /// While it is false, SetValueToControl gives the $SourceCode control no script text.
        /// </summary>
        bool m_authenticationValid = true;
        /// <summary>
        /// Devices accepted by the filter in LoadValues, in their load order. Every save, create
        /// and fill loop walks this list. $SetDefaultSourceCode shows the source of the first
        /// entry.
        /// </summary>
        ArrayList m_devices = new ArrayList();
        /// <summary>
        /// Keys and values are the same section name, taken from the text before the first '.' of a
        /// control key. It decides which sections SaveSection rebuilds, which ones
        /// RemoveAutoGeneratedCode strips, which ones get default keywords in CreateSectionsIfEmpty
        /// and which controls ValidateGuiValues checks.
        /// </summary>
        Dictionary<string, string> m_sectionChanged = new Dictionary<string, string>();

        /// <summary>
        /// The script id is compared exactly in AddValue. The connection and password ids are
        /// compared with StartsWith, so a read id that carries more text after these prefixes still
        /// matches.
        /// </summary>
        string EVENT_SCRIPT = "rcpp:09F30C30n0";
        string ALARM_CONNECT_TO_IP_STR = "rcpp:00811030n";
        string REMOTE_PASSWORD = "rcpp:010C1030n";

        /// <summary>
        /// MessageReceived sets Error when a device reply flags a problem, and CheckSaveStatus then
        /// takes the error path instead of reporting success.
        /// </summary>
        public enum SaveMessageStatus
        {
            Unknown,
            OK,
            Error
        }

        /// <summary>
        /// Tracks the two-step send-now sequence. SendEmailNow sets SendDummy. When that write
        /// completes, CheckSaveStatus calls SaveOrigValues, which sets Restore. When the restore
        /// write completes, the state goes back to Unknown and the save is reported.
        /// </summary>
        public enum SendEmailNowStatus
        {
            Unknown,
            SendDummy,
            Restore
        }

        /// <summary>
        /// Text taken from the device reply, from byte 8 onward, when the reply flags an error.
        /// CheckSaveStatus puts it on the controls as an error message.
        /// </summary>
        string m_saveMessageText = string.Empty;
        SendEmailNowStatus m_sendEmailNowStatus = SendEmailNowStatus.Unknown;
        /// <summary>
        /// Set when the user edits, resets or re-checksums the raw source. While it is true,
        /// SaveValues compresses the $SourceCode text as it stands instead of rebuilding sections,
        /// and RWError passes every error on.
        /// </summary>
        bool m_besSourceCodeChanged = false;

        /// <summary>
        /// One parsed script per device. AddValue adds an entry only when the device has none yet,
        /// and Reset clears the map. A device missing here is skipped by every save and fill loop.
        /// </summary>
        Dictionary<IDevice, BesManager> m_besManager = new Dictionary<IDevice, BesManager>();
        internal Dictionary<IDevice, BesManager> BesManager { get { return m_besManager; } }

        Dictionary<IDevice, StringValueContainer[]> m_alarmConnectToIpStrByDevice = new Dictionary<IDevice, StringValueContainer[]>();
        Dictionary<IDevice, StringValueContainer[]> m_remotePasswordByDevice = new Dictionary<IDevice, StringValueContainer[]>();
        /// <summary>
        /// Created in LoadValues for PTZ devices with a capacity of 128 or 256, depending on the
        /// device type. AddValue fills it from the preposition read, and it is exposed through
        /// BiComValPrePositionCollection.
        /// </summary>
        Dictionary<IDevice, BiComValPrePosition> m_biComValPrePositionCollection = new Dictionary<IDevice, BiComValPrePosition>();

        SaveMessageStatus m_saveMessageStatus = SaveMessageStatus.Unknown;
        /// <summary>
        /// Last day mode value read from each device. It becomes the default day payload when the
        /// modeSchedule section is empty.
        /// </summary>
        Dictionary<IDevice, ushort> m_dayMode = new Dictionary<IDevice, ushort>();
        /// <summary>
        /// For each device, maps a control ID to the first value loaded for it. When a control
        /// shows several values, the save paths call GetBackupValue to write each device's own
        /// value back instead of the shown text.
        /// </summary>
        Dictionary<IDevice, Hashtable> m_valueBackup = new Dictionary<IDevice, Hashtable>();
        /// <summary>
        /// Devices whose script write still awaits a reply. MessageReceived ignores other devices
        /// and removes a device when it counts its reply, so only one reply per device is counted
        /// for each write.
        /// </summary>
        HashSet<IDevice> m_messageDevices = new HashSet<IDevice>();

        /// <summary>
        /// Templates for empty sections, each holding only a start marker line and an end marker
        /// line. They are parsed with a start position of 4, which is just past the four characters
        /// of the leading //{{.
        /// </summary>
        string SECTION_CONNECT = "//{{connect_start\n//}}connect_end";
        string SECTION_RELAIS = "//{{relais_start\n//}}relais_end";
        string SECTION_EMAIL = "//{{email_start\n//}}email_end";
        string SECTION_FTP = "//{{ftp_start\n//}}ftp_end";
        string SECTION_DEC_AUTOCONNECT = "//{{dec_autoconnect_start\n//}}dec_autoconnect_end";
        string SECTION_VCA = "//{{vca_start\n//}}vca_end";
        string SECTION_ALARM_RULES = "//{{alarmrules_start\n//}}alarmrules_end";
        string SECTION_ALARM_INPUTS = "//{{alarminputs_start\n//}}alarminputs_end";
        string SECTION_MODESCHEDULE = "//{{modeSchedule_start\n//}}modeSchedule_end";
        string SECTION_REFOCUS_SCHEDULE = "//{{refocusSchedule_start\n//}}refocusSchedule_end";

        /// <summary>
        /// Used only by SendEmailNow, so that the throwaway script sends its mail without waiting
        /// for an alarm.
        /// </summary>
        string IF_TRUE_THEN_MAIL = "if(true)then mail;";

        /// <summary>
        /// These three lines are parsed in SetBesPostingInterval to add a posting timer: the Low
        /// value is replaced by the interval, and TempState(1) then drives the posting.
        /// </summary>
        string OPERATION_MODE = "OperationMode modeJpeg:={Low(0)High(1)};";
        string TEMPSTATE_MODEJPEG = "TempState(1):=modeJpeg;";
        string IF_TEMPSTATE_THEN_POSTING = "if(TempState(1))then posting;";
        /// <summary>
        /// Default AlarmMail keyword. The _v2 form adds VCAOverlay(false) and is used for firmware
        /// 1586 and later.
        /// </summary>
        string SECTION_EMAIL_ALARMMAIL = "AlarmMail mail:={IP(\"\")To(\"\")Layout(Standard)Camera()From(\"\")Login(\"\")Password(\"\")};";
        string SECTION_EMAIL_ALARMMAIL_v2 = "AlarmMail mail:={IP(\"\")To(\"\")Layout(Standard)Camera()From(\"\")Login(\"\")Password(\"\")VCAOverlay(false)};";
        /// <summary>
        /// Connection templates for encoders. The _v2 form adds VideoSubstitute(true) and is used
        /// from SWVersionInt 1376. The decoder form names RemoteLine and LocalDirection(In).
        /// CreateSectionConnect appends the slot number to the instance name con.
        /// </summary>
        string SECTION_CONNECT_CONNECTION = "Connection con:={IP()Protocol(UDP)LocalLine(1)SSL(false)Audio(false)RemotePort(80)LocalDirection(Out)};";
        string SECTION_CONNECT_CONNECTION_v2 = "Connection con:={IP()Protocol(UDP)LocalLine(1)SSL(false)Audio(false)RemotePort(80)LocalDirection(Out)VideoSubstitute(true)};";
        string SECTION_CONNECT_CONNECTION_DECODER = "Connection con:={IP()Protocol(UDP)RemoteLine(1)SSL(false)Audio(false)RemotePort(80)LocalDirection(In)};";
        /// <summary>
        /// JpegPosting templates chosen by firmware in CreateSectionsIfEmpty: V632 from 1586, V560
        /// from 1376, and this IP/Login/Password form below that.
        /// </summary>
        string SECTION_FTP_JPEGPOSTING = "JpegPosting posting:={IP(\"\")Login(\"\")Password(\"\")Suffix(Overwrite)Path(\"\")Format(Small)Camera()};";
        string SECTION_FTP_JPEGPOSTING_V560 = "JpegPosting posting:={Account(\"\")Suffix(Overwrite)Format(Small)Camera()};";
        string SECTION_FTP_JPEGPOSTING_V632 = "JpegPosting posting:={Account(\"\")Suffix(Overwrite)Format(Small)Camera()VCAOverlay(false)};";

        /// <summary>
        /// Masks every quoted Password argument before a script is logged. For example
        /// Password("abc") becomes Password("***"). Null or empty input is returned unchanged.
        /// </summary>
        private static string HidePasswords(string sourceCode)
        {
            if (string.IsNullOrEmpty(sourceCode)) { return sourceCode; }
            return Regex.Replace(sourceCode, "Password\\(\"[^\"]*\"\\)", "Password(\"***\")");
        }

        /// <summary>
        /// Runs after the send-now script has been written. It writes back the script of every
        /// device that has a parsed manager, generated from that manager. SendEmailNow builds its
        /// own BesManager, so these managers still hold the scripts from before the test mail.
        /// Setting Restore makes the next completed save report success and end the sequence.
        /// </summary>
        private void SaveOrigValues()
        {
            byte[] compressedResult = null;
            BeginSave();
            m_saveMessageStatus = SaveMessageStatus.Unknown;
            m_saveMessageText = "";
            m_sendEmailNowStatus = SendEmailNowStatus.Restore;
            foreach (IDevice device in m_devices)
            {
                if (m_besManager.ContainsKey(device))
                {
                    m_requestCount++; // for sending original script source
                    m_requestCount++; // for compiling
                    // Listed as awaiting a reply, so that MessageReceived counts this device's
                    // answer toward SavedCount.
                    m_messageDevices.Add(device);
                    bool compressionOk = true;
                    try
                    {
                        string sourcecode = m_besManager[device].GetSourceCode();
                        CmLog.Log(LoggingCategory.BoolEngineScript, HidePasswords(sourcecode));
                        compressedResult = MSCompression.Compress(ConvertArray.FromStringUTF8(sourcecode));
                    }
                    catch (CompressionException e)
                    {
                        CmLog.Log(LoggingType.Error, e.Message);
                        compressionOk = false;
                    }
                    // Nothing is written for a device whose script failed to compress. The failure
                    // has already been logged.
                    if (compressionOk)
                    {
                        device.WriteDeviceValue(OpCodeBoolEngineScriptWrite, 0, compressedResult, new ValueOptions(this));
                    }
                }
            }
            EndSave();
        }

        /// <summary>
        /// Rebuilds one changed section of one device from the control values. The relais and
        /// alarmrules sections are saved by their own section classes, and only when GetSection
        /// returns that subclass. A name not listed here triggers a debug assertion and does
        /// nothing.
        /// </summary>
        private void SaveSection(IDevice device, string section)
        {
            switch (section)
            {
                case "email":
                    SaveSectionEmail(device);
                    break;
                case "relais":
                    BesSectionRelais relaisSection = GetSection(device, section) as BesSectionRelais;
                    if (relaisSection == null) { break; }
                    relaisSection.Save(device, m_registeredControlsByKey, this);
                    break;
                case "connect":
                    SaveSectionConnect(device);
                    break;
                case "ftp":
                    SaveSectionFtp(device);
                    break;
                case "vca":
                    SaveSectionVCA(device);
                    break;
                case "alarmrules":
                    BesSectionAlarmRules alarmRulesSection = GetSection(device, section) as BesSectionAlarmRules;
                    if (alarmRulesSection == null) { break; }
                    alarmRulesSection.Save(this, device);
                    break;
                case "alarminputs":
                    SaveSectionAlarmInputs(device);
                    break;
                case "modeSchedule":
                    SaveSectionModeSchedule(device);
                    break;
                case "refocusSchedule":
                    SaveSectionRefocusSchedule(device);
                    break;
                default:
                    Debug.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Shows the first hidden row among the ten connection IP rows, together with its password
        /// row, and stops there. numCon counts the rows visible before it plus the one just shown.
        /// For example, with rows 0 to 2 visible, row 3 is shown and numCon is 4. The add button is
        /// disabled once numCon reaches 9.
        /// </summary>
        private void AddAlarmConnection()
        {
            int numCon = 0;
            for (int i = 0; i < 10; i++)
            {
                IDynControl conRowCtrl = GetSlave(string.Format("connect.Connection.IP.{0}", i));
                if (conRowCtrl.Visible == false)
                {
                    SuspendLayout(); // suspend layout to prevent repositioning of all parameters which follow on the conIP controls
                    SetControlRowVisible(conRowCtrl, true);
                    SetControlRowVisible(GetSlave(string.Format("connect.$Password.{0}", i)), true);
                    ResumeLayout();
                    numCon++;
                    break;
                }
                else
                {
                    numCon++;
                }
            }

            IDynControl addAlarmConnection = GetSlave("addAlarmConnection");
            addAlarmConnection.AlwaysDisabled = numCon >= 9;
        }

        /// <summary>
        /// Writes the connect controls into the device's connect section. Controls showing a single
        /// value are written directly. Of the controls showing several values, only ConnectOnAlarm,
        /// AutoConnect and the IP rows are handled, using this device's backup value or its own IP
        /// string. Other such controls are left out, so each device keeps what its script already
        /// holds.
        /// </summary>
        private void SaveSectionConnect(IDevice device)
        {
            BesSection section = GetSection(device, "connect");
            if (section == null) { return; }

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                string controlId = dynControl.Info.ID;
                if (dynControl != null)
                {
                    if (!dynControl.MultipleValue ||
                        pair.Key == "connect.$ConnectOnAlarm" ||
                        pair.Key.StartsWith("connect.Connection.IP") ||
                        pair.Key == "connect.$AutoConnect")
                    {
                        if (pair.Key.StartsWith("connect.Connection.IP"))
                        {
                            // The row index of the IP control selects one of the ten slots and the
                            // connection keyword whose index is that slot plus one.
                            SetBesConnectionIP(device, pair.Key, dynControl.IndexCtrl.IdIndex);
                        }
                        switch (pair.Key)
                        {
                            case "connect.$ConnectOnAlarm":
                                if (!dynControl.MultipleValue) { SetBesConnectOnAlarm(device, pair.Key, dynControl.ValueString); }
                                else { SetBesConnectOnAlarm(device, pair.Key, GetBackupValue(device, controlId)); }
                                break;
                            case "connect.Connection.Protocol":
                                // Index 1 and count 10 are passed to BesSection.SetValue together
                                // with the key, which names a parameter of the connection
                                // keywords.
                                SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10);
                                break;
                            case "connect.Connection.RemotePort":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10);
                                break;
                            case "connect.Connection.RemoteLine":
                                // For encoders, RemoteLine 0 removes the parameter through
                                // SetBesConnectionRemoteLine. Decoders write the value as it is.
                                if (m_isEncoder)
                                {
                                    if (!dynControl.MultipleValue) { SetBesConnectionRemoteLine(device, pair.Key, dynControl.ValueString); }
                                    else { SetBesConnectionRemoteLine(device, pair.Key, GetBackupValue(device, controlId)); }
                                }
                                else { SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10); }
                                break;
                            case "connect.Connection.RemoteCoder":
                                if (!dynControl.MultipleValue) { SetBesConnectionRemoteCoder(device, pair.Key, dynControl.ValueString); }
                                else { SetBesConnectionRemoteCoder(device, pair.Key, GetBackupValue(device, controlId)); }
                                break;
                            case "connect.Connection.LocalCoder":
                                if (!dynControl.MultipleValue) { SetBesConnectionLocalCoder(device, pair.Key, dynControl.ValueString); }
                                else { SetBesConnectionLocalCoder(device, pair.Key, GetBackupValue(device, controlId)); }
                                break;
                            case "connect.Connection.SSL":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10);
                                break;
                            case "connect.$AutoConnect":
                                if (!dynControl.MultipleValue) { SetBesAutoConnect(device, pair.Key, dynControl.ValueString); }
                                else { SetBesAutoConnect(device, pair.Key, GetBackupValue(device, controlId)); }
                                break;
                            case "connect.Connection.Audio":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10);
                                break;
                            case "connect.Connection.LocalLine":
                                // LocalLine is the reverse of RemoteLine: encoders write it as it
                                // is, and decoders remove the parameter when the value is 0.
                                if (m_isEncoder)
                                {
                                    SetBesValue(device, pair.Key, dynControl.ValueString, false, 1, 10);
                                }
                                else
                                {
                                    if (!dynControl.MultipleValue) { SetBesConnectionLocalLine(device, pair.Key, dynControl.ValueString); }
                                    else { SetBesConnectionLocalLine(device, pair.Key, GetBackupValue(device, controlId)); }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the single-valued email controls into the AlarmMail keyword. The quote flag is
        /// true for free text such as server, login, password and addresses, and false for port,
        /// layout and format. Camera numbers are turned into bits by SetBesBitmask. VCAOverlay is
        /// lower-cased, so True is written as true.
        /// </summary>
        private void SaveSectionEmail(IDevice device)
        {
            BesSection section = GetSection(device, "email");
            if (section == null) { return; }

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                if (dynControl != null)
                {
                    if (!dynControl.MultipleValue)
                    {
                        switch (pair.Key)
                        {
                            case "email.$SendAlarmEmail":
                                SetBesSendAlarmEmail(device, pair.Key, dynControl.ValueString);
                                break;
                            case "email.AlarmMail.IP":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "email.AlarmMail.Port":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false);
                                break;
                            case "email.AlarmMail.Login":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "email.AlarmMail.Password":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "email.AlarmMail.Layout":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false);
                                break;
                            case "email.AlarmMail.Format":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false);
                                break;
                            case "email.AlarmMail.Camera":
                                SetBesBitmask(device, pair.Key, dynControl.ValueString);
                                break;
                            case "email.AlarmMail.VCAOverlay":
                                SetBesValue(device, pair.Key, dynControl.ValueString.ToLower(),false);
                                break;
                            case "email.AlarmMail.To":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "email.AlarmMail.From":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Account value that the control uses for switching posting off. SaveSectionFtp writes it
        /// to the script as an empty account.
        /// </summary>
        public const string OffJpegPostingAccount = "-1";

        /// <summary>
        /// Writes the ftp controls into the JpegPosting keyword. A Camera value of 0 sets
        /// postingAll, and after the loop every object in the section gets IsComment set to
        /// postingAll: 0 comments out the whole section, any other value keeps it active. When no
        /// Camera control exists, a camera value of 1 is written, because the parameter is
        /// mandatory.
        /// </summary>
        private void SaveSectionFtp(IDevice device)
        {
            BesSection section = GetSection(device, "ftp");
            if (section == null) { return; }
            bool anyCamSet = false;
            bool postingAll = false;

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                if (dynControl != null)
                {
                    if (!dynControl.MultipleValue)
                    {
                        switch (pair.Key)
                        {
                            case "ftp.JpegPosting.Format":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false);
                                break;
                            case "ftp.JpegPosting.Suffix":
                                SetBesValue(device, pair.Key, dynControl.ValueString, false);
                                break;
                            case "ftp.$PostingInterval":
                                SetBesPostingInterval(device, pair.Key, dynControl.ValueString);
                                break;
                            case "ftp.JpegPosting.Account":
                                string account = dynControl.ValueString;
                                if (account == OffJpegPostingAccount) { account = string.Empty; }
                                SetBesValue(device, pair.Key, account, true);
                                break;
                            case "ftp.JpegPosting.IP":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "ftp.JpegPosting.Login":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "ftp.JpegPosting.Password":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "ftp.JpegPosting.Path":
                                SetBesValue(device, pair.Key, dynControl.ValueString, true);
                                break;
                            case "ftp.JpegPosting.VCAOverlay":
                                SetBesValue(device, pair.Key, dynControl.ValueString.ToLower(), false);
                                break;
                            case "ftp.JpegPosting.Camera":
                                anyCamSet = true;
                                // GuardedConvert turns the control text into a number. "0" makes
                                // postingAll true and "3" makes it false. The last Camera control
                                // in the dictionary decides.
                                postingAll = GuardedConvert.ToInt32(dynControl.ValueString) == 0;
                                SetBesBitmask(device, pair.Key, dynControl.ValueString);
                                break;
                        }
                    }
                }
            }

            foreach (BesObject besObject in section.Objects)
            {
                besObject.IsComment = postingAll;
            }

            if (!anyCamSet)
            {
                // 'Camera' parameter is mandatory for ftp.
                SetBesBitmask(device, "ftp.JpegPosting.Camera", "1");
            }
        }

        /// <summary>
        /// Writes the vca controls of each video line. An InputID key first makes sure the
        /// configuration block for its line exists and then rewrites the input expression. An
        /// OperationMode value is multiplied by 10 before writing: "3" becomes "30", and text that
        /// is not a number gives 10. SetDelayValue reverses this by dropping the last character.
        /// </summary>
        private void SaveSectionVCA(IDevice device)
        {
            BesSection section = GetSection(device, "vca");
            if (section == null) { return; }
            if (!m_besManager.ContainsKey(device)) { return; }
            BesManager besManager = m_besManager[device];
            if (besManager == null) { return; }

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                if (dynControl != null)
                {
                    if (!dynControl.MultipleValue)
                    {
                        if (pair.Key.StartsWith("vca.InputID["))
                        {
                            int iLine = ParseIndex(pair.Key);
                            CreateSectionVCA(device, ref besManager, ref section, iLine);
                            SetBesVCAInputID(section, pair.Key, dynControl.ValueString);
                        }
                        else if (pair.Key.StartsWith("vca.VCAConfiguration["))
                        {
                            SetBesValue(device, pair.Key, dynControl.ValueString, false);
                        }
                        else if (pair.Key.StartsWith("vca.OperationMode["))
                        {
                            int trigDelay = 0;
                            try
                            {
                                trigDelay = Convert.ToInt32(dynControl.ValueString);
                                trigDelay *= 10;
                            }
                            catch
                            {
                                trigDelay = 10;
                            }

                            SetBesValue(device, pair.Key, trigDelay.ToString(), false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the alarminputs section with newly built text. Nothing changes when the action
        /// value cannot be read or differs between devices. Action 0 builds no text, so the old
        /// section is removed and nothing takes its place. Action 1 builds night mode switching,
        /// and higher actions build mode switching.
        /// </summary>
        private void SaveSectionAlarmInputs(IDevice device)
        {
            if (!m_besManager.ContainsKey(device)) { return; }
            BesSection section = GetSection(device, "alarminputs");

            int iAction = 0;
            bool multiple = false;
            if (!GetControlValueInt("alarminputs.$Action", ref iAction, ref multiple)) { return; }
            if (multiple) { return; }

            // Starting with version 1920 the day/night camera command is executed directly as soon as the corresponding alarm input becomes high
            bool executeDirectly = false;
            // Linux-based devices need the higher version 2048 before the commands are sent per
            // camera line; other devices need the 1920 named above.
            if (DeviceTypes.IsLinuxDevice(device))
            {
                if (device.SWVersionInt >= 2048) {  executeDirectly = true; }
            }
            else
            {
                if (device.SWVersionInt >= 1920) { executeDirectly = true; }
            }

            StringBuilder scriptAction = new StringBuilder();
            // For action 1 with per-line execution, each camera key gets its own pair of commands
            // and its own if-statement. With camera keys 1 and 2, cmdNightmodeOff1,
            // cmdNightmodeOn1, cmdNightmodeOff2 and cmdNightmodeOn2 are declared, followed by two
            // statements that switch each line on Input(1). SetAlarmInputsAction maps the
            // cmdNightmodeOff prefix back to action 1.
            if (iAction == 1)
            {
                scriptAction.Append("//{{alarminputs_start\r\n");
                if (executeDirectly)
                {
                    foreach (KeyValuePair<int, ISubDevice> pair in device.Camera)
                    {
                        scriptAction.Append(string.Format("BicomCommand cmdNightmodeOff{0}:={{Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0000\")Line({0})}};\r\n", pair.Key));
                        scriptAction.Append(string.Format("BicomCommand cmdNightmodeOn{0}:={{Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0001\")Line({0})}};\r\n", pair.Key));
                    }
                    foreach (KeyValuePair<int, ISubDevice> pair in device.Camera)
                    {
                        scriptAction.Append(string.Format("if(Input(1)) then cmdNightmodeOn{0} else cmdNightmodeOff{0};\r\n", pair.Key));
                    }
                }
                else
                {
                    scriptAction.Append("BicomCommand cmdNightmodeOff:={Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0000\")};\r\n");
                    scriptAction.Append("BicomCommand cmdNightmodeOn:={Server(CameraSrv)ObjectId(0x0140)Payload(\"0x0001\")};\r\n");
                    scriptAction.Append("if(Input(1)) then cmdNightmodeOn else cmdNightmodeOff;\r\n");
                }
                scriptAction.Append("//}}alarminputs_end\r\n");
            }
            else if (iAction > 1)
            {
                // Switch items are supported with firmware version >= 1413
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1413))
                {
                    // From firmware 1413, On and Off use the two payload controls, written as four
                    // hex digits: payload 3 becomes "0x0003". SetAlarmInputsAction reads cmdModeOn
                    // and cmdModeOff back as action 2.
                    int iCmdModeOnPayload = 1;
                    int iCmdModeOffPayload = 1;

                    if (!GetControlValueInt("alarminputs.$CmdModeOnPayload", ref iCmdModeOnPayload, ref multiple)) { return; }
                    if (multiple) { return; }
                    if (!GetControlValueInt("alarminputs.$CmdModeOffPayload", ref iCmdModeOffPayload, ref multiple)) { return; }
                    if (multiple) { return; }

                    scriptAction.Append("//{{alarminputs_start\r\n");
                    if (executeDirectly)
                    {
                        foreach (KeyValuePair<int, ISubDevice> pair in device.Camera)
                        {
                            scriptAction.Append(string.Format("BicomCommand cmdModeOff{1}:={{Server(CameraSrv)ObjectId(0x0200)Payload(\"0x{0:X4}\")Line({1})}};\r\n", iCmdModeOffPayload, pair.Key));
                            scriptAction.Append(string.Format("BicomCommand cmdModeOn{1}:={{Server(CameraSrv)ObjectId(0x0200)Payload(\"0x{0:X4}\")Line({1})}};\r\n", iCmdModeOnPayload, pair.Key));
                        }
                        foreach (KeyValuePair<int, ISubDevice> pair in device.Camera)
                        {
                            scriptAction.Append(string.Format("if(Input(1)) then cmdModeOn{0} else cmdModeOff{0};\r\n", pair.Key));
                        }
                    }
                    else
                    {
                        scriptAction.Append("BicomCommand cmdModeOff:={Server(CameraSrv)ObjectId(0x0200)Payload(\"" + string.Format("0x{0:X4}", iCmdModeOffPayload) + "\")};\r\n");
                        scriptAction.Append("BicomCommand cmdModeOn:={Server(CameraSrv)ObjectId(0x0200)Payload(\"" + string.Format("0x{0:X4}", iCmdModeOnPayload) + "\")};\r\n");
                        scriptAction.Append("if(Input(1)) then cmdModeOn else cmdModeOff;\r\n");
                    }
                    scriptAction.Append("//}}alarminputs_end\r\n");
                }
                else
                {
                        // Older firmware gets one command with payload action minus one, sent only
                        // while the input is high. Action 4 becomes "0x0003", and
                        // SetAlarmInputsAction maps that payload back to action 4.
                        scriptAction.Append("//{{alarminputs_start\r\n");
                        scriptAction.Append("BicomCommand cmdMode:={Server(CameraSrv)ObjectId(0x0200)Payload(\"" + string.Format("0x{0:X4}", (iAction - 1)) + "\")};\r\n");
                        scriptAction.Append("if(Input(1)) then cmdMode;\r\n");
                        scriptAction.Append("//}}alarminputs_end\r\n");
                }
            }

            BesManager besManager = m_besManager[device];
            if (besManager == null) { return; }

            if (section != null)
            {
                // The old section is removed before the new text is parsed into the manager, so a
                // script without the section (action 0) ends up without it.
                m_besManager[device].Sections.Remove(section);
            }

            if (scriptAction.Length > 0)
            {
                // Parsing starts after the four characters of the leading //{{, as it does for
                // every other section parse here.
                int parsePos = 4;
                string scripAaction = scriptAction.ToString();
                besManager.ParseSection(ref scripAaction, ref parsePos);
            }
        }

        /// <summary>
        /// True only for PTZ cameras that are not one of the six listed 1MP types. The result
        /// selects the bicom path for reading and writing the day mode value, and the ObjectId
        /// written into the mode schedule commands.
        /// </summary>
        bool useSceneModeProfile(IDevice dev)
        {
            bool Evoxx1MP = false;

            DeviceType x = dev.Type;
            if (x == DeviceType.EVOXX_VARIO_1MP_PROJ || 
                x == DeviceType.EVOXX_FIXED_1MP_INDOOR ||
                x == DeviceType.EVOXX_FIXED_1MP_OUTDOOR ||
                x == DeviceType.EVOXX_VARIO_1MP_OUTDOOR ||
                x == DeviceType.EVOXX_VARIO_1MP_INDOOR ||
                x == DeviceType.EVOXX_FIXED_1MP_PROJ
                ) {
                Evoxx1MP = true;
            }

            return dev.IsPTZCamera && !Evoxx1MP;
        }

        /// <summary>
        /// Turns the day and night payloads and the time line into a modeSchedule section. The time
        /// line holds "begin;end" in quarter hours, where 96 is the whole day. "0;96" means always
        /// day and equal ends mean always night; in both cases no script is built, the payload is
        /// written straight to the device and the old section is removed. Otherwise a daily timer
        /// is built: "28;76" gives TimeBegin(07:00) and TimeEnd(19:00).
        /// </summary>
        private void SaveSectionModeSchedule(IDevice device)
        {
            if (!m_besManager.ContainsKey(device)) { return; }
            BesSection section = GetSection(device, "modeSchedule");

            bool multiple = false;
            int cmdModeDay = 0;
            if (!GetControlValueInt("modeSchedule.$cmdModeDayPayload", ref cmdModeDay, ref multiple)) { return; }
            if (multiple) { return; }
            int cmdModeNight = 0;
            if (!GetControlValueInt("modeSchedule.$cmdModeNightPayload", ref cmdModeNight, ref multiple)) { return; }
            if (multiple) { return; }
            string modeScheduleTimeLine = "";
            if (!GetControlValueString("modeSchedule.$TimeLine", ref modeScheduleTimeLine, ref multiple)) { return; }
            if (multiple) { return; }

            int begin = 0, end = 0;
            const int quartersWholeDay = 96;
            const int firstQuarter = 0;
            if (!StringTools.ParseRange(modeScheduleTimeLine, ';', out begin, out end)) { return; }
            bool alwaysDay = begin == firstQuarter && end == quartersWholeDay;
            bool alwaysNight = begin == end;

            // Only the end of a real range reaches the script here, so "40;96" is written as
            // TimeEnd(00:00).
            if (end == 96)
            {
                end = 0;// rule doesn't allow a end time of '24:00'
            }

            string my_scriptTimeRange = "";
            bool useScenemode = useSceneModeProfile(device);

            if (alwaysDay || alwaysNight)
            {
                int val = alwaysDay ? cmdModeDay : cmdModeNight;
                // The direct write is counted as one more request, so that its reply is awaited
                // like the script write.
                m_requestCount++;
                if (useScenemode)
                {
                    device.WriteBiComValue("bicom:0004055001us", val, new ValueOptions(this));
                }
                else
                {
                    device.WriteBiComValue("bicom:0004020001us", val, new ValueOptions(this));
                }
            }
            else
            {
                my_scriptTimeRange = "//{{modeSchedule_start\r\n";

                string sceneMode = (useScenemode) ? "0x0550" : "0x0200";

                // The payload text is "0x000" followed by the decimal number, so payload 5 becomes
                // "0x0005". SetModeScheduleCmdMode reads it back as hex.
                my_scriptTimeRange += "BicomCommand cmdModeDay:={Server(CameraSrv)ObjectId(" + sceneMode + ")Payload(\"0x000" + cmdModeDay.ToString() + "\")};\r\n";
                my_scriptTimeRange += "BicomCommand cmdModeNight:={Server(CameraSrv)ObjectId(" + sceneMode + ")Payload(\"0x000" + cmdModeNight.ToString() + "\")};\r\n";
                my_scriptTimeRange += "Timer daily := { TimeBegin(" + GetTimeText(begin) + ") TimeEnd(" + GetTimeText(end) + ") };\r\n";

                my_scriptTimeRange += "if (IsActivated(daily)) then cmdModeDay else cmdModeNight;\r\n";
                my_scriptTimeRange += "//}}modeSchedule_end\r\n";
            }

            BesManager besManager = m_besManager[device];
            if (besManager == null) { return; }

            if (section != null)
            {
                m_besManager[device].Sections.Remove(section);
            }

            if (my_scriptTimeRange.Length > 0)
            {
                int parsePos = 4;
                string scriptTimeRange = my_scriptTimeRange;
                besManager.ParseSection(ref scriptTimeRange, ref parsePos);
            }
        }

        /// <summary>
        /// Builds the refocusSchedule section from the Timer, Day and Time controls. "daily" and
        /// "weekly" give a refocus command fired by a timer with a one-minute window; time 30 gives
        /// TimeBegin(07:30) and TimeEnd(07:31). Any other timer value, such as "never", builds no
        /// text, so the old section is removed and nothing is added.
        /// </summary>
        private void SaveSectionRefocusSchedule(IDevice device)
        {
            if (!m_besManager.ContainsKey(device)) { return; }
            BesSection section = GetSection(device, "refocusSchedule");

            bool multiple = false;
            string timer = "";
            if (!GetControlValueString("refocusSchedule.$Timer", ref timer, ref multiple)) { return; }
            if (multiple) { return; }
            string day = "";
            if (!GetControlValueString("refocusSchedule.$Day", ref day, ref multiple)) { return; }
            if (multiple) { return; }
            string time = "";
            if (!GetControlValueString("refocusSchedule.$Time", ref time, ref multiple)) { return; }
            if (multiple) { return; }

            string dailyBegin = GetTimeText(GuardedConvert.ToInt32(time));
            string dailyEnd = GetTimeText(GuardedConvert.ToInt32(time), 1); // calculate end 1 minutes after begin

            string scriptRefocus = "";
            if (timer == "daily" || timer == "weekly")
            {
                scriptRefocus = "//{{refocusSchedule_start\r\n";
                scriptRefocus += "BicomCommand refocus := { Server(CameraSrv) ObjectId(0x01f0) Operation(0x80) };\r\n";
            }

            switch (timer)
            {
                case "daily":
                    scriptRefocus += "Timer daily := { TimeBegin(" + dailyBegin + ") TimeEnd(" + dailyEnd + ") };\r\n";
                    scriptRefocus += "if (IsActivated(daily)) then refocus;\r\n";
                    break;
                case "weekly":
                    // The weekly timer uses the chosen day as both DayBegin and DayEnd, so it
                    // fires on that one day only.
                    scriptRefocus += "Timer weekly := { TimeBegin(" + dailyBegin + ") TimeEnd(" + dailyEnd + ") DayBegin(" + day + ") DayEnd(" + day + ") };\r\n";
                    scriptRefocus += "if (IsActivated(weekly)) then refocus;\r\n";
                    break;
            }

            if (scriptRefocus.Length > 0) { scriptRefocus += "//}}refocusSchedule_end\r\n"; }
            
            BesManager besManager = m_besManager[device];
            if (besManager == null) { return; }

            if (section != null) { m_besManager[device].Sections.Remove(section); }

            if (scriptRefocus.Length > 0)
            {
                int parsePos = 4;
                besManager.ParseSection(ref scriptRefocus, ref parsePos);
            }
        }

        /// <summary>
        /// Linear search through the device's sections for the first one whose Name equals name in
        /// an exact, case-sensitive comparison. Returns null when the device has no parsed script
        /// or no such section.
        /// </summary>
        internal BesSection GetSection(IDevice device, string name)
        {
            if (!m_besManager.ContainsKey(device)) { return null; }
            IEnumerator enumSections = m_besManager[device].Sections.GetEnumerator();
            while (enumSections.MoveNext())
            {
                BesSection section = (BesSection)enumSections.Current;
                if (section != null)
                {
                    if (section.Name == name)
                    {
                        return section;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the text between the last ':' (or the start) and the first '.'. For example
        /// "email.AlarmMail.IP" gives "email". A key without a '.', such as "$SourceCode", gives an
        /// empty name.
        /// </summary>
        private string GetSectionName(string url)
        {
            int iSection = url.LastIndexOf(':');
            if (iSection < 0) { iSection = 0; }
            int iSectionEnd = url.IndexOf('.');
            if (iSectionEnd < iSection) {return "";}
            return url.Substring(iSection, iSectionEnd - iSection);
        }

        /// <summary>
        /// Returns the first keyword whose lower-cased name equals name, which must already be
        /// lower case, and for which HasIndex(index) is true. For example "connection" with 3 finds
        /// the keyword of connection slot 3. Returns null when nothing matches.
        /// </summary>
        private BesKeyword GetKeyword(BesSection besSection, string name, int index)
        {
            IEnumerator enumObjects = besSection.Objects.GetEnumerator();
            while(enumObjects.MoveNext())
            {
                BesObject besObject = (BesObject)enumObjects.Current;
                if (besObject != null)
                {
                    if (besObject.Type == BesObject.BesObjectType.Keyword)
                    {
                        if (besObject.Name.ToLower() == name)
                        {
                            BesKeyword besKeyword = (BesKeyword)besObject;
                            if (besKeyword.HasIndex(index))
                            {
                                return (BesKeyword)besObject;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the instance names of every matching keyword, in section order. The names, for
        /// example con1 and con3, become the Connection parameters of the connection lists and the
        /// targets of the Stop statements.
        /// </summary>
        private ArrayList GetKeywordInstNames(BesSection besSection, string name)
        {
            ArrayList besKeywordInstNames = new ArrayList();
            IEnumerator enumObjects = besSection.Objects.GetEnumerator();
            while (enumObjects.MoveNext())
            {
                BesObject besObject = (BesObject)enumObjects.Current;
                if (besObject != null)
                {
                    if (besObject.Type == BesObject.BesObjectType.Keyword)
                    {
                        if (besObject.Name.ToLower() == name)
                        {
                            BesKeyword besKeyword = (BesKeyword)besObject;
                            besKeywordInstNames.Add(besKeyword.InstName);
                        }
                    }
                }
            }
            return besKeywordInstNames;
        }

        /// <summary>
        /// Splits the key at dots, finds the section named by the lower-cased first part and lets
        /// the section look up the full key. Returns an empty string when the section is missing.
        /// </summary>
        private string GetValue(IDevice device, string key)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return ""; }
            return section.GetValue(key);
        }

        /// <summary>
        /// Resolves a three-part key by itself. The section comes from the first part, the keyword
        /// from the second part and the index, and the parameter from the third part.
        /// "connect.Connection.RemotePort" with 1 reads parameter remoteport of the connection
        /// keyword with index 1. Only a parameter with exactly one value yields text; anything else
        /// yields an empty string.
        /// </summary>
        private string GetValue(IDevice device, string key, int index)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return ""; }
            BesKeyword besKeyword = GetKeyword(section, arKey[1].ToLower(), index);
            if (besKeyword == null) { return ""; }
            BesParam besParam = besKeyword.GetParam(arKey[2].ToLower());
            if (besParam == null) { return ""; }
            if (besParam.Values.Count == 1)
            {
                return besParam.Values[0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Same lookup as the overload above, but every miss, and a parameter without exactly one
        /// value, returns defaultValue instead of an empty string.
        /// </summary>
        private string GetValue(IDevice device, string key, int index, string defaultValue)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return defaultValue; }
            BesKeyword besKeyword = GetKeyword(section, arKey[1].ToLower(), index);
            if (besKeyword == null) { return defaultValue; }
            BesParam besParam = besKeyword.GetParam(arKey[2].ToLower());
            if (besParam == null) { return defaultValue; }
            if (besParam.Values.Count == 1)
            {
                return besParam.Values[0].ToString();
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns every value of the keyed parameter as strings, for ComposeBitmask. It returns
        /// null when the section or parameter is missing or the parameter has no values.
        /// </summary>
        private string[] GetValues(IDevice device, string key)
        {
            string[] values = null;
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return values; }
            BesParam besParam = section.GetKeyword(arKey[1].ToLower()).GetParam(arKey[2].ToLower());
            if (besParam == null) { return values; }
            if(besParam.Values.Count > 0)
            {
                values = new string[besParam.Values.Count];
                for (int i = 0; i < besParam.Values.Count; i++)
                {
                    values[i] = besParam.Values[i].ToString();
                }
            }
            return values;
        }

        /// <summary>
        /// Returns an empty string when the device or the control ID has no backup, so a caller
        /// that writes it back writes an empty value.
        /// </summary>
        internal string GetBackupValue(IDevice device, string key)
        {
            if (!m_valueBackup.ContainsKey(device)) { return ""; }
            Hashtable device_valueBackup = m_valueBackup[device];
            if (!device_valueBackup.ContainsKey(key)) { return ""; }
            return device_valueBackup[key].ToString();
        }

        private int GetVideoInputCount(IDevice device)
        {
            return device.Capabilities.VideoInputCount;
        }

        /// <summary>
        /// Only statements and assignments produce source text; any other object type gives an
        /// empty string.
        /// </summary>
        public string GetLineSrcCode(BesObject besObject)
        {
            if (besObject.Type == BesObject.BesObjectType.Statement)
            {
                BesStatement stat = (BesStatement)besObject;
                if (stat == null) { return ""; }
                return stat.GetSourceCode();
            }
            else if (besObject.Type == BesObject.BesObjectType.Assignment)
            {
                BesAssignment assign = (BesAssignment)besObject;
                if (assign == null) { return ""; }
                return assign.GetSourceCode();
            }
            return "";
        }

        /// <summary>
        /// Returns the first object of the given type, statements by default, whose comment
        /// contains key. Returns null for a null section or when nothing matches.
        /// </summary>
        public BesObject GetBesObjectByComment(BesSection besSection, string key, BesObject.BesObjectType type = BesObject.BesObjectType.Statement)
        {
            if (besSection == null) { return null; }
            foreach (BesObject besObject in besSection.Objects)
            {
                if (besObject.Comment.IndexOf(key) >= 0 && besObject.Type == type)
                {
                    return besObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the first bracketed number into i1 and, when the id has a second '[', the last
        /// bracketed number into i2. Both start at -1. For example "x[2].y[5]" gives 2 and 5,
        /// "x[3]" gives 3 and -1, and an id without brackets or with non-numeric text returns
        /// false.
        /// </summary>
        public bool GetControlIndex(string id, ref int i1, ref int i2)
        {
            i1 = -1;
            i2 = -1;

            int iStart = id.IndexOf("[");
            int iEnd = id.IndexOf("]");
            int iStartLast = id.LastIndexOf("[");
            int iEndLast = id.LastIndexOf("]");

            if (iStart < 0 || iEnd < 0) { return false; }

            try
            {
                i1 = Convert.ToInt32(id.Substring(iStart + 1, iEnd - iStart - 1));
            }
            catch
            {
                return false;
            }

            if (iStart != iStartLast)
            {
                // it's a double index
                try
                {
                    i2 = Convert.ToInt32(id.Substring(iStartLast + 1, iEndLast - iStartLast - 1));
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the controls show several values, and then val keeps its old value;
        /// callers must check multiple themselves. It returns false only when a single value is not
        /// an integer.
        /// </summary>
        public bool GetControlValueInt(string id, ref int val, ref bool multiple)
        {
            string val_string = "";
            GetControlValueString(id, ref val_string, ref multiple);
            if (!multiple)
            {
                try
                {
                    val = Convert.ToInt32(val_string);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the text "true", in any case, gives true; every other single value gives false.
        /// </summary>
        public bool GetControlValueBool(string id, ref bool val, ref bool multiple)
        {
            string val_string = "";
            GetControlValueString(id, ref val_string, ref multiple);
            if (!multiple)
            {
                try
                {
                    val = (val_string.ToLower() == "true") ? true : false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scratch control for keys that have no registered slave. It is created once under the
        /// same parent, reset before each use and filled by SetValueToControl, so the value is read
        /// from every device's script as if a control existed.
        /// </summary>
        private IDynControl m_tempValueContainer = null;
        /// <summary>
        /// Reads the value of a registered slave, or of the scratch control built from the scripts.
        /// multiple is only ever set to true here, never back to false, so callers start with
        /// false. The result is true in every case.
        /// </summary>
        public bool GetControlValueString(string id, ref string val, ref bool multiple)
        {
            if (SlaveExists(id))
            {
                IDynControl control = GetSlave(id);
                if (!control.MultipleValue)
                {
                    val = control.ValueString;
                }
                else
                {
                    multiple = true;
                }
            }
            else
            {
                if (m_tempValueContainer == null)
                {
                    m_tempValueContainer = new DynValueContainer();
                    m_tempValueContainer.Info.IDynParentControl = Info.IDynParentControl;
                }

                m_tempValueContainer.Reset();
                SetValueToControl(m_tempValueContainer, id);
                multiple = m_tempValueContainer.MultipleValue;
                val = m_tempValueContainer.ValueString;
            }
            return true;
        }

        /// <summary>
        /// Turns quarter hours into hh:mm, adding auxMinutes to the minutes. 30 gives 07:30, 30
        /// with one extra minute gives 07:31, and 96 gives 24:00, which callers map to 00:00 where
        /// needed.
        /// </summary>
        private string GetTimeText(int quarterHours, int auxMinutes = 0)
        {
            return string.Format("{0:d2}:{1:d2}", (int)Math.Floor(quarterHours / 4d), quarterHours % 4 * 15 + auxMinutes);
        }

        /// <summary>
        /// Clears all state and issues every read. Each read is counted in m_requestCount before it
        /// is sent, and the AddValue calls answer these counts through ReceivedCount. Per accepted
        /// device, it reads the script, ten connection IP strings and ten passwords, the
        /// preposition data for PTZ devices, the day mode when the night payload control has an ID,
        /// and one more bicom value for dome devices.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            foreach (IDynControl dynControl in m_registeredControlsByKey.Values)
            {
                dynControl.Reset();
            }

            IEnumerable<IDevice> devices = Info.IDynParentControl.IResourceView.Targets.Devices;
            if (devices == null) { return; }

            m_authenticationValid = true;
            m_svcEventScript.Reset();
            m_devices.Clear();
            BeginLoad(0);

            bool readDayMode = false;
            if (SlaveExists("modeSchedule.$cmdModeNightPayload"))
            {
                readDayMode = !string.IsNullOrEmpty(GetSlave("modeSchedule.$cmdModeNightPayload").Info.ID);
            }

            foreach (IDevice device in devices)
            {
                // Only devices of the vipx and nbc families are handled, and VIPX devices below
                // version 608 are dropped unless they are of type ULTRA8.
                if (!RcppUtil.AllDeviceFamilyMatch(device, new[] { "vipx", "nbc" })) { continue; }
                if (RcppUtil.IsDeviceFamily(device, DeviceFamilyType.VIPX) && device.SWVersionInt < 608 && device.Type != DeviceType.ULTRA8) { continue; }

                // The subscription lets MessageReceived see the script-opcode messages that carry
                // compile results after a save.
                RegisterRcpClientCallback(device);
                m_devices.Add(device);
                if (device.Status != DeviceStatus.Authenticated)
                {
                    m_authenticationValid = false;
                }

                m_requestCount++;
                device.ReadDeviceValue(OpCodeBoolEngineScript, 0, new ValueOptions(this));
                // Device slots 1 to 10 are tagged 0 to 9, so AddValue stores each reply into the
                // array element given by vo.iTag.
                for (ushort iCon = 1; iCon <= 10; iCon++)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(OpCodeAlarmConnectToIpStr, iCon, new ValueOptions(this).IntTag(iCon - 1));
                    m_requestCount++;
                    device.ReadDeviceValue(OpCodeRemotePassword, iCon, new ValueOptions(this).IntTag(iCon - 1));
                }

                // The five listed types get room for 128 prepositions and a different read path;
                // all other PTZ devices get room for 256.
                if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ))
                {
                    switch (device.Type)
                    {
                        case DeviceType.AUTODOME_7000:
                        case DeviceType.AUTODOME_7100:
                        case DeviceType.MIC_7000:
                        case DeviceType.MIC_7100:
                        case DeviceType.MIC_9000:
                            m_biComValPrePositionCollection.Add(device, new BiComValPrePosition(128));
                            m_requestCount++;
                            device.ReadBiComValue("bicom:0006200082a", new ValueOptions(this));
                            break;
                        default:
                            m_biComValPrePositionCollection.Add(device, new BiComValPrePosition(256));
                            m_requestCount++;
                            device.ReadBiComValue("bicom:0006200084a", new ValueOptions(this));
                            break;
                    }
                }

                // The read path follows useSceneModeProfile, so it matches the path
                // SaveSectionModeSchedule writes to.
                if (readDayMode)
                {
                    m_requestCount++;
                    if (useSceneModeProfile(device))
                    {
                        device.ReadBiComValue("bicom:0004055001us", new ValueOptions(this));
                    }
                    else
                    {
                        device.ReadBiComValue("bicom:0004020001us", new ValueOptions(this));
                    }
                }

                ConfDeviceCapabilities rcppCapabilities;
                if (device.Capabilities.TryGetRcpp(out rcppCapabilities) && rcppCapabilities.BicomDome)
                {
                    m_requestCount++;
                    device.ReadBiComValue("bicom:0004041201us", new ValueOptions(this));
                }
            }

            // Computed after the loop, from exactly the devices accepted above.
            m_isEncoder = RcppUtil.IsEncoder(m_devices);
            EndLoad();
        }

        /// <summary>
        /// Called from OnValuesSaved after a successful save. Each call of SaveValues(Action)
        /// replaces it, and it is not cleared afterwards.
        /// </summary>
        internal Action onValuesSaved;
        internal void SaveValues(Action continueWith)
        {
            onValuesSaved = continueWith;
            SaveValues();
        }

        /// <summary>
        /// Validates, then writes to every loaded device. In raw mode, the $SourceCode text is
        /// compressed once and the same bytes go to every device. Otherwise the sections are
        /// prepared, each changed section is rebuilt from the controls, and each device's
        /// regenerated script is compressed and written. Connection IP strings are written for
        /// every slot with a single value, passwords only when edited. Two requests are counted per
        /// script, and a device without a parsed script gives both back and is skipped.
        /// </summary>
        public override void SaveValues()
        {
            // ValidateGuiValues has already set the error status when it fails, so nothing is
            // written.
            if (!ValidateGuiValues()) { return; }

            byte[] compressedResult = null;

            if (m_besSourceCodeChanged)
            {
                foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
                {
                    if (pair.Key == "$SourceCode")
                    {
                        try
                        {
                            compressedResult = MSCompression.Compress(ConvertArray.FromStringUTF8(pair.Value.ValueString));
                        }
                        catch (CompressionException e)
                        {
                            CmLog.Log(LoggingType.Error, e.Message);
                        }
                        break;
                    }
                }
            }
            else
            {
                // CreateSectionsIfEmpty first gives changed sections their default keywords.
                // RemoveAutoGeneratedCode then strips the statements generated earlier.
                // SaveSection can then add fresh statements to the keywords that remain, without
                // leaving duplicates of the old ones.
                CreateSectionsIfEmpty();
                RemoveAutoGeneratedCode();
            }

            BeginSave();
            m_saveMessageStatus = SaveMessageStatus.Unknown;
            m_saveMessageText = "";
            m_messageDevices.Clear();

            foreach (IDevice device in m_devices)
            {
                for (ushort iCon = 1; iCon <= 10; iCon++)
                {
                    // The IP string is written whenever all devices share one value, even when it
                    // did not change. A password is written only after ConnectionPasswordChanged
                    // has marked it changed.
                    if (!m_svcAlarmConnectToIpStr[iCon - 1].MultipleValue)
                    {
                        m_requestCount++;
                        device.WriteDeviceValue(OpCodeAlarmConnectToIpStrWrite, iCon, m_svcAlarmConnectToIpStr[iCon - 1].Value, new ValueOptions(this).IntTag(iCon - 1));
                    }
                    if (!m_svcRemotePassword[iCon - 1].MultipleValue && m_svcRemotePassword[iCon - 1].Changed)
                    {
                        m_requestCount++;
                        device.WriteDeviceValue(OpCodeRemotePasswordWrite, iCon, m_svcRemotePassword[iCon - 1].Value, new ValueOptions(this).IntTag(iCon - 1));
                    }
                }

                m_requestCount++; // for sending event script
                m_requestCount++; // for compiling
                if (!m_besSourceCodeChanged)
                {
                    // Both requests above are taken back when a device without a parsed script
                    // is skipped here.
                    if (!m_besManager.ContainsKey(device))
                    {
                        m_requestCount -= 2;
                        continue;
                    }

                    // Every changed section is rebuilt for this device before its script is
                    // generated, so the compressed text includes all edits.
                    foreach (KeyValuePair<string, string> pair in m_sectionChanged)
                    {
                        SaveSection(device, pair.Value);
                    }
                    try
                    {
                        string sourcecode = m_besManager[device].GetSourceCode();
                        CmLog.Log(LoggingCategory.BoolEngineScript, "DynBoolEngineScript.SaveValuesNCM: Script source for device \"" + device.URL.ID + "\"\n" + HidePasswords(sourcecode));
                        compressedResult = MSCompression.Compress(ConvertArray.FromStringUTF8(sourcecode));
                    }
                    catch (CompressionException e)
                    {
                        CmLog.Log(LoggingType.Error, e.Message);
                    }
                }

                // The device is listed as awaiting a reply only just before its script write, so
                // MessageReceived counts replies to this write only.
                m_messageDevices.Add(device);
                device.WriteDeviceValue(OpCodeBoolEngineScriptWrite, 0, compressedResult, new ValueOptions(this));
            }
            EndSave();
        }

        /// <summary>
        /// When the manager is frozen, the save status dialog is closed as well.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (State == ControlState.Freeze)
            {
                CloseFlyingInfoDialog();
            }
        }

        /// <summary>
        /// Drops every parsed script, backup, changed-section mark and slot value, so the next
        /// LoadValues starts from the device data alone. The checksum lock is removed from every
        /// registered control, and the status dialog is closed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_svcEventScript.Reset();
            m_saveMessageStatus = SaveMessageStatus.Unknown;
            m_besSourceCodeChanged = false;
            m_sectionChanged.Clear();

            m_besManager.Clear();
            m_valueBackup.Clear();

            IsValueChanged = false;

            m_biComValPrePositionCollection.Clear();
            m_dayMode.Clear();

            m_messageDevices.Clear();

            for (int i = 0; i < 10; i++)
            {
                m_svcAlarmConnectToIpStr[i].Reset();
                m_svcRemotePassword[i].Reset();
                m_svcRemotePassword[i].Changed = false;
            }
            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                pair.Value.ClearStatus(InvalidChecksum);
            }
            CloseFlyingInfoDialog();
        }

        /// <summary>
        /// Handles one read reply. Replies that arrive while frozen, or with a null value, are
        /// dropped. Each id handled below adds one to ReceivedCount and then calls
        /// CheckReceiveStatus; an id that is not handled returns without counting.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) { return; }
            if (val == null) { return; }

            // The script arrives as compressed bytes for one device. If decompression fails, the
            // error is logged and an empty script is parsed instead.
            if (id.Equals(EVENT_SCRIPT))
            {
                if (val.GetType() != typeof(byte[])) { return; }
                if (vo.Device == null) { return; }

                string sourcecode = "";

                try
                {
                    byte[] decompressed = MSCompression.Decompress((byte[])val);
                    if (decompressed != null)
                    {
                        sourcecode = ConvertArray.ToStringFromUTF8(decompressed, 0, decompressed.Length); ;
                        CmLog.Log(LoggingCategory.BoolEngineScript, "DynBoolEngineScript.SetValue: Script source for device \"" + vo.Device.URL.ID + "\"\n" + HidePasswords(sourcecode));
                    }
                }
                catch (CompressionException e)
                {
                    CmLog.Log(LoggingType.Error, e.Message);
                }

                // Every device's source goes into the same container, whose MultipleValue is what
                // ValueString and SetValueToControl check.
                m_svcEventScript.Value = sourcecode;
                // Script version: VIPX with the 0x300 value gives 3; membership in both vipx_v4
                // and nbc overrides that with 4; ULTRA8 overrides with 3; and a version still at 0
                // becomes 4. Version 3 has one checksum for the whole script, version 4 one
                // checksum per section, as SetValueToControl checks.
                BesManager besManager = new BesManager(0);
                if (RcppUtil.IsDeviceFamily(vo.Device, DeviceFamilyType.VIPX, 0x300))
                {
                    besManager.Version = 3;
                }
                if (RcppUtil.AllDeviceFamilyMatch(vo.Device, new[] {"vipx_v4", "nbc"}))
                {
                    besManager.Version = 4;
                }
                if (vo.Device.Type == DeviceType.ULTRA8)
                {
                    besManager.Version = 3;
                }
                if (besManager.Version == 0)
                {
                    besManager.Version = 4;
                }
                besManager.Parse(sourcecode);
                // Only the first script parsed for a device is kept; a later reply for the same
                // device is parsed and then dropped.
                if (!m_besManager.ContainsKey(vo.Device))
                {
                    m_besManager.Add(vo.Device, besManager);
                }
            }
            else if (id.StartsWith(ALARM_CONNECT_TO_IP_STR))
            {
                // vo.iTag is the slot index 0 to 9 that LoadValues attached to the read.
                m_svcAlarmConnectToIpStr[vo.iTag].Value = val.ToString();
            }
            else if (id.StartsWith(REMOTE_PASSWORD))
            {
                m_svcRemotePassword[vo.iTag].Value = val.ToString();
            }
            else if (id.StartsWith("bicom:0006200082a") || id.StartsWith("bicom:0006200084a"))
            {
                if (val != null)
                {
                    byte[] valImage = (byte[])val;
                    if (valImage.Length >= 16) // no need to contain standstill time
                    {
                        BiComValPrePosition biComValPrePosition = null;
                        if (m_biComValPrePositionCollection.TryGetValue(vo.Device, out biComValPrePosition))
                        {
                            biComValPrePosition.SetPrePosition(valImage);
                        }
                    }
                }
            }
            else if (id.StartsWith("bicom:0004055001us") || id.StartsWith("bicom:0004020001us"))
            {
                // The value is unboxed as ushort and replaces any earlier value for the device.
                if (m_dayMode.ContainsKey(vo.Device))
                {
                    m_dayMode[vo.Device] = (ushort)val;
                }
                else
                {
                    m_dayMode.Add(vo.Device, (ushort)val);
                }
            }
            else if (id.StartsWith("bicom:0004041201us"))
            {
                // ready: no differentiation between evoxx or ptzc required
            }
            else
            {
                return;
            }

            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// When the sections are being rebuilt, errors for ids other than the script, the
        /// connection strings, the passwords and bicom values are ignored. While raw source is
        /// being saved, every error goes to the base handler.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze) { return; }
            if (!m_besSourceCodeChanged)
            {
                if (!DynUtil.EqualID(EVENT_SCRIPT, id) &&
                    !RcppUtil.IsEqualCommandNoRWFlag(ALARM_CONNECT_TO_IP_STR, id) &&
                    !RcppUtil.IsEqualCommandNoRWFlag(REMOTE_PASSWORD, id) &&
                    !id.StartsWith("bicom:"))
                {
                    return;
                }
            }

            base.RWError(id, vo);
        }

        /// <summary>
        /// Reply to a script write. Only the script opcode and devices still awaiting a reply
        /// count, each once. A reply shorter than 8 bytes counts without detail. Byte 3 equal to 1
        /// flags an error; the text then comes from byte 8 onward, so a 20-byte reply gives 12
        /// bytes of message.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            if (State == ControlState.Freeze) { return; }
            if (opcode != OpCodeBoolEngineScript) { return; }
            if (!m_messageDevices.Contains(device)) { return; }
            m_messageDevices.Remove(device);
            SavedCount++;
            if (val == null) { CheckSaveStatus(); return; }
            byte[] msg = (byte[])val;
            if (msg == null || msg.Length < 8) { CheckSaveStatus(); return; }
            if (msg[3] == 1)
            {
                // something is not valid
                m_saveMessageStatus = SaveMessageStatus.Error;
                if (msg.Length < 9) { CheckSaveStatus(); return; }
                m_saveMessageText = ConvertArray.ToString(msg, 8, msg.Length - 8);
            }
            CheckSaveStatus();
        }

        /// <summary>
        /// Validation is the same check SaveValues runs first, including its side effect of setting
        /// error statuses.
        /// </summary>
        public override bool IsValidData()
        {
            return ValidateGuiValues();
        }

        /// <summary>
        /// Runs when the user unlocks a checksum-locked cover. The lock status is removed from
        /// every control while window updates and group layouts are suspended, so the controls are
        /// not laid out again one by one. The control state is then re-evaluated, and the manager
        /// is marked changed so that a save regenerates the sections.
        /// </summary>
        public void OnCoverClicked()
        {
            FormsDynTabPage page = Info.IDynParentControl as FormsDynTabPage;
            if (page != null)
            {
                Info.IDynParentControl.DynTabControl.LockWindowUpdate();
                page.TopLevelControlGroups.ForEach((FormsDynGroupBox g) => g.DControl.SuspendLayout());
            }
            foreach (IDynControl dynControl in m_registeredControlsByKey.Values)
            {
                dynControl.ClearStatus(InvalidChecksum);
            }
            CheckDisableControls();
            if (page != null)
            {
                page.TopLevelControlGroups.ForEach((FormsDynGroupBox g) => g.DControl.ResumeLayout());
                Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
            }
            IsValueChanged = true;
        }

        /// <summary>
        /// Resolves the key of the changed control first. If the control is registered under a key
        /// that differs from GetKey, the registered key is used. Then dependent controls are
        /// updated and the section is marked changed, so that SaveValues rebuilds it.
        /// </summary>
        protected override void OnValueChanged(IDynControl idc)
        {
            base.OnValueChanged(idc);
            if (idc == null) { return; }

            string key = GetKey(idc);
            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                if (pair.Value == idc)
                {
                    if (pair.Key != key)
                    {
                        key = pair.Key;
                        break;
                    }
                }
            }

            IDynControl slave = null;

            if (key.StartsWith("connect.Connection.Delete"))
            {
                int iCon = idc.IndexCtrl.IdIndex;
                IDynControl alarmConnection = GetSlave(string.Format("connect.Connection.IP.{0}", iCon));
                IDynControl alarmConnectionPassword = GetSlave(String.Format("connect.$Password.{0}", iCon));
                if (m_svcAlarmConnectToIpStr.Length > iCon)
                {
                    m_svcAlarmConnectToIpStr[iCon].Reset();
                    m_svcAlarmConnectToIpStr[iCon].MultipleValue = false;
                    m_svcAlarmConnectToIpStr[iCon].Value = "0.0.0.0";
                }
                alarmConnection.ValueString = "0.0.0.0";

                alarmConnection.Visible = alarmConnectionPassword.Visible = idc.Visible = false;
                alarmConnection.IsValueChanged = true;
                SendEventValueChanged();
            }

            // IP and password edits update their slot container before the section is marked,
            // because SaveValues writes those containers directly.
            if (key.StartsWith("connect.Connection.IP"))
            {
                ConnectionIpChanged(idc);
                MarkValueChanged(idc, key);
            }
            else if (key.StartsWith("connect.$Password"))
            {
                ConnectionPasswordChanged(idc);
                MarkValueChanged(idc, key);
            }

            switch (key)
            {
                case "addAlarmConnection":
                    AddAlarmConnection();
                    break;
                // Editing the raw text switches SaveValues to raw mode for this manager until
                // Reset.
                case "$SourceCode":
                    IsValueChanged = true;
                    m_besSourceCodeChanged = true;
                    break;
                // The sections of every device are cleared and then only the missing ones are
                // created, so the text shown comes from the empty sections of the first device. If
                // the first device has no parsed script, nothing is shown.
                case "$SetDefaultSourceCode":
                    ClearSections();
                    CreateSectionsIfEmpty();
                    slave = GetSlave("$SourceCode");
                    slave.Reset();
                    if (!m_besManager.ContainsKey(m_devices[0] as IDevice)) { return; }
                    slave.ValueString = m_besManager[m_devices[0] as IDevice].GetSourceCode();
                    IsValueChanged = true;
                    m_besSourceCodeChanged = true;
                    break;
                // The text shown is replaced with the result of BesManager.UpdateChecksum for it,
                // and raw mode is switched on, so this text is what gets written.
                case "$CalcSourceCodeChecksum":
                    slave = GetSlave("$SourceCode");
                    string sourceCode = slave.ValueString;
                    slave.Reset();
                    slave.ValueString = BoolEngineScript.BesManager.UpdateChecksum(sourceCode);
                    IsValueChanged = true;
                    m_besSourceCodeChanged = true;
                    break;
                // Switching either connection mode can show the first IP row and changes the
                // warning on ConnectOnAlarm, through UpdateConnectionControls.
                case "connect.$ConnectOnAlarm":
                    MarkValueChanged(idc, key);
                    UpdateConnectionControls();
                    break;
                case "connect.$AutoConnect":
                    MarkValueChanged(idc, key);
                    UpdateConnectionControls();
                    break;
                case "connect.Connection.Protocol":
                case "connect.Connection.RemotePort":
                case "connect.Connection.LocalCoder":
                case "connect.Connection.RemoteCoder":
                    MarkValueChanged(idc, key);
                    break;
                // On encoders, the RemoteLine value decides whether the RemoteCoder control is
                // enabled.
                case "connect.Connection.RemoteLine":
                    if (m_isEncoder)
                    {
                        ConnectionRemoteLineChanged(idc);
                    }
                    MarkValueChanged(idc, key);
                    break;
                // SSL replaces the range of allowed ports and resets the port to 443 or 80 before
                // the section is marked.
                case "connect.Connection.SSL":
                    ConnectionSSLChanged(idc);
                    MarkValueChanged(idc, key);
                    break;
                case "connect.Connection.Audio":
                case "connect.Connection.LocalLine":
                    if (!m_isEncoder)
                    {
                        ConnectionLocalLineChanged(idc);
                    }
                    MarkValueChanged(idc, key);
                    break;
                case "relais.$RelayFollows[1]":
                case "relais.$RelayFollows[2]":
                case "relais.$RelayFollows[3]":
                case "relais.$RelayFollows[4]":
                case "relais.$RelaisSelect":
                case "relais.$OutputFollows[1]":
                case "relais.$OutputFollows[2]":
                case "relais.OperationMode[1].Idle":
                case "relais.OperationMode[1].High":
                case "relais.OperationMode[2].Idle":
                case "relais.OperationMode[2].High":
                case "relais.OperationMode[3].Idle":
                case "relais.OperationMode[3].High":
                case "relais.OperationMode[4].Idle":
                case "relais.OperationMode[4].High":
                    MarkValueChanged(idc, key);
                    break;
                // The layout decides whether Format and Camera can be edited, and both overlay
                // switches depend on the camera value.
                case "email.AlarmMail.Layout":
                    AlarmEmailLayoutChanged(idc);
                    CheckVCAOverlay("email.AlarmMail");
                    CheckVCAOverlay("ftp.JpegPosting");
                    MarkValueChanged(idc, key);
                    break;
                case "email.AlarmMail.Camera":
                    CheckVCAOverlay("email.AlarmMail");
                    CheckVCAOverlay("ftp.JpegPosting");
                    MarkValueChanged(idc, key);
                    break;
                case "email.AlarmMail.IP":
                case "email.AlarmMail.To":
                case "email.$SendAlarmEmail":
                case "email.AlarmMail.Login":
                case "email.AlarmMail.Port":
                case "email.AlarmMail.From":
                case "email.AlarmMail.Format":
                case "ftp.JpegPosting.Camera":
                case "email.AlarmMail.Password":
                case "email.AlarmMail.VCAOverlay":
                    CheckVCAOverlay("ftp.JpegPosting");
                    MarkValueChanged(idc, key);
                    break;
                case "ftp.JpegPosting.IP":
                case "ftp.JpegPosting.Login":
                case "ftp.JpegPosting.Account":
                case "ftp.$PostingInterval":
                case "ftp.JpegPosting.Path":
                case "ftp.JpegPosting.Format":
                case "ftp.JpegPosting.Suffix":
                case "ftp.JpegPosting.Password":
                case "ftp.JpegPosting.VCAOverlay":
                    MarkValueChanged(idc, key);
                    break;
                // Sending a test mail does not mark anything changed; SendEmailNow writes a
                // throwaway script.
                case "email.$SendNow":
                    SendEmailNow();
                    break;
                // The action decides whether the payload controls are visible.
                case "alarminputs.$Action":
                    CheckDisableControls();
                    MarkValueChanged(idc, key);
                    break;
                case "alarminputs.$CmdModeOnPayload":
                case "alarminputs.$CmdModeOffPayload":
                case "modeSchedule.$cmdModeDayPayload":
                case "modeSchedule.$cmdModeNightPayload":
                    MarkValueChanged(idc, key);
                    break;
                // The day and night range labels are refreshed right away, and the value change is
                // announced.
                case "modeSchedule.$TimeLine":
                    MarkValueChanged(idc, key);
                    CalcModeScheduleTimeLine(idc, key, true);
                    break;
                case "refocusSchedule.$Timer":
                    RefocusScheduleTimerChanged(idc, key);
                    MarkValueChanged(idc, key);
                    break;
                case "refocusSchedule.$Day":
                    MarkValueChanged(idc, key);
                    break;
                case "refocusSchedule.$Time":
                    MarkValueChanged(idc, key);
                    RefocusScheduleTimeChanged(idc, key);
                    break;
                default:
                    break;
            }

            // Vca keys mark their section inline; the value itself is read from the control during
            // save.
            if (key.StartsWith("vca."))
            {
                IsValueChanged = true;
                string[] arKey = key.Split('.');
                if (!m_sectionChanged.ContainsKey(arKey[0]))
                {
                    m_sectionChanged.Add(arKey[0], arKey[0]);
                }
            }
            else if (key.StartsWith("alarmrules."))
            {
                MarkValueChanged(idc, key);
                BesSectionAlarmRules.OnValueChanged(this, idc, key);
            }
        }

        /// <summary>
        /// Marks the whole manager changed and records the section from the key's first part.
        /// "email.AlarmMail.To" records "email", and a section already recorded is not added twice.
        /// </summary>
        private void MarkValueChanged(IDynControl idc, string key)
        {
            IsValueChanged = true;
            string[] arKey = key.Split('.');
            if (!m_sectionChanged.ContainsKey(arKey[0]))
            {
                m_sectionChanged.Add(arKey[0], arKey[0]);
            }
        }

        /// <summary>
        /// Fills the read-only day and night labels from a "begin;end" time line. "28;76" gives day
        /// (07:00 -- 19:00) and night (19:00 -- 07:00). "0;96" gives day Always and an empty night,
        /// equal ends give the reverse, and a time line that does not parse changes nothing. The
        /// night payload is disabled while it is always day.
        /// </summary>
        private void CalcModeScheduleTimeLine(IDynControl idc, string key, bool sendEventValueChanged = false)
        {
            IDynControl timeLineDay = GetSlave("modeSchedule.$ModeDayRangeLabel");
            IDynControl timeLineNight = GetSlave("modeSchedule.$ModeNightRangeLabel");
            IDynControl icCmdModeNightPayload = GetSlave("modeSchedule.$cmdModeNightPayload");

            int iTimeBegin = 0, iTimeEnd = 0;
            if (!StringTools.ParseRange(idc.ValueString, ';', out iTimeBegin, out iTimeEnd)) { return; }

            const int quartersWholeDay = 96;
            const int firstQuarter = 0;
            bool alwaysDay = iTimeBegin == firstQuarter && iTimeEnd == quartersWholeDay;
            bool alwaysNight = iTimeBegin == iTimeEnd;
            string begin = GetTimeText(iTimeBegin);
            string end = GetTimeText(iTimeEnd);

            // convert "24:00" back to a "00:00" which is displayed correctly
            if (end == "24:00")
                end = "00:00";

            string strAlways = tr("Always");
            if (!idc.MultipleValue)
            {
                timeLineDay.ValueString = (alwaysNight)
                        ? ""
                        : (alwaysDay)
                            ? strAlways
                            : "(" + begin + " -- " + end + ")";
            }
            else
            {
                timeLineDay.MultipleValue = true;
            }

            if (!idc.MultipleValue)
            {
                timeLineNight.ValueString = (alwaysDay)
                        ? ""
                        : (alwaysNight)
                            ? strAlways
                            : "(" + end + " -- " + begin + ")";
            }
            else
            {
                timeLineNight.MultipleValue = true;
            }

            icCmdModeNightPayload.AlwaysDisabled = alwaysDay;

            if (sendEventValueChanged)
            {
                SendEventValueChanged();
            }
        }

        /// <summary>
        /// A daily timer enables only the time control and a weekly timer enables time and day; any
        /// other value disables both.
        /// </summary>
        private void RefocusScheduleTimerChanged(IDynControl idc, string key)
        {
            bool day = false;
            bool time = false;
            switch (idc.ValueString)
            {
                case "daily":
                    time = true;
                    break;
                case "weekly":
                    day = true;
                    time = true;
                    break;
            }
            IDynControl refocusScheduleDay = GetSlave("refocusSchedule.$Day");
            IDynControl refocusScheduleTime = GetSlave("refocusSchedule.$Time");
            refocusScheduleDay.AlwaysDisabled = !day;
            refocusScheduleTime.AlwaysDisabled = !time;
        }

        /// <summary>
        /// The label shows the quarter-hour value as a clock time: "30" is shown as 07:30.
        /// </summary>
        private void RefocusScheduleTimeChanged(IDynControl idc, string key)
        {
            idc.Set("labeltext", GetTimeText(GuardedConvert.ToInt32(idc.ValueString)));
        }

        /// <summary>
        /// Shows the shared script text, or the translated multiple marker when devices differ. The
        /// setter resets the container before storing, so any earlier multiple state is dropped.
        /// </summary>
        public override string ValueString
        {
            get
            {
                if (m_svcEventScript.MultipleValue)
                {
                    return Translations.Multiple;
                }
                else
                {
                    return m_svcEventScript.Value;
                }
            }

            set
            {
                m_svcEventScript.Reset();
                m_svcEventScript.Value = value;
            }
        }

        public ArrayList Devices { get { return m_devices; } }

        public Dictionary<IDevice, BiComValPrePosition> BiComValPrePositionCollection { get { return m_biComValPrePositionCollection; } }

        /// <summary>
        /// Runs once every read has been counted. The alarm rules controls are filled first, then
        /// every registered control, with window updates and group layout suspended during the
        /// loop. Afterwards it warns about per-line JPEG resolutions, refreshes the time line
        /// labels, applies dependent enabling and the control states.
        /// </summary>
        private void SetValueToRegisteredControls()
        {
            BesSectionAlarmRules.SetValueToRegisteredControls(this);
            FormsDynTabPage page = Info.IDynParentControl as FormsDynTabPage;
            if (page != null)
            {
                Info.IDynParentControl.DynTabControl.LockWindowUpdate();
                page.TopLevelControlGroups.ForEach((FormsDynGroupBox g) => g.DControl.SuspendLayout());
            }

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                if (dynControl != null)
                {
                    SetValueToControl(dynControl, pair.Key);
                }
            }

            IDynControl jpegFormat;
            if (m_registeredControlsByKey.TryGetValue("ftp.JpegPosting.Format", out jpegFormat))
            {
                foreach (IDevice device in m_devices)
                {
                    // The first camera device with more than one camera line is enough to put the
                    // warning on the format control.
                    if (device.Capabilities.DeviceCategory == CommonDeviceCapabilities.DeviceCategoryEn.Camera && device.Camera.Count > 1)
                    {
                        jpegFormat.SetStatus(ControlStatus.Warning, tr("Each resolution might not be applicable to every line."));
                        break;
                    }
                }
            }

            if (page != null)
            {
                Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
                page.TopLevelControlGroups.ForEach((FormsDynGroupBox g) => g.DControl.ResumeLayout());
            }

            CalcModeScheduleTimeLine(GetSlave("modeSchedule.$TimeLine"), "");
            SetValueToRegisteredControlsFinish();
            CheckDisableControls();
        }

        /// <summary>
        /// A slot holding differing values counts as visible, so its row stays visible; otherwise
        /// the row is shown only for a valid IP.
        /// </summary>
        private bool ConnectionVisible(int connection)
        {
            if (m_svcAlarmConnectToIpStr[connection].MultipleValue) { return true; }
            return IsConnectionIPvalid(m_svcAlarmConnectToIpStr[connection].Value);
        }

        /// <summary>
        /// Adds one value per device that has a parsed script to the control. Differing values are
        /// left to the control's AddValue. A section that is missing or has no objects makes
        /// sectionEmpty true, and then fixed defaults are used. Version 3 locks every control when
        /// the whole script fails its checksum; version 4 locks only the controls of a section that
        /// fails its own.
        /// </summary>
        private void SetValueToControl(IDynControl iDynControl, string key)
        {
            string[] sectionNames = { "connect", "email", "ftp", "vca", "alarminputs", "modeSchedule", "refocusSchedule" };

            foreach (IDevice device in m_devices)
            {
                if (!m_besManager.ContainsKey(device)) { continue; }

                // The raw text is given only when every device is authenticated, or as the
                // multiple marker when the scripts differ.
                if (key == "$SourceCode")
                {
                    if (m_svcEventScript.MultipleValue)
                    {
                        iDynControl.AddValue(null, Translations.Multiple);
                    }
                    else if (m_authenticationValid)
                    {
                        iDynControl.AddValue(null, m_svcEventScript.Value);
                    }
                }

                bool sectionEmpty = false;
                int index = 1;

                // The relais section classes decide this value. A null result adds nothing, and
                // any other result is also kept as this device's backup.
                if (key.StartsWith("relais."))
                {
                    string relaisValue = BesSectionRelais.Load(device, iDynControl, key, this);
                    if (relaisValue != null)
                    {
                        iDynControl.AddValue(null, relaisValue);
                        MakeValueBackup(relaisValue, device, iDynControl.Info.ID);
                    }
                }

                // relais, alarmrules and the raw-source keys are not in this list, so for them
                // sectionEmpty stays false.
                foreach (string sectionName in sectionNames)
                {
                    if (key.StartsWith(sectionName + "."))
                    {
                        BesSection keySection = GetSection(device, sectionName);
                        sectionEmpty = keySection == null || keySection.Objects.Count == 0;
                        break;
                    }
                }

                bool invalidChecksum = false;
                // The three raw-source controls are never locked, so the script can still be
                // edited and re-checksummed.
                if (key != "$SourceCode" && key != "$SetDefaultSourceCode" && key != "$CalcSourceCodeChecksum")
                {
                    switch (m_besManager[device].Version)
                    {
                        case 3:
                            invalidChecksum = !m_besManager[device].ChecksumOk;
                            break;
                        case 4:
                            // GetSectionName maps "email.AlarmMail.IP" to "email". A key without a
                            // dot names no section, so that control is not locked.
                            BesSection checkedSection = GetSection(device, GetSectionName(key));
                            invalidChecksum = checkedSection != null && !checkedSection.ChecksumOk;
                            break;
                    }
                }

                if (invalidChecksum)
                {
                    iDynControl.SetStatus(InvalidChecksum, true);
                    if (iDynControl.CoverInfo != null)
                    {
                        // Unlocking the cover then runs OnCoverClicked.
                        iDynControl.CoverInfo.unlockRequested += OnCoverClicked;
                    }
                }

                // The IP row shows the shared slot value, not a value per device. Visibility comes
                // from ConnectionVisible. A control without an index cannot be tied to a slot and
                // is disabled, and a negative index is marked as invalid.
                if (key.StartsWith("connect.Connection.IP"))
                {
                    if (iDynControl.IndexCtrl != null)
                    {
                        int idIndex = iDynControl.IndexCtrl.IdIndex;
                        if (idIndex < 0)
                        {
                            iDynControl.SetStatus(StatusInfo.InvalidNumDesc, true);
                        }
                        else if (m_svcAlarmConnectToIpStr[idIndex].MultipleValue)
                        {
                            iDynControl.MultipleValue = true;
                        }
                        else
                        {
                            iDynControl.AddValue(null, m_svcAlarmConnectToIpStr[idIndex].Value);
                        }
                        SetControlRowVisible(iDynControl, ConnectionVisible(idIndex));
                    }
                    else
                    {
                        iDynControl.AlwaysDisabled = true;
                    }
                }
                else if (key.StartsWith("connect.$Password"))
                {
                    if (iDynControl.IndexCtrl != null)
                    {
                        int idIndex = iDynControl.IndexCtrl.IdIndex;
                        if (idIndex < 0)
                        {
                            iDynControl.SetStatus(StatusInfo.InvalidNumDesc, true);
                        }
                        else if (m_svcRemotePassword[idIndex].MultipleValue)
                        {
                            iDynControl.MultipleValue = true;
                        }
                        else
                        {
                            iDynControl.AddValue(null, m_svcRemotePassword[idIndex].Value);
                        }
                        bool connectionVisible = ConnectionVisible(idIndex);
                        // The password row of slot 10 is always shown. Without a connection in
                        // that slot, its label says General password instead of Password
                        // destination 10.
                        SetControlRowVisible(iDynControl, idIndex == 9 || connectionVisible);
                        if (idIndex == 9)
                        {
                            iDynControl.Info.Label = connectionVisible ? tr("Password destination 10") : tr("General password");
                        }
                    }
                    else
                    {
                        iDynControl.AlwaysDisabled = true;
                    }
                }

                switch (key)
                {
                    // An empty connect section means no alarm connection, and that state is kept
                    // as the backup.
                    case "connect.$ConnectOnAlarm":
                        if (sectionEmpty)
                        {
                            iDynControl.AddValue(null, "0");
                            MakeValueBackup("0", device, iDynControl.Info.ID);
                        }
                        else { SetConnectOnAlarm(device, iDynControl); }
                        break;
                    case "connect.Connection.Protocol":
                        if (sectionEmpty) { iDynControl.AddValue(null, "UDP"); }
                        else { SetValue(device, iDynControl, key, index, false, "UDP"); }
                        break;
                    case "connect.Connection.RemotePort":
                        if (sectionEmpty) { iDynControl.AddValue(null, "80"); }
                        else { iDynControl.AddValue(null, GetValue(device, key, index, "80")); }
                        break;
                    // A missing RemoteLine defaults to 0 on encoders and to 1 on decoders,
                    // matching the way the save paths remove RemoteLine 0.
                    case "connect.Connection.RemoteLine":
                        string remoteLine = !sectionEmpty ? GetValue(device, key, index) : "";
                        if (sectionEmpty || string.IsNullOrEmpty(remoteLine))
                        {
                            remoteLine = m_isEncoder ? "0" : "1";
                        }
                        iDynControl.AddValue(null, remoteLine);
                        break;
                    case "connect.Connection.RemoteCoder":
                        string remoteCoder = !sectionEmpty ? GetValue(device, key, index) : "";
                        if (sectionEmpty || string.IsNullOrEmpty(remoteCoder))
                        {
                            remoteCoder = "0";
                        }
                        iDynControl.AddValue(null, remoteCoder);
                        break;
                    // An empty section gives LocalCoder 1, but a section without the parameter
                    // gives 0, the value that SetBesConnectionLocalCoder saves by removing the
                    // parameter.
                    case "connect.Connection.LocalCoder":
                        string localCoder = !sectionEmpty ? GetValue(device, key, index) : "1";
                        if (string.IsNullOrEmpty(localCoder))
                        {
                            localCoder = "0";
                        }
                        iDynControl.AddValue(null, localCoder);
                        break;
                    case "connect.Connection.SSL":
                        if (sectionEmpty) { iDynControl.AddValue(null, "false"); }
                        else { SetValue(device, iDynControl, key, index, false, "false"); }
                        break;
                    case "connect.$AutoConnect":
                        if (sectionEmpty)
                        {
                            iDynControl.AddValue(null, "0");
                            MakeValueBackup("0", device, iDynControl.Info.ID);
                        }
                        else { SetAutoConnect(device, iDynControl); }
                        break;
                    case "connect.Connection.Audio":
                        if (sectionEmpty) { iDynControl.AddValue(null, "false"); }
                        else { SetValue(device, iDynControl, key, index, false, "false"); }
                        break;
                    // An empty section defaults to LocalLine 1 for encoders and for DECODER_HD,
                    // and to 0 for other decoders.
                    case "connect.Connection.LocalLine":
                        string localLine = !sectionEmpty
                            ? GetValue(device, key, index, "1")
                            : m_isEncoder ? "1" : device.Type == DeviceType.DECODER_HD ? "1" : "0";
                        iDynControl.AddValue(null, localLine);
                        break;
                    // 2 means no mail statement; SetSendAlarmEmail gives 1 only when an
                    // if-statement runs mail.
                    case "email.$SendAlarmEmail":
                        if (sectionEmpty) { iDynControl.AddValue(null, "2"); }
                        else { SetSendAlarmEmail(device, iDynControl); }
                        break;
                    case "email.AlarmMail.IP":
                        if (sectionEmpty) { iDynControl.AddValue(null, "0.0.0.0"); }
                        else { SetValue(device, iDynControl, key, true); }
                        break;
                    case "email.AlarmMail.Port":
                        if (sectionEmpty) { iDynControl.AddValue(null, "25"); }
                        else { SetValue(device, iDynControl, key, true, "25"); }
                        break;
                    case "email.AlarmMail.Login":
                    case "email.AlarmMail.Password":
                    case "email.AlarmMail.To":
                    case "email.AlarmMail.From":
                        if (sectionEmpty) { iDynControl.AddValue(null, ""); }
                        else { SetValue(device, iDynControl, key, true); }
                        break;
                    case "email.AlarmMail.Layout":
                        if (sectionEmpty) { iDynControl.AddValue(null, "Standard"); }
                        else { SetValue(device, iDynControl, key, false); }
                        break;
                    case "email.AlarmMail.Format":
                        if (sectionEmpty) { iDynControl.AddValue(null, string.Empty); }
                        else { SetValue(device, iDynControl, key, false); }
                        break;
                    // Camera numbers become a bitmask. A loaded control that is left without text
                    // is set to 0, the value that keeps the overlay disabled.
                    case "email.AlarmMail.Camera":
                        if (sectionEmpty)
                        {
                            iDynControl.AddValue(null, "0");
                            break;
                        }
                        SetBitmask(device, iDynControl, key);
                        if (iDynControl.State == ControlState.Loaded && iDynControl.ValueString == "")
                        {
                            iDynControl.ValueString = "0";
                        }
                        break;
                    case "email.AlarmMail.VCAOverlay":
                    case "ftp.JpegPosting.VCAOverlay":
                        if (sectionEmpty) { iDynControl.AddValue(null, "false"); }
                        else { SetValue(device, iDynControl, key, true); }
                        break;
                    case "ftp.JpegPosting.Format":
                        // Format falls back to the control's own default, when it has one, instead
                        // of a fixed text.
                        if (sectionEmpty && iDynControl.DefaultValue != null) { iDynControl.AddValue(null, iDynControl.DefaultValue); }
                        else { SetValue(device, iDynControl, key, false); }
                        break;
                    case "ftp.JpegPosting.Suffix":
                        if (sectionEmpty) { iDynControl.AddValue(null, "Overwrite"); }
                        else { SetValue(device, iDynControl, key, false); }
                        break;
                    // Read from the OperationMode keyword of the ftp section whether or not that
                    // section is empty.
                    case "ftp.$PostingInterval":
                        SetPostingInterval(device, iDynControl);
                        break;
                    // Without a posting account in the script, the first key of the control's
                    // value map is used.
                    case "ftp.JpegPosting.Account":
                        string valueMap = iDynControl?.Get("valuemap")?.ToString();
                        string firstAccount = string.Empty;
                        if (valueMap != null)
                        {
                            firstAccount = ValueMapBuilder.GetFirstKey(valueMap);
                        }
                        if (sectionEmpty) { iDynControl.AddValue(null, firstAccount); }
                        else { SetValue(device, iDynControl, key, true, firstAccount); }
                        break;
                    case "ftp.JpegPosting.IP":
                        if (sectionEmpty) { iDynControl.AddValue(null, "0.0.0.0"); }
                        else { SetValue(device, iDynControl, key, true); }
                        break;
                    case "ftp.JpegPosting.Login":
                    case "ftp.JpegPosting.Password":
                    case "ftp.JpegPosting.Path":
                        if (sectionEmpty) { iDynControl.AddValue(null, ""); }
                        else { SetValue(device, iDynControl, key, true); }
                        break;
                    case "ftp.JpegPosting.Camera":
                        if (sectionEmpty) { iDynControl.AddValue(null, "0"); }
                        else { SetBitmask(device, iDynControl, key); }
                        break;
                    case "alarminputs.$Action":
                        if (sectionEmpty) { iDynControl.AddValue(null, "0"); }
                        else { SetAlarmInputsAction(device, iDynControl); }
                        break;
                    case "alarminputs.$CmdModeOnPayload":
                    case "alarminputs.$CmdModeOffPayload":
                        if (sectionEmpty) { iDynControl.AddValue(null, "1"); }
                        else { SetAlarmInputsSwitchMode(device, iDynControl, key.Substring("alarminputs.$".Length)); }
                        break;
                    // An empty modeSchedule section shows the day mode value read from the device,
                    // or 1 when none was read.
                    case "modeSchedule.$cmdModeDayPayload":
                        if (sectionEmpty)
                        {
                            ushort dayMode = 0;
                            iDynControl.AddValue("cmdModeDayPayload", m_dayMode.TryGetValue(device, out dayMode) ? dayMode.ToString() : "1");
                        }
                        else { SetModeScheduleCmdMode(device, iDynControl, key.Substring("modeSchedule.$".Length)); }
                        break;
                    case "modeSchedule.$cmdModeNightPayload":
                        if (sectionEmpty) { iDynControl.AddValue("cmdModeNightPayload", "1"); }
                        else { SetModeScheduleCmdMode(device, iDynControl, key.Substring("modeSchedule.$".Length)); }
                        break;
                    case "modeSchedule.$TimeLine":
                        // "0;96" spans all 96 quarter hours, which the save path treats as always
                        // day.
                        if (sectionEmpty) { iDynControl.AddValue("TimeLine", "0;96"); }
                        else { SetModeScheduleTimeLine(device, iDynControl); }
                        break;
                    case "refocusSchedule.$Timer":
                        if (sectionEmpty) { iDynControl.AddValue(null, "never"); }
                        else { SetRefocusScheduleTimer(device, iDynControl); }
                        break;
                    case "refocusSchedule.$Day":
                        if (sectionEmpty)
                        {
                            iDynControl.AddValue(null, "Su");
                            iDynControl.AlwaysDisabled = true;
                        }
                        else { SetRefocusScheduleDay(device, iDynControl); }
                        break;
                    case "refocusSchedule.$Time":
                        if (sectionEmpty)
                        {
                            iDynControl.AddValue(null, "0");
                            iDynControl.AlwaysDisabled = true;
                        }
                        else { SetRefocusScheduleTime(device, iDynControl); }
                        break;
                }

                // The vca keys are indexed by line and are handled after the fixed keys; an empty
                // section shows input 0 and configuration 0.
                if (key.StartsWith("vca.InputID["))
                {
                    if (sectionEmpty)
                    {
                        iDynControl.AddValue(null, "0");
                        MakeValueBackup("0", device, iDynControl.Info.ID);
                    }
                    else
                    {
                        SetVcaInputID(device, iDynControl, key);
                    }
                }
                else if (key.StartsWith("vca.VCAConfiguration["))
                {
                    string configuration = GetValue(device, key);
                    if (sectionEmpty || configuration.Length == 0)
                    {
                        iDynControl.AddValue(null, "0");
                        // Moves on to the next device, so every device adds its value for this
                        // key.
                        continue;
                    }
                    SetValue(device, iDynControl, key, false);
                    continue;
                }
                else if (key.StartsWith("vca.OperationMode["))
                {
                    // Delay 1 is the value that SaveSectionVCA stores as 10, the same High(10)
                    // that CreateSectionVCA writes.
                    if (sectionEmpty)
                    {
                        iDynControl.AddValue(null, "1");
                        continue;
                    }
                    SetDelayValue(device, iDynControl, key);
                    continue;
                }
            }
        }

        /// <summary>
        /// Applies rules that depend on several filled values. SSL selects the allowed port ranges,
        /// LocalCoder gets a value map of stream numbers 1 to N, a non-Standard mail layout
        /// disables Format and Camera, and the line controls decide whether the coder controls are
        /// enabled. The overlays and connection controls are updated last.
        /// </summary>
        private void SetValueToRegisteredControlsFinish()
        {
            IDynControl remotePort = GetSlave("connect.Connection.RemotePort");
            bool ssl = false;
            bool multiple = false;
            GetControlValueBool("connect.Connection.SSL", ref ssl, ref multiple);
            if (multiple)
            {
                remotePort.AlwaysDisabled = true;
                remotePort.MultipleValue = true;
            }
            else if (ssl)
            {
                remotePort.AlwaysDisabled = false;
                remotePort.SetAttribute("valuemaprange", "443-443|10443-10543");
            }
            else
            {
                remotePort.AlwaysDisabled = false;
                remotePort.SetAttribute("valuemaprange", "80-80|1756-1756|10000-10100");
            }

            // With 3 video streams, the value map holds "1", "2" and "3". Without streams, the
            // LocalCoder map is left as it is.
            uint streamCount = DynLayoutTools.VideoStreamCount(m_devices);
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            for (uint i = 1; i <= streamCount; i++)
            {
                valueMapCreator.Add(i.ToString());
            }
            if (valueMapCreator.Items.Count > 0)
            {
                GetSlave("connect.Connection.LocalCoder").SetAttribute("valuemap", valueMapCreator.Create(m_devices.Count));
            }

            IDynControl format = GetSlave("email.AlarmMail.Format");
            IDynControl camera = GetSlave("email.AlarmMail.Camera");
            camera.AlwaysDisabled = false;
            IDynControl layout = GetSlave("email.AlarmMail.Layout");
            if (layout.ValueString != "Standard")
            {
                if (format != null) { format.AlwaysDisabled = true; }
                if (camera != null) { camera.AlwaysDisabled = true; }
            }

            if (m_isEncoder)
            {
                ConnectionRemoteLineChanged(GetSlave("connect.Connection.RemoteLine"));
            }
            else
            {
                ConnectionLocalLineChanged(GetSlave("connect.Connection.LocalLine"));
            }

            CheckVCAOverlay("email.AlarmMail");
            CheckVCAOverlay("ftp.JpegPosting");
            UpdateConnectionControls();
        }

        /// <summary>
        /// A connection mode counts as on when its control holds one value other than 0. With both
        /// modes off, every other connect control is disabled except the IP, delete and password
        /// rows, which stay editable. connectionVisible reports whether any IP row is visible.
        /// </summary>
        private bool IsConnectionEnabled(out bool connectionVisible)
        {
            IDynControl connectOnAlarm = GetSlave("connect.$ConnectOnAlarm");
            IDynControl autoConnect = GetSlave("connect.$AutoConnect");
            connectionVisible = false;
            bool onAlarmEnabled = !connectOnAlarm.MultipleValue && connectOnAlarm.ValueString != "0";
            bool autoConnectEnabled = !autoConnect.MultipleValue && autoConnect.ValueString != "0";

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                if (pair.Key.StartsWith("connect.") && pair.Value != connectOnAlarm && pair.Value != autoConnect)
                {
                    bool disabled = !(onAlarmEnabled || autoConnectEnabled);
                    if (pair.Key.StartsWith("connect.Connection.IP"))
                    {
                        connectionVisible |= pair.Value.Visible;
                    }
                    if (pair.Key.StartsWith("connect.Connection.IP") ||
                        pair.Key.StartsWith("connect.Connection.Delete") ||
                        pair.Key.StartsWith("connect.$Password"))
                    {
                        disabled = false;
                    }
                    pair.Value.AlwaysDisabled = disabled;
                }
            }
            return onAlarmEnabled || autoConnectEnabled;
        }

        /// <summary>
        /// When a mode is on but no IP row is visible, the first row is shown. The add button is
        /// disabled while ConnectOnAlarm is 0 or slots 0 to 8 all have connections. With both modes
        /// at 0, every device's connect section is emptied, stopping at the first device without
        /// one. Otherwise ConnectOnAlarm warns until some row holds a valid IP.
        /// </summary>
        private void UpdateConnectionControls()
        {
            bool connectionVisible;
            if (IsConnectionEnabled(out connectionVisible) && !connectionVisible)
            {
                AddAlarmConnection();
            }

            IDynControl connectOnAlarmSlave = GetSlave("connect.$ConnectOnAlarm");
            GetSlave("addAlarmConnection").AlwaysDisabled = connectOnAlarmSlave.ValueString == "0" || Enumerable.Range(0, 9).All(x => ConnectionVisible(x));

            IDynControl connectOnAlarm, autoConnect;
            if (m_registeredControlsByKey.TryGetValue("connect.$ConnectOnAlarm", out connectOnAlarm) &&
                m_registeredControlsByKey.TryGetValue("connect.$AutoConnect", out autoConnect))
            {
                if (connectOnAlarm.ValueString == "0" && autoConnect.ValueString == "0")
                {
                    foreach (IDevice device in m_devices)
                    {
                        BesSection section = GetSection(device, "connect");
                        if (section == null) { return; }
                        section.Objects.Clear();
                    }
                    connectOnAlarm.SetStatus(ControlStatus.Default, "");
                    return;
                }

                bool anyValid = Enumerable.Range(0, 10).Any(num => IsConnectionIPvalid(GetSlave(string.Format("connect.Connection.IP.{0}", num)).ValueString));
                connectOnAlarm.SetStatus(ControlStatus.Default, anyValid ? "" : tr("Valid connection configuration required"));
            }
        }

        /// <summary>
        /// Quotes are trimmed from text values. valIfempty replaces an empty result only when it is
        /// given.
        /// </summary>
        private void SetValue(IDevice device, IDynControl iDynControl, string key, bool trimString, string valIfempty = null)
        {
            string val = GetValue(device, key);
            if (trimString) { val = val.Trim('"'); }
            if (valIfempty != null && string.IsNullOrEmpty(val)) { val = valIfempty; }
            iDynControl.AddValue(null, val);
        }

        /// <summary>
        /// Drops the last character, the inverse of the multiplication by 10 in SaveSectionVCA:
        /// "30" gives "3". An empty value gives "1".
        /// </summary>
        private void SetDelayValue(IDevice device, IDynControl iDynControl, string key)
        {
            string val = GetValue(device, key);
            iDynControl.AddValue(null, val.Length > 0 ? val.Substring(0, val.Length - 1) : "1");
        }

        private void SetValue(IDevice device, IDynControl iDynControl, string key, int index, bool trimString)
        {
            string val = GetValue(device, key, index);
            if (trimString) { val = val.Trim('"'); }
            iDynControl.AddValue(null, val);
        }

        private void SetValue(IDevice device, IDynControl iDynControl, string key, int index, bool trimString, string defaultValue)
        {
            string val = GetValue(device, key, index, defaultValue);
            if (trimString) { val = val.Trim('"'); }
            iDynControl.AddValue(null, val);
        }

        /// <summary>
        /// Without values in the script, the control gets no value from this device.
        /// </summary>
        private void SetBitmask(IDevice device, IDynControl iDynControl, string key)
        {
            string[] values = GetValues(device, key);
            if (values == null || values.Length == 0) { return; }
            iDynControl.AddValue(null, ComposeBitmask(values));
        }

        /// <summary>
        /// Returns the first value of the first Payload parameter with values, still in quotes;
        /// callers trim them.
        /// </summary>
        private static string GetPayload(BesKeyword besKeyword)
        {
            string payload = "";
            foreach (BesParam besParam in besKeyword.Params)
            {
                if (besParam.Name == "Payload" && besParam.Values.Count > 0)
                {
                    payload = besParam.Values[0].ToString();
                }
                if (payload.Length > 0) { break; }
            }
            return payload;
        }

        /// <summary>
        /// Reads the action back from the first BicomCommand that names one. cmdMode with payloads
        /// 0x0001 to 0x0006 gives 2 to 7, a cmdNightmodeOff prefix gives 1, and cmdModeOff or
        /// cmdModeOn prefixes give 2. When nothing matches, an empty value is added and kept as
        /// backup.
        /// </summary>
        private void SetAlarmInputsAction(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "alarminputs");
            if (section == null) { return; }

            string action = "";
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "bicomcommand")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword != null)
                    {
                        if (besKeyword.InstName == "cmdMode")
                        {
                            switch (GetPayload(besKeyword).Trim('"'))
                            {
                                case "0x0001": action = "2"; break;
                                case "0x0002": action = "3"; break;
                                case "0x0003": action = "4"; break;
                                case "0x0004": action = "5"; break;
                                case "0x0005": action = "6"; break;
                                case "0x0006": action = "7"; break;
                            }
                        }
                        else if (besKeyword.InstName.StartsWith("cmdNightmodeOff"))
                        {
                            action = "1";
                        }
                        else if (besKeyword.InstName.StartsWith("cmdModeOff") || besKeyword.InstName.StartsWith("cmdModeOn"))
                        {
                            action = "2";
                        }
                    }
                    if (action.Length > 0) { break; }
                }
            }
            iDynControl.AddValue(null, action);
            MakeValueBackup(action, device, iDynControl.Info.ID);
        }

        /// <summary>
        /// Finds the On or Off command, with or without a line suffix 1 to 4, and parses its
        /// payload as hex: "0x0003" gives 3. A payload that does not parse keeps the default 1. The
        /// result is never empty, so the first matching command decides.
        /// </summary>
        private void SetAlarmInputsSwitchMode(IDevice device, IDynControl iDynControl, string ctrlID)
        {
            BesSection section = GetSection(device, "alarminputs");
            if (section == null) { return; }

            string payloadValue = "1";
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "bicomcommand")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword == null) { continue; }

                    string instName = besKeyword.InstName;
                    bool match = false;
                    switch (ctrlID)
                    {
                        case "CmdModeOnPayload":
                            match = instName == "cmdModeOn" || instName == "cmdModeOn1" || instName == "cmdModeOn2" || instName == "cmdModeOn3" || instName == "cmdModeOn4";
                            break;
                        case "CmdModeOffPayload":
                            match = instName == "cmdModeOff" || instName == "cmdModeOff1" || instName == "cmdModeOff2" || instName == "cmdModeOff3" || instName == "cmdModeOff4";
                            break;
                    }
                    if (!match) { continue; }

                    string payload = GetPayload(besKeyword);
                    try
                    {
                        payloadValue = Convert.ToInt16(payload.Trim('"'), 16).ToString();
                    }
                    catch { }
                    if (payloadValue.Length > 0) { break; }
                }
            }
            iDynControl.AddValue(null, payloadValue);
            MakeValueBackup(payloadValue, device, iDynControl.Info.ID);
        }

        /// <summary>
        /// 2 when the section has an if on "!input(1)" (start on high and stop on low), 1 when an
        /// if tests Input, VideoAlarm, Motion, AudioAlarm or VirtualAlarm, and 0 otherwise. The
        /// Input(1) start statement of mode 2 also matches the alarm test, so the inputLow check is
        /// done first.
        /// </summary>
        private void SetConnectOnAlarm(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "connect");
            if (section == null) { return; }

            bool inputLow = false;
            bool alarm = false;
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Statement && besObject.Name.ToLower() == "if")
                {
                    BesStatement besStatement = (BesStatement)besObject;
                    if (besStatement != null)
                    {
                        if (besStatement.Expression.ToLower() == "!input(1)")
                        {
                            inputLow = true;
                        }
                        else if (besStatement.Expression.Contains("Input") ||
                                 besStatement.Expression.Contains("VideoAlarm") ||
                                 besStatement.Expression.Contains("Motion") ||
                                 besStatement.Expression.Contains("AudioAlarm") ||
                                 besStatement.Expression.Contains("VirtualAlarm"))
                        {
                            alarm = true;
                        }
                    }
                }
            }

            string val;
            if (inputLow) { val = "2"; }
            else if (alarm) { val = "1"; }
            else { val = "0"; }
            iDynControl.AddValue(null, val);
            MakeValueBackup(val, device, iDynControl.Info.ID);
        }

        /// <summary>
        /// 1 when an if-statement runs autoconlist, otherwise 0. Either result is kept as backup.
        /// </summary>
        private void SetAutoConnect(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "connect");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Statement && besObject.Name.ToLower() == "if")
                {
                    BesStatement besStatement = (BesStatement)besObject;
                    if (besStatement != null && besStatement.Statement.ToLower() == "autoconlist")
                    {
                        iDynControl.AddValue(null, "1");
                        MakeValueBackup("1", device, iDynControl.Info.ID);
                        return;
                    }
                }
            }
            iDynControl.AddValue(null, "0");
            MakeValueBackup("0", device, iDynControl.Info.ID);
        }

        /// <summary>
        /// 1 when an if-statement runs mail, otherwise 2, matching the empty-section default.
        /// </summary>
        private void SetSendAlarmEmail(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "email");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Statement && besObject.Name.ToLower() == "if")
                {
                    BesStatement besStatement = (BesStatement)besObject;
                    if (besStatement != null && besStatement.Statement.ToLower() == "mail")
                    {
                        iDynControl.AddValue(null, "1");
                        return;
                    }
                }
            }
            iDynControl.AddValue(null, "2");
        }

        /// <summary>
        /// The Low value of the OperationMode keyword is divided by 10 and rounded: 29 gives 3, the
        /// inverse of interval * 10 - 1 in SetBesPostingInterval. Text that does not parse gives 0.
        /// A keyword without exactly one Low value adds nothing.
        /// </summary>
        private void SetPostingInterval(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "ftp");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "operationmode")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword != null)
                    {
                        BesParam besParam = besKeyword.GetParam("low");
                        if (besParam != null && besParam.Values.Count == 1)
                        {
                            int interval = 0;
                            try
                            {
                                interval = Convert.ToInt32(besParam.Values[0].ToString());
                                interval = (int)Math.Round(interval / 10d);
                            }
                            catch { }
                            iDynControl.AddValue(null, interval.ToString());
                        }
                        return;
                    }
                }
            }
            iDynControl.AddValue(null, "0");
        }

        private void SetVcaInputID(IDevice device, IDynControl iDynControl, string key)
        {
            BesSection section = GetSection(device, "vca");
            if (section == null) { return; }

            int line = ParseIndex(key);
            string tempStateName = "TempState(" + (2 * line + 10).ToString() + ")";
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Assignment && besObject.Name == tempStateName)
                {
                    BesAssignment besAssignment = (BesAssignment)besObject;
                    if (besAssignment != null)
                    {
                        int offset = -2;
                        if (besAssignment.Value.StartsWith("Input"))
                        {
                            offset = -1;
                        }
                        else if (besAssignment.Value.StartsWith("VirtualAlarm"))
                        {
                            offset = NumberOfAlarmInputs - 1;
                        }
                        else if (besAssignment.Value.StartsWith("NightMode"))
                        {
                            offset = NumberOfAlarmInputs + NumberOfVirtualAlarmInputs + 1;
                        }

                        if (offset != -2)
                        {
                            string inputNumber = ParseParamIntVal(besAssignment.Value).ToString();
                            int number = Convert.ToInt32(inputNumber);
                            iDynControl.AddValue(null, (offset + number).ToString());
                            MakeValueBackup(inputNumber, device, iDynControl.Info.ID);
                            return;
                        }
                    }
                }
            }
            iDynControl.AddValue(null, "0");
            MakeValueBackup("0", device, iDynControl.Info.ID);
        }

        /// <summary>
        /// Same hex reading as SetAlarmInputsSwitchMode, for cmdModeDay or cmdModeNight. The backup
        /// is kept only when the control's ID contains the name.
        /// </summary>
        private void SetModeScheduleCmdMode(IDevice device, IDynControl iDynControl, string ctrlID)
        {
            BesSection section = GetSection(device, "modeSchedule");
            if (section == null) { return; }

            string payloadValue = "1";
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "bicomcommand")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword == null) { continue; }

                    bool match = false;
                    switch (ctrlID)
                    {
                        case "cmdModeDayPayload":
                            match = besKeyword.InstName == "cmdModeDay";
                            break;
                        case "cmdModeNightPayload":
                            match = besKeyword.InstName == "cmdModeNight";
                            break;
                    }
                    if (!match) { continue; }

                    string payload = GetPayload(besKeyword);
                    try
                    {
                        payloadValue = Convert.ToInt16(payload.Trim('"'), 16).ToString();
                    }
                    catch { }
                    if (payloadValue.Length > 0) { break; }
                }
            }
            iDynControl.AddValue(ctrlID, payloadValue);
            if (iDynControl.Info.ID.Contains(ctrlID))
            {
                MakeValueBackup(payloadValue, device, iDynControl.Info.ID);
            }
        }

        /// <summary>
        /// Reads TimeBegin and TimeEnd of the daily timer back into quarter hours: 07:00 and 19:00
        /// give "28;76". Without both values, an empty time line is added. A time that does not
        /// parse adds nothing.
        /// </summary>
        private void SetModeScheduleTimeLine(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "modeSchedule");
            if (section == null) { return; }

            string timeBegin = "";
            string timeEnd = "";
            int found = 0;
            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "timer")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword != null && besKeyword.InstName == "daily")
                    {
                        foreach (BesParam besParam in besKeyword.Params)
                        {
                            switch (besParam.Name)
                            {
                                case "TimeBegin":
                                    if (besParam.Values.Count > 0)
                                    {
                                        found++;
                                        timeBegin = besParam.Values[0].ToString();
                                    }
                                    break;
                                case "TimeEnd":
                                    if (besParam.Values.Count > 0)
                                    {
                                        found++;
                                        timeEnd = besParam.Values[0].ToString();
                                    }
                                    break;
                            }
                            if (found == 2) { break; }
                        }
                    }
                    if (found == 2) { break; }
                }
            }

            string timeLine = "";
            if (found == 2)
            {
                int quarterBegin = 0;
                if (!ParseQuarters(timeBegin, out quarterBegin)) { return; }
                int quarterEnd = 0;
                if (!ParseQuarters(timeEnd, out quarterEnd)) { return; }
                timeLine = string.Format("{0};{1}", quarterBegin, quarterEnd);
            }
            iDynControl.AddValue("TimeLine", timeLine);
            if (iDynControl.Info.ID.Contains("TimeLine"))
            {
                MakeValueBackup(timeLine, device, iDynControl.Info.ID);
            }
        }

        /// <summary>
        /// The instance name of the first Timer keyword, daily or weekly, becomes the value.
        /// Without a timer, this device adds nothing.
        /// </summary>
        private void SetRefocusScheduleTimer(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "refocusSchedule");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "timer")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword != null)
                    {
                        string timer = besKeyword.InstName;
                        iDynControl.AddValue(null, timer);
                        MakeValueBackup(timer, device, iDynControl.Info.ID);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A weekly timer gives its DayBegin. Any other first timer, such as daily, shows Su and
        /// disables the day control.
        /// </summary>
        private void SetRefocusScheduleDay(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "refocusSchedule");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "timer")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword == null) { continue; }

                    if (besKeyword.InstName == "weekly")
                    {
                        foreach (BesParam besParam in besKeyword.Params)
                        {
                            if (besParam.Name == "DayBegin" && besParam.Values.Count > 0)
                            {
                                string day = besParam.Values[0].ToString();
                                iDynControl.AddValue(null, day);
                                MakeValueBackup(day, device, iDynControl.Info.ID);
                                return;
                            }
                        }
                        continue;
                    }

                    iDynControl.AddValue(null, "Su");
                    iDynControl.AlwaysDisabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Only the TimeBegin of a daily or weekly timer is read. 07:30 becomes 30 quarter hours,
        /// and the label keeps the original text.
        /// </summary>
        private void SetRefocusScheduleTime(IDevice device, IDynControl iDynControl)
        {
            BesSection section = GetSection(device, "refocusSchedule");
            if (section == null) { return; }

            foreach (BesObject besObject in section.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Keyword && besObject.Name.ToLower() == "timer")
                {
                    BesKeyword besKeyword = (BesKeyword)besObject;
                    if (besKeyword != null && (besKeyword.InstName == "daily" || besKeyword.InstName == "weekly"))
                    {
                        foreach (BesParam besParam in besKeyword.Params)
                        {
                            if (besParam.Name == "TimeBegin" && besParam.Values.Count > 0)
                            {
                                string timeBegin = besParam.Values[0].ToString();
                                int quarters = 0;
                                if (!ParseQuarters(timeBegin, out quarters)) { return; }
                                string time = quarters.ToString();
                                iDynControl.AddValue(null, time);
                                iDynControl.Set("labeltext", timeBegin);
                                MakeValueBackup(time, device, iDynControl.Info.ID);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates a list index into an input expression. With 4 inputs and 4 virtual ones, 0 to
        /// 3 give Input(1) to Input(4), 4 to 7 give VirtualAlarm(1) to VirtualAlarm(4), and 8 gives
        /// NightMode; a larger index gives an empty expression. The expression replaces the value
        /// of TempState(2 * line + 10) and the condition of the if-statements that set TempState(2
        /// * line + 9), keeping a leading "!".
        /// </summary>
        private void SetBesVCAInputID(BesSection besSection, string key, string val)
        {
            int line = ParseIndex(key);
            int input = Convert.ToInt32(val);
            string expression = "";
            if (input < NumberOfAlarmInputs)
            {
                expression = "Input(" + (input + 1).ToString() + ")";
            }
            else if (input < NumberOfAlarmInputs + NumberOfVirtualAlarmInputs)
            {
                expression = "VirtualAlarm(" + (input - NumberOfAlarmInputs + 1).ToString() + ")";
            }
            else if (input == NumberOfAlarmInputs + NumberOfVirtualAlarmInputs)
            {
                expression = "NightMode";
            }

            string tempStateName = "TempState(" + (2 * line + 10).ToString() + ")";
            string setTempState = "TempState(" + (2 * line + 9).ToString() + ") := true";
            foreach (BesObject besObject in besSection.Objects)
            {
                if (besObject.Type == BesObject.BesObjectType.Assignment && besObject.Name == tempStateName)
                {
                    BesAssignment besAssignment = (BesAssignment)besObject;
                    if (besAssignment == null) { continue; }
                    besAssignment.Value = expression;
                }
                if (besObject.Type == BesObject.BesObjectType.Statement && besObject.Name == "if")
                {
                    BesStatement besStatement = (BesStatement)besObject;
                    if (besStatement != null && besStatement.Statement == setTempState)
                    {
                        if (besStatement.Expression.StartsWith("!"))
                        {
                            besStatement.Expression = "!" + expression;
                        }
                        else
                        {
                            besStatement.Expression = expression;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The section comes from the lower-cased first part of the key. quote decides whether
        /// BesSection.SetValue writes the value in quotes.
        /// </summary>
        private void SetBesValue(IDevice device, string key, string val, bool quote)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }
            section.SetValue(key, val, quote);
        }

        private void SetBesValue(IDevice device, string key, string val, bool quote, int index, int count)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }
            section.SetValue(key, val, quote, index, count);
        }

        private void SetBesBitmask(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }
            SetBesBitmask(section, key, val);
        }

        /// <summary>
        /// The keyword and the parameter are taken from the second and third parts of the key. The
        /// camera numbers are handed to SetBits.
        /// </summary>
        private void SetBesBitmask(BesSection besSection, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesParam besParam = besSection.GetKeyword(arKey[1].ToLower()).GetParam(arKey[2].ToLower());
            if (besParam == null) { return; }
            besParam.SetBits(val);
        }

        /// <summary>
        /// Appends an if-statement to the end of the section, after the existing objects.
        /// </summary>
        private static void AddIfStatement(BesSection besSection, string expression, string statement)
        {
            BesStatement besStatement = new BesStatement();
            besStatement.Type = BesObject.BesObjectType.Statement;
            besStatement.Name = "if";
            besStatement.Expression = expression;
            besStatement.Statement = statement;
            besSection.Objects.Add(besStatement);
        }

        /// <summary>
        /// For modes 1 and 2, builds a connection list named conlist over every connection keyword,
        /// with AutoConnect(false), and adds it only when there is at least one connection. Mode 1
        /// starts the list on every alarm source through CreateIfStatements. Mode 2 starts on
        /// Input(1) and stops every connection on !Input(1); with con1 and con2 the stop text is
        /// Stop(con1),Stop(con2). Mode 0 adds nothing.
        /// </summary>
        private void SetBesConnectOnAlarm(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }

            ArrayList connectionNames = GetKeywordInstNames(section, "connection");
            bool hasConnections = false;
            if (val == "1" || val == "2")
            {
                BesKeyword conList = new BesKeyword();
                conList.Type = BesObject.BesObjectType.Keyword;
                conList.Name = "ConnectionList";
                conList.InstName = "conlist";
                BesParam besParam = new BesParam();
                besParam.Name = "Connection";
                foreach (object connectionName in connectionNames)
                {
                    besParam.Values.Add(connectionName.ToString());
                    hasConnections = true;
                }
                conList.Params.Add(besParam);
                besParam = new BesParam();
                besParam.Name = "AutoConnect";
                besParam.Values.Add("false");
                conList.Params.Add(besParam);
                if (hasConnections)
                {
                    section.Objects.Add(conList);
                }
            }

            if (hasConnections)
            {
                if (val == "1")
                {
                    CreateIfStatements(device, ref section, "conlist");
                    return;
                }
                if (val == "2")
                {
                    AddIfStatement(section, "Input(1)", "conlist");
                    string stopStatement = "";
                    foreach (object connectionName in connectionNames)
                    {
                        if (stopStatement.Length > 0) { stopStatement += ","; }
                        stopStatement += "Stop(" + connectionName.ToString() + ")";
                    }
                    AddIfStatement(section, "!Input(1)", stopStatement);
                }
            }
        }

        /// <summary>
        /// The slot value is the shared IP, or the device's own IP when the slots differ. An
        /// invalid IP removes the connection keyword of the slot. A valid one is written quoted
        /// into a parameter that has exactly one value. If the section is then left with an empty
        /// connection keyword, all its objects are cleared.
        /// </summary>
        private void SetBesConnectionIP(IDevice device, string key, int index)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }

            string ip = "";
            if (m_svcAlarmConnectToIpStr[index].MultipleValue)
            {
                RcpPlusValue alarmConnectDest = device.GetDeviceValue(CommandAlarmConnectToIp);
                if (alarmConnectDest == null) { return; }
                ip = alarmConnectDest.GetString((ushort)(index + 1));
            }
            else
            {
                ip = m_svcAlarmConnectToIpStr[index].Value;
            }

            if (!IsConnectionIPvalid(ip))
            {
                RemoveKeyword(section, "connection", index + 1);
                return;
            }

            BesKeyword besKeyword = GetKeyword(section, "connection", index + 1);
            if (besKeyword == null) { return; }
            BesParam besParam = besKeyword.GetParam(arKey[2].ToLower());
            if (besParam == null) { return; }
            if (besParam.Values.Count == 1)
            {
                besParam.Values[0] = "\"" + ip + "\"";
            }
            if (section.GetKeyword("connection").Empty)
            {
                section.Objects.Clear();
            }
        }

        /// <summary>
        /// A remote line of 0 is saved by removing the parameter.
        /// </summary>
        private void SetBesConnectionRemoteLine(IDevice device, string key, string val)
        {
            if (val == "0")
            {
                RemoveParam(device, key);
                return;
            }
            SetBesValue(device, key, val, false, 1, 10);
        }

        private void SetBesConnectionLocalLine(IDevice device, string key, string val)
        {
            if (val == "0")
            {
                RemoveParam(device, key);
                return;
            }
            SetBesValue(device, key, val, false, 1, 10);
        }

        /// <summary>
        /// Coder 0 removes the parameter, except on DECODER_HD, where 0 is written as a value.
        /// </summary>
        private void SetBesConnectionRemoteCoder(IDevice device, string key, string val)
        {
            bool removeIfZero = device.Type != DeviceType.DECODER_HD;
            if (val == "0" && removeIfZero)
            {
                RemoveParam(device, key);
                return;
            }
            SetBesValue(device, key, val, false, 1, 10);
        }

        private void SetBesConnectionLocalCoder(IDevice device, string key, string val)
        {
            if (val == "0")
            {
                RemoveParam(device, key);
                return;
            }
            SetBesValue(device, key, val, false, 1, 10);
        }

        /// <summary>
        /// Mode 1 adds an autoconlist over every connection, with AutoConnect(true), started by an
        /// if(true) statement. Without connections, or with any other mode, nothing is added.
        /// </summary>
        private void SetBesAutoConnect(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }

            if (val == "1")
            {
                ArrayList connectionNames = GetKeywordInstNames(section, "connection");
                if (connectionNames.Count == 0) { return; }

                BesKeyword autoConList = new BesKeyword();
                autoConList.Type = BesObject.BesObjectType.Keyword;
                autoConList.Name = "ConnectionList";
                autoConList.InstName = "autoconlist";
                BesParam besParam = new BesParam();
                besParam.Name = "Connection";
                foreach (object connectionName in connectionNames)
                {
                    besParam.Values.Add(connectionName.ToString());
                }
                autoConList.Params.Add(besParam);
                besParam = new BesParam();
                besParam.Name = "AutoConnect";
                besParam.Values.Add("true");
                autoConList.Params.Add(besParam);
                section.Objects.Add(autoConList);

                AddIfStatement(section, "true", "autoconlist");
            }
        }

        /// <summary>
        /// Mode 1 makes every keyword of the section active again and starts mail on every alarm
        /// source. Other modes leave the section as RemoveAutoGeneratedCode stripped it, holding
        /// only AlarmMail.
        /// </summary>
        private void SetBesSendAlarmEmail(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }

            if (val == "1")
            {
                for (int i = 0; i < section.Objects.Count; i++)
                {
                    BesObject besObject = (BesObject)section.Objects[i];
                    if (besObject != null && besObject.Type == BesObject.BesObjectType.Keyword)
                    {
                        besObject.IsComment = false;
                    }
                }
                CreateIfStatements(device, ref section, "mail");
            }
        }

        /// <summary>
        /// Stores the interval as interval * 10 - 1, so 3 gives 29. 0 gives -1, which comments out
        /// JpegPosting so that nothing is posted. Non-numeric input changes nothing. A positive
        /// interval parses the OperationMode keyword into the section, sets its Low value and adds
        /// the TempState(1) assignment and the posting if-statement.
        /// </summary>
        private void SetBesPostingInterval(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }

            BesKeyword jpegPosting = section.GetKeyword("jpegposting");
            if (jpegPosting.Empty) { return; }

            int interval = 0;
            try
            {
                interval = Convert.ToInt32(val);
            }
            catch
            {
                return;
            }
            interval = interval * 10 - 1;
            if (interval < 0)
            {
                jpegPosting.IsComment = true;
                return;
            }
            jpegPosting.IsComment = false;

            if (!m_besManager.ContainsKey(device)) { return; }
            BesManager besManager = m_besManager[device];
            int parsePos = 0;
            BesKeyword operationMode = besManager.ParseKeyword(ref OPERATION_MODE, ref parsePos, ref section);
            BesParam low = operationMode.GetParam("low");
            if (low == null) { return; }
            if (low.Values.Count == 1)
            {
                low.Values[0] = interval.ToString();
            }
            parsePos = 0;
            section.ParseAssignment(TEMPSTATE_MODEJPEG, ref parsePos);
            parsePos = 0;
            section.ParseIfStatement(IF_TEMPSTATE_THEN_POSTING, ref parsePos);
        }

        /// <summary>
        /// Adds a parameter with the given value to the keyword named by the key's second part.
        /// </summary>
        private void CreateParam(IDevice device, string key, string val)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }
            section.GetKeyword(arKey[1].ToLower()).CreateParam(arKey[2].ToLower(), val);
        }

        /// <summary>
        /// Adds one if-statement running the given action for each alarm source: Input(1) to
        /// Input(n) for every digital input; VideoAlarm for each stream entry when firmware is
        /// below 1536; Motion for streams up to the non-virtual video input count when VCA is
        /// available. Version 4 scripts also get AudioAlarm per audio input up to the video input
        /// count, and VirtualAlarm(1) to VirtualAlarm(n).
        /// </summary>
        private void CreateIfStatements(IDevice device, ref BesSection besSection, string statement)
        {
            int inputCount = device.Capabilities.DigitalInputCount;
            for (int i = 0; i < inputCount; i++)
            {
                AddIfStatement(besSection, "Input(" + (i + 1).ToString() + ")", statement);
            }

            int videoInputCount = 0;
            if (device.Capabilities != null)
            {
                videoInputCount = device.Capabilities.VideoInputCountNonVirtual;
            }

            ConfCapabilityList capabilityList;
            if (device.Capabilities.TryGetCommon(out capabilityList))
            {
                if (RcppUtil.IsDeviceFirmwareVersion(device, "<", 1536))
                {
                    foreach (KeyValuePair<int, SectionVideo> pair in capabilityList.SectionVideoEncoderStream1)
                    {
                        AddIfStatement(besSection, "VideoAlarm(" + pair.Key.ToString() + ")", statement);
                    }
                }
                if (DynLayoutTools.IsVCAAvailable(device, (IResourceView)null, ""))
                {
                    foreach (KeyValuePair<int, SectionVideo> pair in capabilityList.SectionVideoEncoderStream1)
                    {
                        if (pair.Key <= videoInputCount)
                        {
                            AddIfStatement(besSection, "Motion(" + pair.Key.ToString() + ")", statement);
                        }
                    }
                }
            }

            if (m_besManager.ContainsKey(device) && m_besManager[device].Version == 4)
            {
                for (int i = 0; i < device.Capabilities.AudioInputCount; i++)
                {
                    if (i + 1 <= videoInputCount)
                    {
                        AddIfStatement(besSection, "AudioAlarm(" + (i + 1).ToString() + ")", statement);
                    }
                }
                int virtualAlarmCount = NumberOfVirtualAlarmInputs;
                for (int i = 0; i < virtualAlarmCount; i++)
                {
                    AddIfStatement(besSection, "VirtualAlarm(" + (i + 1).ToString() + ")", statement);
                }
            }
        }

        /// <summary>
        /// First pass: each device with a script gets every missing section parsed from its empty
        /// template. alarmrules is added only for PTZ devices. Second pass: each changed section
        /// gets its default keywords. Connect gets connection keywords for valid slots, relais gets
        /// one OperationMode per output, and email and ftp get their template keyword only while
        /// they have no objects.
        /// </summary>
        private void CreateSectionsIfEmpty()
        {
            int parsePos = 0;
            string emptySection = "";
            foreach (IDevice device in m_devices)
            {
                if (!m_besManager.ContainsKey(device)) { continue; }
                BesManager besManager = m_besManager[device];
                if (besManager == null) { continue; }
                parsePos = 4;

                // connect
                BesSection besSection = GetSection(device, "connect");
                if (besSection == null)
                {
                    switch (besManager.Version)
                    {
                        case 3:
                            emptySection = SECTION_CONNECT;
                            break;
                        case 4:
                            // Version 4 checks a checksum per section, so the template is passed
                            // through BesSection.UpdateChecksum first. Version 3 templates are
                            // parsed as they are.
                            emptySection = BesSection.UpdateChecksum(SECTION_CONNECT);
                            break;
                    }
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // relais
                parsePos = 4;
                besSection = GetSection(device, "relais");
                emptySection = "";
                if (besSection == null)
                {
                    switch (besManager.Version)
                    {
                        case 3:
                            emptySection = SECTION_RELAIS;
                            break;
                        case 4:
                            emptySection = BesSection.UpdateChecksum(SECTION_RELAIS);
                            break;
                    }
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // email
                parsePos = 4;
                besSection = GetSection(device, "email");
                emptySection = "";
                if (besSection == null)
                {
                    switch (besManager.Version)
                    {
                        case 3:
                            emptySection = SECTION_EMAIL;
                            break;
                        case 4:
                            emptySection = BesSection.UpdateChecksum(SECTION_EMAIL);
                            break;
                    }
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // ftp
                parsePos = 4;
                besSection = GetSection(device, "ftp");
                emptySection = "";
                if (besSection == null)
                {
                    switch (besManager.Version)
                    {
                        case 3:
                            emptySection = SECTION_FTP;
                            break;
                        case 4:
                            emptySection = BesSection.UpdateChecksum(SECTION_FTP);
                            break;
                    }
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // decoder autoconnect
                parsePos = 4;
                besSection = GetSection(device, "dec_autoconnect");
                emptySection = "";
                if (besSection == null)
                {
                    switch (besManager.Version)
                    {
                        case 3:
                            emptySection = SECTION_DEC_AUTOCONNECT;
                            break;
                        case 4:
                            emptySection = BesSection.UpdateChecksum(SECTION_DEC_AUTOCONNECT);
                            break;
                    }
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // vca
                parsePos = 4;
                besSection = GetSection(device, "vca");
                emptySection = "";
                if (besSection == null)
                {
                    // These sections are always created with a checksum, whatever the version.
                    emptySection = BesSection.UpdateChecksum(SECTION_VCA);
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // alarminputs
                parsePos = 4;
                besSection = GetSection(device, "alarminputs");
                emptySection = "";
                if (besSection == null)
                {
                    emptySection = BesSection.UpdateChecksum(SECTION_ALARM_INPUTS);
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // The alarmrules section is added only for PTZ cameras.
                if (device.IsPTZCamera)
                {
                    // alarm rules
                    parsePos = 4;
                    besSection = GetSection(device, "alarmrules");
                    emptySection = "";
                    if (besSection == null)
                    {
                        emptySection = BesSection.UpdateChecksum(SECTION_ALARM_RULES);
                        besManager.ParseSection(ref emptySection, ref parsePos);
                    }
                }

                // modeSchedule
                parsePos = 4;
                besSection = GetSection(device, "modeSchedule");
                emptySection = "";
                if (besSection == null)
                {
                    emptySection = BesSection.UpdateChecksum(SECTION_MODESCHEDULE);
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

                // Refocus
                parsePos = 4;
                besSection = GetSection(device, "refocusSchedule");
                emptySection = "";
                if (besSection == null)
                {
                    emptySection = BesSection.UpdateChecksum(SECTION_REFOCUS_SCHEDULE);
                    besManager.ParseSection(ref emptySection, ref parsePos);
                }

            }

            // vca blocks are created per line in SaveSectionVCA, so that section is skipped here.
            foreach (KeyValuePair<string, string> pair in m_sectionChanged)
            {
                foreach (IDevice device in m_devices)
                {
                    if (!m_besManager.ContainsKey(device)) { continue; }
                    BesManager besManager = m_besManager[device];
                    if (besManager == null) { continue; }
                    parsePos = 0;
                    BesSection besSection = GetSection(device, pair.Value);
                    switch (pair.Value)
                    {
                        case "vca":
                            continue;
                        case "connect":
                            CreateSectionConnect(device, ref besManager, ref besSection);
                            break;
                        case "relais":
                            CreateSectionRelais(device, ref besManager, ref besSection);
                            break;
                        case "email":
                            if (besSection == null || besSection.Objects.Count > 0) { continue; }
                            if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1586))
                            {
                                besManager.ParseKeyword(ref SECTION_EMAIL_ALARMMAIL_v2, ref parsePos, ref besSection);
                            }
                            else
                            {
                                besManager.ParseKeyword(ref SECTION_EMAIL_ALARMMAIL, ref parsePos, ref besSection);
                            }
                            break;
                        case "ftp":
                            if (besSection != null && besSection.Objects.Count <= 0)
                            {
                                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1586))
                                {
                                    besManager.ParseKeyword(ref SECTION_FTP_JPEGPOSTING_V632, ref parsePos, ref besSection);
                                }
                                else if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 1376))
                                {
                                    besManager.ParseKeyword(ref SECTION_FTP_JPEGPOSTING_V560, ref parsePos, ref besSection);
                                }
                                else
                                {
                                    besManager.ParseKeyword(ref SECTION_FTP_JPEGPOSTING, ref parsePos, ref besSection);
                                }
                            }
                            break;
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each slot from 0 to 9. A slot with differing values keeps an existing keyword,
        /// or gets one when the device's own IP is valid. A slot with one value removes its keyword
        /// when the IP is invalid, and gets a new keyword when the IP is valid and none exists. The
        /// slot number is appended to the new keyword's instance name, so con becomes con3 for slot
        /// 3.
        /// </summary>
        private void CreateSectionConnect(IDevice device, ref BesManager besManager, ref BesSection besSection)
        {
            int parsePos = 0;
            for (int iCon = 0; iCon < 10; iCon++)
            {
                BesKeyword besKeyword = GetKeyword(besSection, "connection", iCon + 1);
                bool parseCon = false;
                if (m_svcAlarmConnectToIpStr[iCon].MultipleValue)
                {
                    if (besKeyword != null) { continue; }
                    RcpPlusValue ipalarmconnectdest = device.GetDeviceValue(CommandAlarmConnectToIp);
                    if (ipalarmconnectdest == null) { continue; }
                    string ip = ipalarmconnectdest.GetString((ushort)(iCon + 1));
                    if (IsConnectionIPvalid(ip))
                    {
                        parseCon = true;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    if (!IsConnectionIPvalid(m_svcAlarmConnectToIpStr[iCon].Value))
                    {
                        if (besKeyword != null)
                        {
                            RemoveKeyword(besSection, "connection", iCon + 1);
                        }
                        continue;
                    }
                    if(besKeyword == null)
                    {
                        parseCon = true;
                    }
                }
                if(parseCon)
                {
                    parsePos = 0;
                    if (m_isEncoder)
                    {
                        if (device.SWVersionInt >= 1376)
                        {
                            besKeyword = besManager.ParseKeyword(ref SECTION_CONNECT_CONNECTION_v2, ref parsePos, ref besSection);
                        }
                        else
                        {
                            besKeyword = besManager.ParseKeyword(ref SECTION_CONNECT_CONNECTION, ref parsePos, ref besSection);
                        }
                    }
                    else
                    {
                        besKeyword = besManager.ParseKeyword(ref SECTION_CONNECT_CONNECTION_DECODER, ref parsePos, ref besSection);
                    }
                    if (besKeyword != null)
                    {
                        besKeyword.InstName += (iCon + 1).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Each output without an OperationMode keyword at its index gets one. For output 2, it
        /// gets "OperationMode modeRel2:={Idle(open)};" and the assignment "Relay(2):=modeRel2;".
        /// </summary>
        private static void CreateSectionRelais(IDevice device, ref BesManager besManager, ref BesSection besSection)
        {
            int parsePos = 0;
            int lastOutput = device.Capabilities.DigitalOutputCount;

            for (int iRelay = 0; iRelay < lastOutput; iRelay++)
            {
                string iRelayStr = (iRelay + 1).ToString();
                BesKeyword besKeyword = besSection.GetKeyword("operationmode", iRelay + 1);
                if (besKeyword.Empty)
                {
                    parsePos = 0;
                    string my_scriptOpmode = "OperationMode modeRel" + iRelayStr + ":={Idle(open)};";
                    besKeyword = besManager.ParseKeyword(ref my_scriptOpmode, ref parsePos, ref besSection);

                    parsePos = 0;
                    string my_scriptRelaisAssignment = "Relay(" + iRelayStr + "):=modeRel" + iRelayStr + ";";
                    besSection.ParseAssignment(my_scriptRelaisAssignment, ref parsePos);
                }
            }
        }

        // Make the time tables visible for the PTZ cameras using VCA, for interline programming
        private void CreateSectionVCA(IDevice device, ref BesManager besManager, ref BesSection besSection, int line)
        {
            // find keyword VCAConfiguration
            BesKeyword besKeyword = GetKeyword(besSection, "vcaconfiguration", line * 10);

            if (besKeyword == null)
            {
                string strLine = line.ToString();
                string tmpState1 = (2 * line + 9).ToString();
                string tmpState2 = (2 * line + 10).ToString();

                string conf0 = strLine + "0";
                string conf1 = strLine + "1";
                string conf2 = strLine + "2";

                string[] my_scriptVcaDefDigit = new string[4];
                my_scriptVcaDefDigit[0] = "VCAConfiguration conf" + conf0 + ":={Line(" + line.ToString() + ") Configuration (0)};";
                my_scriptVcaDefDigit[1] = "VCAConfiguration conf" + conf1 + ":={Line(" + line.ToString() + ") Configuration (0)};";
                my_scriptVcaDefDigit[2] = "VCAConfiguration conf" + conf2 + ":={Line(" + line.ToString() + ") Configuration (0)};";
                my_scriptVcaDefDigit[3] = "OperationMode vca_delay" + strLine + " := { High(10) };";

                for (int i = 0; i < my_scriptVcaDefDigit.Length; i++)
                {
                    int parsePos = 0;
                    besKeyword = besManager.ParseKeyword(ref my_scriptVcaDefDigit[i], ref parsePos, ref besSection);
                }

                string[] my_scriptVcaDefAssignment = new string[2];
                my_scriptVcaDefAssignment[0] = "TempState(" + tmpState1 + ") := vca_delay" + strLine + ";";
                my_scriptVcaDefAssignment[1] = "TempState(" + tmpState2 + ") := Input(" + line.ToString() + ");";

                for (int i = 0; i < my_scriptVcaDefAssignment.Length; i++)
                {
                    int parsePos = 0;
                    BesAssignment besAssignment = besSection.ParseAssignment(my_scriptVcaDefAssignment[i], ref parsePos);
                }

                string[] my_scriptVcaDefIfStatement = new string[5];
                // Both edges of the input set TempState(tmpState1). The three selecting statements
                // choose conf0 while that state holds, conf1 when only tmpState2 holds, and conf2
                // when neither holds, and they do nothing on the first pass.
                my_scriptVcaDefIfStatement[0] = "if( Input(" + line.ToString() + ") ) then TempState(" + tmpState1 + ") := true;";
                my_scriptVcaDefIfStatement[1] = "if( !Input(" + line.ToString() + ") ) then TempState(" + tmpState1 + ") := true;";
                my_scriptVcaDefIfStatement[2] = "if( !IsFirstPass && TempState(" + tmpState1 + ")) then conf" + conf0 + ";";
                my_scriptVcaDefIfStatement[3] = "if( !IsFirstPass && TempState(" + tmpState2 + ") && !TempState(" + tmpState1 + ") ) then conf" + conf1 + ";";
                my_scriptVcaDefIfStatement[4] = "if( !IsFirstPass && !TempState(" + tmpState2 + ") && !TempState(" + tmpState1 + ") ) then conf" + conf2 + ";";

                for (int i = 0; i < my_scriptVcaDefIfStatement.Length; i++)
                {
                    int parsePos = 0;
                    BesStatement besStatement = besSection.ParseIfStatement(my_scriptVcaDefIfStatement[i], ref parsePos);
                }
            }
        }

        /// <summary>
        /// Strips, for every changed section of every device, the objects that the save paths
        /// generate, so that SaveSection can add them again without duplicates. Keywords that hold
        /// settings stay in place.
        /// </summary>
        private void RemoveAutoGeneratedCode()
        {
            foreach (KeyValuePair<string, string> pair in m_sectionChanged)
            {
                foreach (IDevice device in m_devices)
                {
                    BesSection besSection = GetSection(device, pair.Value);

                    switch (pair.Value)
                    {
                        case "connect":
                            RemoveAutoGeneratedCodeForSectionConnect(ref besSection);
                            break;
                        case "relais":
                            RemoveAutoGeneratedCodeForSectionRelais(ref besSection);
                            break;
                        case "email":
                            RemoveAutoGeneratedCodeForSectionEmail(ref besSection);
                            break;
                        case "ftp":
                            RemoveAutoGeneratedCodeForSectionFtp(ref besSection);
                            break;
                        case "alarmrules":
                            RemoveAutoGeneratedCodeForSectionAlarmRules(ref besSection);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only objects named connection stay; connection lists and if-statements are removed.
        /// </summary>
        private void RemoveAutoGeneratedCodeForSectionConnect(ref BesSection besSection)
        {
            if (besSection == null) { return; }
            for(int i = 0; i<besSection.Objects.Count; i++)
            {
                BesObject besObject = (BesObject)besSection.Objects[i];
                if(besObject != null)
                {
                    if(besObject.Name.ToLower() != "connection")
                    {
                        // The list shifts left after Remove, so the index is stepped back to test
                        // the object that moved into this position.
                        besSection.Objects.Remove(besObject);
                        // Removal shifts the list, so the same index is checked again.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Statements are removed, and so are relay assignments whose value does not start with
        /// moderel. OperationMode keywords, assignments to modeRel and other objects stay.
        /// </summary>
        private void RemoveAutoGeneratedCodeForSectionRelais(ref BesSection besSection)
        {
            if (besSection == null) { return; }
            for (int i = 0; i < besSection.Objects.Count; i++)
            {
                BesObject besObject = (BesObject)besSection.Objects[i];
                if (besObject != null)
                {
                    if (besObject.Name.ToLower() != "operationmode")
                    {
                        bool remove = false;
                        if (besObject.Type == BesObject.BesObjectType.Assignment && besObject.Name.ToLower().StartsWith("relay("))
                        {
                            BesAssignment relAssign = (BesAssignment)besObject;
                            if (relAssign == null) { remove = true; }
                            if (!relAssign.Value.ToLower().StartsWith("moderel")) { remove = true; }
                        }
                        else if (besObject.Type == BesObject.BesObjectType.Statement)
                        {
                            remove = true;
                        }

                        if (remove)
                        {
                            besSection.Objects.Remove(besObject);
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the send mode differs between devices, each device keeps its own mail statements.
        /// Otherwise only AlarmMail stays.
        /// </summary>
        private void RemoveAutoGeneratedCodeForSectionEmail(ref BesSection besSection)
        {
            IDynControl sendAlarmEmail = GetSlave("email.$SendAlarmEmail");
            if (sendAlarmEmail.MultipleValue)
            {
                return;
            }

            if (besSection == null) { return; }
            for (int i = 0; i < besSection.Objects.Count; i++)
            {
                BesObject besObject = (BesObject)besSection.Objects[i];
                if (besObject != null)
                {
                    if (besObject.Name.ToLower() != "alarmmail")
                    {
                        besSection.Objects.Remove(besObject);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// When the posting interval differs between devices, the section is kept as it is.
        /// Otherwise only JpegPosting stays, and SetBesPostingInterval adds its timer back.
        /// </summary>
        private void RemoveAutoGeneratedCodeForSectionFtp(ref BesSection besSection)
        {
            IDynControl postingInterval = GetSlave("ftp.$PostingInterval");
            if (postingInterval.MultipleValue)
            {
                return;
            }

            if (besSection == null) { return; }
            for (int i = 0; i < besSection.Objects.Count; i++)
            {
                BesObject besObject = (BesObject)besSection.Objects[i];
                if (besObject != null)
                {
                    if (besObject.Name.ToLower() != "jpegposting")
                    {
                        besSection.Objects.Remove(besObject);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// The alarm rules section is emptied completely; BesSectionAlarmRules.Save rebuilds all of
        /// it.
        /// </summary>
        private void RemoveAutoGeneratedCodeForSectionAlarmRules(ref BesSection besSection)
        {
            if (besSection == null) { return; }
            besSection.Objects.Clear();
        }

        /// <summary>
        /// Removes only the first matching keyword. The loop breaks right after Remove, so the
        /// ArrayList enumerator is never advanced over a list it no longer matches.
        /// </summary>
        private void RemoveKeyword(BesSection besSection, string name, int index)
        {
            IEnumerator enumObjects = besSection.Objects.GetEnumerator();
            while (enumObjects.MoveNext())
            {
                BesObject besObject = (BesObject)enumObjects.Current;
                if (besObject != null)
                {
                    if (besObject.Type == BesObject.BesObjectType.Keyword)
                    {
                        if (besObject.Name.ToLower() == name)
                        {
                            BesKeyword besKeyword = (BesKeyword)besObject;
                            if (besKeyword.HasIndex(index))
                            {
                                besSection.Objects.Remove(besObject);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the status dialog by its fixed key.
        /// </summary>
        public void CloseFlyingInfoDialog()
        {
            FlyingInfoDialogManager.Remove("DynBoolEngineScript_SAVE_STATUS");
        }

        /// <summary>
        /// Removes the parameter named by the key's third part from the keyword named by its second
        /// part.
        /// </summary>
        private void RemoveParam(IDevice device, string key)
        {
            string[] arKey = key.Split('.');
            BesSection section = GetSection(device, arKey[0].ToLower());
            if (section == null) { return; }
            section.GetKeyword(arKey[1].ToLower()).RemoveParam(arKey[2].ToLower());
        }

        /// <summary>
        /// "vca.InputID[2]" gives 2. A key without brackets, or with non-numeric text between them,
        /// gives -1.
        /// </summary>
        private int ParseIndex(string key)
        {
            int idx = -1;
            int iStart = key.IndexOf("[");

            if (iStart >= 0)
            {
                int iEnd = key.IndexOf("]");
                try
                {
                    string val = key.Substring(iStart + 1, iEnd - iStart - 1);
                    idx = Convert.ToInt32(val);
                }
                catch { }
            }
            return idx;
        }

        /// <summary>
        /// "Input(3)" gives 3. Text without parentheses, such as NightMode, gives -1.
        /// </summary>
        private int ParseParamIntVal(string key)
        {
            int val = -1;
            int iStart = key.IndexOf("(");
            if (iStart >= 0)
            {
                int iEnd = key.IndexOf(")");
                try
                {
                    string strVal = key.Substring(iStart + 1, iEnd - iStart - 1);
                    val = Convert.ToInt32(strVal);
                }
                catch { }
            }
            return val;
        }

        /// <summary>
        /// Keeps the first value loaded for each device and control ID. Later calls for the same ID
        /// do not overwrite it.
        /// </summary>
        public void MakeValueBackup(string val, IDevice device, string key)
        {
            Hashtable device_valueBackup = null;
            if (!m_valueBackup.ContainsKey(device))
            {
                device_valueBackup = new Hashtable();
                m_valueBackup.Add(device, device_valueBackup);
            }
            else
            {
                device_valueBackup = m_valueBackup[device];
            }

            if (!device_valueBackup.ContainsKey(key))
            {
                device_valueBackup.Add(key, val);
            }
        }

        /// <summary>
        /// Replies are delivered through the parent's Sync object, for the script opcode only.
        /// </summary>
        private void RegisterRcpClientCallback(IDevice device)
        {
            device.SubscribeMessage(this, new[] { OpCodeBoolEngineScript }, Info.IDynParentControl.Sync);
        }

        /// <summary>
        /// Sets bit n - 1 for each number n: "1" and "3" give 1 | 4 = 5. Empty or non-numeric
        /// entries are skipped.
        /// </summary>
        private string ComposeBitmask(string[] val)
        {
            int bitmask = 0;
            int idx = 0;
            for (int i = 0; i < val.Length; i++)
            {
                try
                {
                    if (val[i].Length == 0) { continue; }
                    idx = Convert.ToInt32(val[i]);
                }
                catch
                {
                    continue;
                }
                idx--; //shift to zero based
                bitmask |= (1 << idx);
            }
            return bitmask.ToString();
        }

        /// <summary>
        /// Holds the script text of all devices in one container, read by ValueString and by the
        /// $SourceCode control.
        /// </summary>
        readonly StringValueContainer m_svcEventScript = new StringValueContainer();
        /// <summary>
        /// One container per connection slot, 0 to 9. It is filled by AddValue and by IP edits, and
        /// written by SaveValues for slots 1 to 10.
        /// </summary>
        readonly StringValueContainer[] m_svcAlarmConnectToIpStr = new StringValueContainer[10];
        /// <summary>
        /// Replaces the slot with the edited text as a single value.
        /// </summary>
        private void ConnectionIpChanged(IDynControl iDynControl)
        {
            if (iDynControl.IndexCtrl == null) { return; }
            int iCon = iDynControl.IndexCtrl.IdIndex;
            m_svcAlarmConnectToIpStr[iCon].Reset();
            m_svcAlarmConnectToIpStr[iCon].MultipleValue = false;
            m_svcAlarmConnectToIpStr[iCon].Value = iDynControl.ValueString;
        }

        readonly StringValueContainer[] m_svcRemotePassword = new StringValueContainer[10];
        /// <summary>
        /// Besides storing the value, Changed is set, so that SaveValues writes this password.
        /// </summary>
        private void ConnectionPasswordChanged(IDynControl iDynControl)
        {
            if (iDynControl.IndexCtrl == null) { return; }
            int iCon = iDynControl.IndexCtrl.IdIndex;
            m_svcRemotePassword[iCon].Reset();
            m_svcRemotePassword[iCon].MultipleValue = false;
            m_svcRemotePassword[iCon].Value = iDynControl.ValueString;
            m_svcRemotePassword[iCon].Changed = true;
        }

        private void ConnectionRemoteLineChanged(IDynControl iDynControl)
        {
            IDynControl remoteCoder = GetSlave("connect.Connection.RemoteCoder");
            if (iDynControl.MultipleValue)
            {
                remoteCoder.AlwaysDisabled = true;
                return;
            }
            string remoteLine = iDynControl.ValueString;
            if (remoteLine == "0" || remoteLine == "1" || remoteLine == "3")
            {
                remoteCoder.AlwaysDisabled = false;
            }
            else if (remoteLine == "2" || remoteLine == "4")
            {
                remoteCoder.AlwaysDisabled = true;
                remoteCoder.ValueString = "1";
            }
        }


        private void ConnectionLocalLineChanged(IDynControl iDynControl)
        {
            IDynControl localCoder = GetSlave("connect.Connection.LocalCoder");
            if (iDynControl.MultipleValue)
            {
                localCoder.AlwaysDisabled = true;
                return;
            }
            string localLine = iDynControl.ValueString;
            if (localLine == "1" || localLine == "3")
            {
                localCoder.AlwaysDisabled = false;
            }
            else if (localLine == "2" || localLine == "4")
            {
                localCoder.AlwaysDisabled = true;
                localCoder.ValueString = "1";
            }
        }

        /// <summary>
        /// Only the exact text "true" selects the SSL port ranges with port 443. Anything else
        /// selects the plain ranges and resets the port to 80.
        /// </summary>
        private void ConnectionSSLChanged(IDynControl iDynControl)
        {
            IDynControl remotePort = GetSlave("connect.Connection.RemotePort");
            remotePort.AlwaysDisabled = false;
            if (iDynControl.ValueString == "true")
            {
                remotePort.SetAttribute("valuemaprange", "443-443|10443-10543");
                remotePort.ValueString = "443";
            }
            else
            {
                remotePort.SetAttribute("valuemaprange", "80-80|1756-1756|10000-10100");
                remotePort.ValueString = "80";
            }
        }

        /// <summary>
        /// The Standard layout enables Format and sets Camera to 0. Any other layout disables both,
        /// resets Camera and clears the camera values of the AlarmMail keyword of each device,
        /// stopping at the first device without that section or parameter.
        /// </summary>
        private void AlarmEmailLayoutChanged(IDynControl iDynControl)
        {
            IDynControl camera = GetSlave("email.AlarmMail.Camera");
            IDynControl format = GetSlave("email.AlarmMail.Format");


            if (iDynControl.ValueString == "Standard")
            {
                // Standard
                format.AlwaysDisabled = false;
                camera.ValueString = "0";
                camera.AlwaysDisabled = false;
            }
            else
            {
                // Graph
                format.AlwaysDisabled = true;
                camera.Reset();
                camera.AlwaysDisabled = true;

                foreach (IDevice device in m_devices)
                {
                    BesSection besSection = GetSection(device, "email");
                    if (besSection == null) { return; }
                    BesParam besParam = besSection.GetKeyword("alarmmail").GetParam("camera");
                    if (besParam == null) { return; }
                    besParam.Values.Clear();
                }
            }
        }

        /// <summary>
        /// Empties every section of every device but keeps the sections, so that
        /// CreateSectionsIfEmpty finds them and does not recreate them.
        /// </summary>
        private void ClearSections()
        {
            foreach (object obj in m_devices)
            {
                BesManager besManager = null;
                if (m_besManager.TryGetValue((IDevice)obj, out besManager))
                {
                    if (besManager == null)
                    {
                        continue;
                    }

                    foreach (BesSection besSection in besManager.Sections)
                    {
                        besSection.Objects.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a separate script with empty sections and an email section holding the AlarmMail
        /// template and a statement that mails unconditionally. It fills that section from the
        /// controls and writes it to every device. Any registered control with differing values
        /// stops it with a warning. SendDummy makes CheckSaveStatus put back the kept scripts
        /// afterwards.
        /// </summary>
        private void SendEmailNow()
        {
            if (!ValidateGuiValues()) { return; }
            BesManager besManager = new BesManager(0);
            int parsePos = 4;
            besManager.ParseSection(ref SECTION_CONNECT, ref parsePos);
            parsePos = 4;
            besManager.ParseSection(ref SECTION_RELAIS, ref parsePos);
            parsePos = 4;
            BesSection sectionEmail = besManager.ParseSection(ref SECTION_EMAIL, ref parsePos);
            parsePos = 4;
            besManager.ParseSection(ref SECTION_FTP, ref parsePos);
            parsePos = 4;
            besManager.ParseSection(ref SECTION_DEC_AUTOCONNECT, ref parsePos);
            parsePos = 0;

            BesKeyword BesKeyword = null;
            if (RcppUtil.IsDeviceFirmwareVersion(m_devices, ">=", 1586))
            {
                BesKeyword = besManager.ParseKeyword(ref SECTION_EMAIL_ALARMMAIL_v2, ref parsePos, ref sectionEmail);
            }
            else
            {
                BesKeyword = besManager.ParseKeyword(ref SECTION_EMAIL_ALARMMAIL, ref parsePos, ref sectionEmail);
            }
            parsePos = 0;
            sectionEmail.ParseIfStatement(IF_TRUE_THEN_MAIL, ref parsePos);

            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;
                if (dynControl != null)
                {
                    string ctrlURL = GetKey(dynControl);
                    if (dynControl.MultipleValue)
                    {
                        TopMostMessageBox.Show(tr("Some parameters have inconsistent values (<multiple>)."),
                            tr("Send Now"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    switch (ctrlURL)
                    {
                        case "email.AlarmMail.IP":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, true);
                            break;
                        case "email.AlarmMail.Port":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, false);
                            break;
                        case "email.AlarmMail.Login":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, true);
                            break;
                        case "email.AlarmMail.Password":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, true);
                            break;
                        case "email.AlarmMail.Layout":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, false);
                            break;
                        case "email.AlarmMail.Format":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, false);
                            break;
                        case "email.AlarmMail.Camera":
                            SetBesBitmask(sectionEmail, ctrlURL, dynControl.ValueString);
                            break;
                        case "email.AlarmMail.VCAOverlay":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString.ToLower(), false);
                            break;
                        case "email.AlarmMail.To":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, true);
                            break;
                        case "email.AlarmMail.From":
                            sectionEmail.SetValue(ctrlURL, dynControl.ValueString, true);
                            break;
                    }
                }
            }

            BeginSave();
            m_saveMessageStatus = SaveMessageStatus.Unknown;
            m_saveMessageText = "";
            m_sendEmailNowStatus = SendEmailNowStatus.SendDummy;
            byte[] compressedResult = null;
            foreach (IDevice device in m_devices)
            {
                m_requestCount++; // for sending event script
                m_requestCount++; // for compiling
                m_messageDevices.Add(device);
                // The version is reset on the shared test script for each device, using the same
                // tests as AddValue.
                if (RcppUtil.IsDeviceFamily(device, DeviceFamilyType.VIPX, 0x300))
                {
                    besManager.Version = 3;
                }
                if (RcppUtil.AllDeviceFamilyMatch(device, new [] {"vipx_v4", "nbc"}))
                {
                    besManager.Version = 4;
                }
                if (device.Type == DeviceType.ULTRA8)
                {
                    besManager.Version = 3;
                }

                try
                {
                    compressedResult = MSCompression.Compress(ConvertArray.FromStringUTF8(besManager.GetSourceCode()));
                }
                catch (CompressionException e)
                {
                    CmLog.Log(LoggingType.Error, e.Message);
                    continue;
                }
                device.WriteDeviceValue(OpCodeBoolEngineScriptWrite, 0, compressedResult, new ValueOptions(this));
            }
            EndSave();
        }

        /// <summary>
        /// Converts h:m into quarter hours as hour * 4 + minute / 15: 07:30 gives 30, and 07:40
        /// also gives 30. Text that is not two numbers split by one colon returns false with 0.
        /// </summary>
        private bool ParseQuarters(string val, out int res)
        {
            string[] parts = val.Split(":".ToCharArray());
            if (parts.Length != 2)
            {
                res = 0;
                return false;
            }
            int hour = 0;
            if (!int.TryParse(parts[0], out hour))
            {
                res = 0;
                return false;
            }
            int min = 0;
            if (!int.TryParse(parts[1], out min))
            {
                res = 0;
                return false;
            }
            res = hour * 4 + min / 15;
            return true;
        }

        /// <summary>
        /// Runs after the reads have been counted. Missing sections are created before the controls
        /// are filled, so that SetValueToControl finds every section.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            ReceivedCount = 0; // some controls (webproxytable) counts the requests in submit (OnReadyToSend event). 
            // So we have to this the same way here.
            CreateSectionsIfEmpty();
            SetValueToRegisteredControls();
        }

        /// <summary>
        /// The base handling runs first, then the caller's continuation passed to
        /// SaveValues(Action).
        /// </summary>
        protected override void OnValuesSaved()
        {
            base.OnValuesSaved();
            onValuesSaved?.Invoke();
        }

        /// <summary>
        /// Acts only when no read or write error is set and every counted request has been
        /// answered. On success, the send-now sequence moves from SendDummy to SaveOrigValues and
        /// from Restore to reporting success, and an ordinary save reports at once. On error, the
        /// device message is shown on the controls, the raw text shown is restored and the state
        /// returns to Loaded.
        /// </summary>
        protected override void CheckSaveStatus()
        {
            if (ReadWriteError) { return; }
            if (SavedCount != RequestCount) { return; }
            if (m_saveMessageStatus != SaveMessageStatus.Error)
            {
                switch (m_sendEmailNowStatus)
                {
                    case SendEmailNowStatus.SendDummy:
                        SaveOrigValues();
                        break;
                    case SendEmailNowStatus.Restore:
                        m_sendEmailNowStatus = SendEmailNowStatus.Unknown;
                        SendEventValueSaved();
                        break;
                    default:
                        SendEventValueSaved();
                        break;
                }
            }
            else
            {
                ReadWriteError = true;
                if (!string.IsNullOrEmpty(m_saveMessageText))
                {
                    IDynControl scriptControl = GetSlave("$SourceCode");
                    string origEventscript = scriptControl.ValueString;
                    foreach (IDynControl dynControl in m_registeredControlsByKey.Values)
                    {
                        if (!dynControl.Info.ID.EndsWith("$SourceCode") &&
                            !dynControl.Info.ID.EndsWith("$SetDefaultSourceCode"))
                        {
                            dynControl.AddErrorMessage(tr("Bool engine") + "\n" + m_saveMessageText);
                        }
                    }
                    if (scriptControl.Control != null)
                    {
                        if (Info.IDynParentControl != null)
                        {
                            Info.IDynParentControl.OnValueReadWriteError(this);
                        }
                        scriptControl.ValueString = origEventscript;
                        scriptControl.SetStatus(ControlStatus.Error, m_saveMessageText);
                        SetState(ControlState.Loaded);
                    }
                    else
                    {
                        SetStatus(ControlStatus.Error, "Cannot access control");
                    }
                }
                else
                {
                    SetStatus(ControlStatus.Error, "No message text");
                }
            }
        }

        private bool IsConnectionIPvalid(string ip)
        {
            return !string.IsNullOrEmpty(ip) && ip != "0.0.0.0" && Net.NetUtil.IsValidIpAddress(ip, true, true, false, false);
        }

        /// <summary>
        /// Clears earlier errors, then checks the changed sections. With a connection mode on and a
        /// changed IP row but no valid IP, it fails. The mail address is checked only while alarm
        /// mail is on. Alarm rules are validated on the first device. A non-zero posting interval
        /// with an empty FTP login fails. Calling IsConnectionEnabled also updates which connect
        /// controls are disabled.
        /// </summary>
        private bool ValidateGuiValues()
        {
            ClearStatus(ControlStatus.Error);
            IDynControl postingInterval = null;
            IDynControl postingIP = null;
            IDynControl postingLogin = null;

            // speedup, don't go through all controls, if no connection is enabled
            IDynControl alarmconnectOnAlarm = GetSlave("connect.$ConnectOnAlarm");
            IDynControl alarmconnectAutoPermanent = GetSlave("connect.$AutoConnect");
            if (alarmconnectOnAlarm.ValueString != "0" ||
                alarmconnectAutoPermanent.ValueString != "0")
            {
                bool foundConIP = false;
                bool validConIPfound = false;
                foreach (KeyValuePair<string, string> pair in m_sectionChanged)
                {
                    foreach (KeyValuePair<string, IDynControl> pairControl in m_registeredControlsByKey)
                    {
                        IDynControl dynControl = pairControl.Value;
                        if (dynControl != null)
                        {
                            string ctrlURL = GetKey(dynControl);
                            if (ctrlURL.StartsWith(pair.Value))
                            {
                                if (ctrlURL.StartsWith("connect.Connection.IP"))
                                {
                                    foundConIP = true;
                                    validConIPfound |= IsConnectionIPvalid(pairControl.Value.ValueString);
                                }
                            }
                        }
                    }
                }
                bool visible;
                if (foundConIP && !validConIPfound && IsConnectionEnabled(out visible))
                {
                    SetStatus(ControlStatus.Error, tr("To enable alarm connection at least one valid connection IP address must be configured."));
                    return false;
                }
            }

            foreach (KeyValuePair<string, string> pair in m_sectionChanged)
            {
                foreach (KeyValuePair<string, IDynControl> pairControl in m_registeredControlsByKey)
                {
                    IDynControl dynControl = pairControl.Value;
                    if (dynControl != null)
                    {
                        // validate values
                        string ctrlURL = GetKey(dynControl);
                        if (ctrlURL.StartsWith(pair.Value))
                        {
                            switch (ctrlURL)
                            {
                                case "email.AlarmMail.To":
                                    IDynControl emailRcpp = GetSlave("email.$SendAlarmEmail");
                                    if (emailRcpp != null)
                                    {
                                        if (!emailRcpp.MultipleValue)
                                        {
                                            if (emailRcpp.ValueString == "1")
                                            {
                                                // A failing address control reports its own error;
                                                // none is added here.
                                                if (!dynControl.IsValidData())
                                                {
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case "ftp.$PostingInterval":
                                    postingInterval = GetSlave("ftp.$PostingInterval");
                                    break;
                                case "ftp.JpegPosting.IP":
                                    postingIP = GetSlave("ftp.JpegPosting.IP");
                                    break;
                                case "ftp.JpegPosting.Login":
                                    postingLogin = GetSlave("ftp.JpegPosting.Login");
                                    break;
                                case "alarmrules.":
                                    if (dynControl.MultipleValue)
                                    {
                                        AddErrorMessage(tr("Some values are \"multiple\""));
                                        return false;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            foreach (IDevice device in m_devices)
            {
                foreach (KeyValuePair<string, string> pair in m_sectionChanged)
                {
                    if (pair.Value == "alarmrules")
                    {
                        BesSectionAlarmRules section = GetSection(device, pair.Value) as BesSectionAlarmRules;
                        if (section == null) { break; }
                        string errorMsg = section.ValidateGuiValues(this, device);
                        if (errorMsg == null) { break; }
                        AddErrorMessage(errorMsg);
                        return false;
                    }
                }
                break; // doesn't depend on device - so only need to check one device.
            }

            // Applies only when the posting interval and the login were both among the changed
            // controls and each holds a single value.
            if (postingInterval != null && !postingInterval.MultipleValue && postingInterval.ValueString != "0" && postingLogin != null && !postingLogin.MultipleValue)
            {
                if (postingLogin.ValueString.Length == 0)
                {
                    AddErrorMessage(tr("Invalid FTP server login."));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The payload controls are visible only while the action is 2; alarm rule controls are
        /// handled by their section class.
        /// </summary>
        private void CheckDisableControls()
        {
            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                IDynControl dynControl = pair.Value;

                if (dynControl != null)
                {
                    string ctrlURL = GetKey(dynControl);
                    if (ctrlURL.StartsWith("alarmrules."))
                    {
                        BesSectionAlarmRules.CheckDisableControls(this, dynControl, ctrlURL);
                    }
                    else if (ctrlURL.StartsWith("alarminputs.$Action"))
                    {
                        IDynControl actionMode = GetSlave("alarminputs.$Action");
                        if (actionMode != null)
                        {
                            bool enableCmdMode = false;
                            if (actionMode.ValueString == "2")
                            {
                                enableCmdMode = true;
                            }
                            IDynControl controlCmdMode = GetSlave("alarminputs.$CmdModeOnPayload");
                            if (controlCmdMode != null) { controlCmdMode.Visible = enableCmdMode; }
                            controlCmdMode = GetSlave("alarminputs.$CmdModeOffPayload");
                            if (controlCmdMode != null) { controlCmdMode.Visible = enableCmdMode; }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The overlay is disabled while the camera value differs between devices or is 0.
        /// </summary>
        private void CheckVCAOverlay(string section)
        {
            IDynControl Camera = GetSlave(section + ".Camera");
            IDynControl VCAOverlay = GetSlave(section + ".VCAOverlay");
            VCAOverlay.AlwaysDisabled = Camera.MultipleValue || Camera.ValueString == "0";
        }
    }
}
