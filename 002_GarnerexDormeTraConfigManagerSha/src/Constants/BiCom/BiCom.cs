/*
 * Defines bicom command strings, regexes and format templates for commands with variable digits,
 * and nested tables of the codes the strings are built from. Most commands read as "bicom:", a
 * four-digit DeviceServer code, more hex digits, a two-digit Operation code and a DataType suffix:
 * VIRTUAL_MASK_GLOBAL_ENABLE and VIRTUAL_MASK_GLOBAL_ENABLE_w differ only in 01 (Get) versus 02
 * (Set). Several constants hold identical strings, so a switch using two of them as case labels
 * will not compile, and editing one copy leaves the others unchanged.
 */
using System.Text.RegularExpressions;

namespace Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom
{
    public static class BiCom
    {
        #region Commands
        /// <summary>
        /// Differs from FIRMWARE_SUB_COMPONENT only in the operation digits, 03 (SetGet) instead of
        /// 01 (Get).
        /// </summary>
        public const string SET_SUB_COMPONENT = "bicom:0002018703us";
        /// <summary>
        /// Same digits as SoftwareVersion, but with suffix a (UCharArray) instead of ul (ULong).
        /// </summary>
        public const string GET_SOFTWARE_VERSION = "bicom:0002011001a";
        /// <summary>
        /// Same string as SceneModeCurrent.
        /// </summary>
        public const string DAY_MODE = "bicom:0004020001us";
        public const string DAY_MODE_PROFILE = "bicom:0004055001us";
        public const string ALARM_RULE_MODE = "bicom:000A240101us";
        public const string INPUT_OPTION_INPUTS = "bicom:000A240401us";
        public const string OUTPUT_OPTION_OUTPUTS = "bicom:000A240501us";
        public const string OUTPUT_OPTION_OUTPUT_PERIOD1 = "bicom:000A240601us";
        public const string OUTPUT_OPTION_OUTPUT_PERIOD2 = "bicom:000A240701us";
        public const string OUTPUT_OPTION_OUTPUT_PERIOD3 = "bicom:000A240801us";
        public const string OUTPUT_OPTION_OUTPUT_PERIOD4 = "bicom:000A240901us";
        public const string PREPOSITION = "bicom:0006200082a";
        public const string PREPOSITION_V2 = "bicom:0006200084a";
        public const string PREPOSITION_PRESET_INFO = "bicom:0006200083a";
        /// <summary>
        /// RegexPrepositionGoToPreset matches this string with its wildcard pair read as 00.
        /// </summary>
        public const string PREPOSITION_GOTO_PRESET = "bicom:0006200081a";
        public const string PREPOSITION_SAVE_PRESET = "bicom:0006200080a";
        /// <summary>
        /// This and the next two lines repeat PRE_POSITION_TITLE, PRE_POSITION_TOUR and
        /// PRE_POSITION_SCENE_DELETED.
        /// </summary>
        public const string PREPOSITION_TITLE = "bicom:0006200201s";
        public const string PREPOSITION_TOUR = "bicom:0006200B01us";
        public const string PREPOSITION_SCENE_DELETED = "bicom:0006200701us";
        public const string ILLUMINATOR_SETUP = "bicom:0004041201us";
        /// <summary>
        /// Ends in operation 03 (SetGet), while Commands.VisibleLightMode is the same string with
        /// 01 (Get).
        /// </summary>
        public const string PREPOSITION_VISIBLE_LIGHT_MODE = "bicom:0006500103us";
        public const string PREPOSITION_IR_LIGHT_MODE = "bicom:0006500303us";

        /// <summary>
        /// The _r and _w pair differ only in 01 (Get) versus 03 (SetGet).
        /// </summary>
        public const string PREPOSITION_CUSTOM_SCENE_r = "bicom:0006018601a";
        public const string PREPOSITION_CUSTOM_SCENE_w = "bicom:0006018603a";
        /// <summary>
        /// Same string as PRE_POSITIONS_CUSTOM_RESET.
        /// </summary>
        public const string PREPOSITION_CUSTOM_RESET = "bicom:0006018080us";

        public const string INPUT_OPTION_TYPE = "bicom:000A200101us";
        public const string INPUT_OPTION_DATA = "bicom:000A200201us";
        public const string OUTPUT_OPTION_TYPE = "bicom:000A220101us";
        public const string OUTPUT_OPTION_DATA = "bicom:000A220201us";
        public const string PRE_POSITION_TITLE = "bicom:0006200201s";
        public const string PRE_POSITION_TOUR = "bicom:0006200B01us";
        public const string PRE_POSITION_SCENE_DELETED = "bicom:0006200701us";
        public const string PRE_POSITIONS_CUSTOM_RESET = "bicom:0006018080us";
        /// <summary>
        /// The text "&amp;81" follows the us suffix, so this string does not end with a DataType
        /// code.
        /// </summary>
        public const string TOUR_B_SLOT = "bicom:0006018501us&81";
        public const string SECTOR_TITLE = "bicom:0006300201s";
        public const string SECTOR_MASK = "bicom:0006300101us";
        public const string LOG_LENGTH = "bicom:0002022101us";
        public const string LOG_ENTRY = "bicom:0002022201a";
        public const string LOG_COUNTER = "bicom:0002022301us";
        public const string FIRMWARE_SUB_COMPONENT = "bicom:0002018701us";
        /// <summary>
        /// Suffix ss marks a signed 16-bit value, unlike the unsigned us used by most commands
        /// here.
        /// </summary>
        public const string INT_TEMP_HIGHEST = "bicom:0002025201ss";
        public const string INT_TEMP_LOWEST = "bicom:0002025301ss";
        public const string VIRTUAL_MASK_GLOBAL_ENABLE = "bicom:0008024001us";
        public const string VIRTUAL_MASK_GLOBAL_ENABLE_w = "bicom:0008024002us";
        public const string VIRTUAL_MASK_MOVE = "bicom:000838.081us";
        public const string VIRTUAL_MASK_MASK = "bicom:000838.301a";
        public const string VIRTUAL_MASK_ENABLED = "bicom:000838.101us";
        public const string VIRTUAL_MASK_POSITION_w = "bicom:000838.080us";
        /// <summary>
        /// Same string as enableConfigCMD.
        /// </summary>
        public const string CONFIG_MODE = "bicom:0008028003us";
        public const string Orientation = "bicom:0006011A01us";
        /// <summary>
        /// Ends in 0D (Operation.GetAllowedValues) and a (UCharArray); the name GetAllowedValues
        /// also exists in Operation and GenOps, so BiCom.GetAllowedValues means this command, not
        /// an operation code.
        /// </summary>
        public const string GetAllowedValues = "bicom:000402600Da";
        /// <summary>
        /// Ends in 0B, the GetMax operation, followed by suffix us.
        /// </summary>
        public const string OperationalZoomRange = "bicom:000405960Bus";
        public const string GetValueMap = "bicom:0004011C0Da";
        public const string DeviceType = "bicom:0002010001us";
        public const string SoftwareVersion = "bicom:0002011001ul";
        public const string DeviceServerDeviceServer = "bicom:0002037001a";
        public const string UnlockDevice = "bicom:0002016001us";
        public const string CmdPresetFunctionMap = "bicom:0006021001a";
        public const string CmdPresetFunctionMapRow = "bicom:000602.101a";
        public const string CmdSetMappedPresetsToDefault = "bicom:0006021008a";
        public const string enableConfigCMD = "bicom:0008028003us";
        public const string CmdRegion = "bicom:0004042501a";
        public const string CmdVcaRegion = "bicom:0004042601a";
 
        /// <summary>
        /// Composite format in which {0:X4} writes an integer as four uppercase hex digits, so
        /// string.Format with 42 gives "bicom:0006002A01a"; the load and save templates differ only
        /// in 01 versus 02.
        /// </summary>
        public const string MaskLoadValuesCmPrePositioning = "bicom:0006{0:X4}01a";
        public const string MaskSaveValuesCmPrePositioning = "bicom:0006{0:X4}02a";
        /// <summary>
        /// Here {0} is inserted as plain text with no padding, so string.Format(MaskSupport, "01")
        /// gives "bicom:000405B301al" and the caller supplies the exact digits.
        /// </summary>
        public const string MaskAutoExposureSpotRegion = "bicom:0004013C{0}as";
        public const string MaskSupport = "bicom:000405B3{0}al";
        public const string MaskStatus = "bicom:000405B2{0}al";
        public const string MaskRegion = "bicom:000405B1{0}al";
        public const string SceneModesCount = "bicom:000402030Bus";
        public const string SceneModeName = "bicom:0004020301s";
        public const string SceneModeCurrent = "bicom:0004020001us";
        public const string SettingsReset = "bicom:0008020080us";
        /// <summary>
        /// Zone n of 1 to 4 puts n-1 in the seventh hex digit after "bicom:", and the eighth holds
        /// 1 to 6 for Active, X1, Y1, X2, Y2 and Sensitivity, so zone 3 Y2 is "bicom:0008022501us".
        /// </summary>
        public const string SettingsVmd1Active = "bicom:0008020101us";
        public const string SettingsVmd1X1 = "bicom:0008020201us";
        public const string SettingsVmd1Y1 = "bicom:0008020301us";
        public const string SettingsVmd1X2 = "bicom:0008020401us";
        public const string SettingsVmd1Y2 = "bicom:0008020501us";
        public const string SettingsVmd1Sensitivity = "bicom:0008020601us";
        public const string SettingsVmd2Active = "bicom:0008021101us";
        public const string SettingsVmd2X1 = "bicom:0008021201us";
        public const string SettingsVmd2Y1 = "bicom:0008021301us";
        public const string SettingsVmd2X2 = "bicom:0008021401us";
        public const string SettingsVmd2Y2 = "bicom:0008021501us";
        public const string SettingsVmd2Sensitivity = "bicom:0008021601us";
        public const string SettingsVmd3Active = "bicom:0008022101us";
        public const string SettingsVmd3X1 = "bicom:0008022201us";
        public const string SettingsVmd3Y1 = "bicom:0008022301us";
        public const string SettingsVmd3X2 = "bicom:0008022401us";
        public const string SettingsVmd3Y2 = "bicom:0008022501us";
        public const string SettingsVmd3Sensitivity = "bicom:0008022601us";
        public const string SettingsVmd4Active = "bicom:0008023101us";
        public const string SettingsVmd4X1 = "bicom:0008023201us";
        public const string SettingsVmd4Y1 = "bicom:0008023301us";
        public const string SettingsVmd4X2 = "bicom:0008023401us";
        public const string SettingsVmd4Y2 = "bicom:0008023501us";
        public const string SettingsVmd4Sensitivity = "bicom:0008023601us";
        /// <summary>
        /// Level is signed (ss), while X1 to Y2 follow with 52 to 55 in those digits and are
        /// unsigned.
        /// </summary>
        public const string SettingsBlcLevel = "bicom:0004015101ss";
        public const string SettingsBlcX1 = "bicom:0004015201us";
        public const string SettingsBlcY1 = "bicom:0004015301us";
        public const string SettingsBlcX2 = "bicom:0004015401us";
        public const string SettingsBlcY2 = "bicom:0004015501us";
        public const string PrivacyMaskStyle = "bicom:000402F002us";
        /// <summary>
        /// Zones 1 to 4 put 0 to 3 in the seventh hex digit, and all four use operation 02 (Set).
        /// </summary>
        public const string PrivacyZone1MaskEnable = "bicom:0004030002us";
        public const string PrivacyZone2MaskEnable = "bicom:0004031002us";
        public const string PrivacyZone3MaskEnable = "bicom:0004032002us";
        public const string PrivacyZone4MaskEnable = "bicom:0004033002us";
        /// <summary>
        /// The two dots sit in the zone digits; read as a regex they would match any two
        /// characters, e.g. all four PrivacyZoneNMaskEnable strings.
        /// </summary>
        public const string PrivacySaveMask = "bicom:000403..02us";
        public const string SensorTemperature = "bicom:0004044101us";
        public const string SensorSerialNumber = "bicom:0002013101a";
        /// <summary>
        /// The Get and SetGet pair differ only in 01 versus 03.
        /// </summary>
        public const string LiveVideoIrModeGet = "bicom:000404C101us";
        public const string LiveVideoIrModeSetGet = "bicom:000404C103us";
        /// <summary>
        /// ImagePipeFeatures without the "bicom:" prefix.
        /// </summary>
        public const string ImagePipeFeaturesTag = "0004052001a";
        public const string ImagePipeFeatures = "bicom:0004052001a";
        public const string AEResponseSpeedMapGet = "bicom:000404F00Da";
        /// <summary>
        /// Has no hex body, so it does not follow the device-server layout.
        /// </summary>
        public const string HelpCommand = "bicom:-h";
        #endregion Commands

        /// <summary>
        /// These patterns have no ^ or $ anchors, so a match may lie anywhere in longer text, and
        /// each dot matches any one character: RegexPrepositionGoToPreset matches both
        /// "bicom:0006200081a" and "bicom:0006212081a".
        /// </summary>
        public static Regex RegexPrepositionGoToPreset = new Regex("bicom:00062..081a");
        public static Regex RegexPrepositionSavePreset = new Regex("bicom:00062..080a");
        public static Regex RegexPrepositionTitle = new Regex("bicom:00062..201s");
        public static Regex RegexPrepositionTour = new Regex("bicom:00062..B01us");
        public static Regex RegexPrepositionPresetInfo = new Regex("bicom:00062..083a");
        public static Regex RegexPrepositionSceneDeleted = new Regex("bicom:00062..701us");
        /// <summary>
        /// CmdPresetFunctionMapRow contains no "--", so Replace returns it unchanged: the pattern
        /// has no capture group, and its single dot matches any character, e.g.
        /// "bicom:0006021101a".
        /// </summary>
        public static Regex RegexPresetFunctionMapRow = new Regex(BiCom.CmdPresetFunctionMapRow.Replace("--", "(..)"));
        /// <summary>
        /// One wildcard replaces the digit after "000A20", so INPUT_OPTION_TYPE matches, and so
        /// does "bicom:000A203101us".
        /// </summary>
        public static Regex RegexInputOptionType = new Regex("bicom:000A20.101us");
        public static Regex RegexInputOptionData = new Regex("bicom:000A20.201us");
        public static Regex RegexOutputOptionType = new Regex("bicom:000A22.101us");
        public static Regex RegexOutputOptionData = new Regex("bicom:000A22.201us");
        /// <summary>
        /// The two wildcards cover the 8 and the dot in VIRTUAL_MASK_MASK, so that literal string
        /// and "bicom:0008381301a" both match.
        /// </summary>
        public static Regex RegExVMMask = new Regex("bicom:00083..301a");
        public static Regex RegExVMEnabled = new Regex("bicom:00083..101us");
        public static Regex RegExVMmaskPositionW = new Regex("bicom:00083..080us");

        /// <summary>
        /// Privacy-mask commands, mostly under the 0006 server; their dot slots line up with the
        /// two-character wildcards of the regexes below, as in the outer virtual-mask group.
        /// </summary>
        public static class PrivacyMask
        {
            public const string PRIVACY_MASK_MOVE = "bicom:000638.081us";
            public const string SAVE_MASK_POS = "bicom:000638.080us";
            public const string PR_MASK_STYLE = "bicom:000638.A01us";
            public const string PR_MASK_ENABLE = "bicom:000638.101us";
            public const string PR_MASK = "bicom:000638.B01a";
            /// <summary>
            /// Ends in 0B, the GetMax operation.
            /// </summary>
            public const string PRIVACY_ZONE_MAX = "bicom:000403010Bus";
            public const string PR_MASK_THRESHOLD = "bicom:000638.C01us";
            public const string MASKED_VIDEO = "bicom:00060A4001us";
            public const string CURRENT_ZOOM = "bicom:0006012001a";
            public const string ZOOM_THRESHOLD_VALUE_w = "bicom:0006380D03a";
            /// <summary>
            /// Two dots sit where a zone's digits go, and RegExPrivacyZone below is built from this
            /// string.
            /// </summary>
            public const string PRIVACY_ZONE = "bicom:000403..01us";
            public const string MASK_ENABLE = "bicom:0006400001us";
            public const string ZONE_PATTERN = "bicom:000402F001us";
            public static Regex RegExPMStyle = new Regex("bicom:00063..A01us");
            public static Regex RegExPMEnable = new Regex("bicom:00063..101us");
            public static Regex RegExPM = new Regex("bicom:00063..B01a");
            /// <summary>
            /// PRIVACY_ZONE contains no "--", so Replace leaves it unchanged and the pattern has no
            /// capture group; its two dots match e.g. "bicom:0004031001us".
            /// </summary>
            public static Regex RegExPrivacyZone = new Regex(BiCom.PrivacyMask.PRIVACY_ZONE.Replace("--", "(..)"));
            /// <summary>
            /// RegExPMSave matches the form of PRIVACY_MASK_MOVE (…081us), and RegExPMPosSave
            /// matches that of SAVE_MASK_POS (…080us).
            /// </summary>
            public static Regex RegExPMSave = new Regex("bicom:00063..081us");
            public static Regex RegExPMPosSave = new Regex("bicom:00063..080us");
            public static Regex RegExPMThreshold = new Regex("bicom:00063..C01us");
            /// <summary>
            /// Matches ZOOM_THRESHOLD_VALUE_w with its wildcards read as 80.
            /// </summary>
            public static Regex RegExZoomThresholdValuew = new Regex("bicom:00063..D03a");
        }

        /// <summary>
        /// Attribute names rather than commands, and none carries the "bicom:" prefix; its DataType
        /// member is reached as Attributes.DataType, apart from the nested BiCom.DataType class
        /// below.
        /// </summary>
        public static class Attributes
        {
            public const string Operations = "bicomops";
            public const string Reload = "bicomReload";
            public const string Delay = "bicomDelay";
            public const string VMOptions = "bicomVMOptions";
            public const string IPFDisableControl = "bicomIPFDisableControl";
            public const string IPFControlSupported = "bicomIPFControlSupported";
            public const string ReloadIPF = "bicomReloadIPF";
            public const string ScaleMinMax = "bicomScaleMinMax";
            public const string DataType = "bicomDataType";
        }

        /// <summary>
        /// Suffix codes that end command strings. Several share endings, since as and us both end
        /// in s, so a test by string ending should try two-letter codes before s:
        /// "bicom:0006500B01as" ends in both as and s.
        /// </summary>
        public static class DataType
        {
            public const string UShort = "us";
            public const string Short = "ss";
            public const string UChar = "uc";
            public const string String = "s";
            public const string ULong = "ul";
            public const string Long = "sl";
            public const string UCharArray = "a";
            public const string UShortArray = "as";
            public const string ULongArray = "al";
        }

        /// <summary>
        /// Four-digit codes that follow "bicom:": DeviceType starts with Device's 0002 and
        /// CmdVcaRegion with Camera's 0004, and no command above starts with VCA's 000C.
        /// </summary>
        public static class DeviceServer
        {
            public const string Device = "0002";
            public const string Camera = "0004";
            public const string PTZ = "0006";
            public const string CA = "0008";
            public const string IO = "000A";
            public const string VCA = "000C";
        }

        /// <summary>
        /// Two-hex codes placed just before the type suffix, e.g. GetValueMap ends in 0D then a;
        /// Event0 to EventF take 70 to 7F, one per hex digit.
        /// </summary>
        public static class Operation
        {
            public const string Reserved = "00";
            public const string Get = "01";
            public const string Set = "02";
            public const string SetGet = "03";
            public const string Inc = "04";
            public const string IncGet = "05";
            public const string Dec = "06";
            public const string DecGet = "07";
            public const string SetDefault = "08";
            public const string SetGetDefault = "09";
            public const string Nop = "0A";
            public const string GetMax = "0B";
            public const string GetMin = "0C";
            public const string GetAllowedValues = "0D";
            public const string GetAllowedOperations = "0E";
            public const string Error = "6F";
            public const string Event0 = "70";
            public const string Event1 = "71";
            public const string Event2 = "72";
            public const string Event3 = "73";
            public const string Event4 = "74";
            public const string Event5 = "75";
            public const string Event6 = "76";
            public const string Event7 = "77";
            public const string Event8 = "78";
            public const string Event9 = "79";
            public const string EventA = "7A";
            public const string EventB = "7B";
            public const string EventC = "7C";
            public const string EventD = "7D";
            public const string EventE = "7E";
            public const string EventF = "7F";
        }

        /// <summary>
        /// The codes are not contiguous (0003 jumps to 0010 and 0011 to 0020), so a range check
        /// cannot stand in for these constants.
        /// </summary>
        public static class Error
        {
            public const string NoError = "0000";
            public const string IllegalObjectId = "0001";
            public const string IllegalMemberId = "0002";
            public const string IllegalOperation = "0003";
            public const string OutOfRange = "0010";
            public const string IllegalDataSize = "0011";
            public const string NotAllowed = "0020";
            public const string OsdActive = "0021";
            public const string HardwareErrorGeneral = "0022";
            public const string HardwareTimeoutError = "0023";
        }
 
        /// <summary>
        /// Each char equals the second digit of the matching Operation code, e.g. Get '1' for "01"
        /// and GetMax 'B' for "0B", and None matches Reserved "00".
        /// </summary>
        public static class GenOps
        {
            public const char None = '0';
            public const char Get = '1';
            public const char Set = '2';
            public const char Nop = 'A';
            public const char GetMin = 'C';
            public const char GetMax = 'B';
            public const char GetAllowedValues = 'D';
        }

        /// <summary>
        /// PrePosition, PrePositionShot, Title and IlluminatorSetup repeat PREPOSITION_V2,
        /// PREPOSITION_GOTO_PRESET, PREPOSITION_TITLE and ILLUMINATOR_SETUP.
        /// </summary>
        public static class Commands
        {
            public const string PrePosition = "bicom:0006200084a";
            public const string PrePositionShot = "bicom:0006200081a";
            public const string Title = "bicom:0006200201s";
            public const string IlluminatorSetup = "bicom:0004041201us";
            public const string AutoExposureSpotMode = "bicom:0006500A01us";
            /// <summary>
            /// Suffix as marks a UShortArray value, unlike the us of AutoExposureSpotMode.
            /// </summary>
            public const string AutoExposureSpotRegion = "bicom:0006500B01as";
            public const string FocusSpotMode = "bicom:0006500C01us";
            public const string FocusMode = "bicom:0006200901us";
            public const string DayNearFocusLimit = "bicom:0006500501us";
            public const string NightNearFocusLimit = "bicom:0006500601us";
            public const string VisibleLightMode = "bicom:0006500101us";
            public const string VisibleLightIntensity = "bicom:0006500201us";
            /// <summary>
            /// Both OSD feedback commands sit under the Device server, 0002.
            /// </summary>
            public const string OSDTitleFeedback = "bicom:0002019501us";
            public const string OSDCameraFeedback = "bicom:0002019601us";
        }


    }
}
