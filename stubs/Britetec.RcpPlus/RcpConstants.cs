// Stand-in for the RCP+ client library (Britetec.RcpPlus): further opcode constants the program names.
namespace Britetec.RcpPlus
{
    /// <summary>Opcodes of keyboard, matrix, video compositor and licence commands.</summary>
    public static class OpCodes
    {
        public const OpCode CONF_ADV_USER_MANAGEMENT_SET = (OpCode)0xF0F00C31;
        public const OpCode KDB_CONFIG_CAMERA_MAPPING = (OpCode)0xF0F30C30;
        public const OpCode KDB_CONFIG_CURRENT_SIZE = (OpCode)0xF0F40C30;
        public const OpCode KDB_CONFIG_DECODER_GROUP = (OpCode)0xF0F50C30;
        public const OpCode KDB_CONFIG_KEYBOARD = (OpCode)0xF0F60C30;
        public const OpCode KDB_CONFIG_KEYBOARD_CONNECT = (OpCode)0xF0F70C30;
        public const OpCode KDB_CONFIG_LOCAL_IP_ADDRESS = (OpCode)0xF0F80C30;
        public const OpCode KDB_CONFIG_MAPPING = (OpCode)0xF0F90C30;
        public const OpCode KDB_CONFIG_MAPPING_KEYS_CAMERA = (OpCode)0xF0FA0C30;
        public const OpCode KDB_CONFIG_MAPPING_KEYS_SALVO = (OpCode)0xF0FB0C30;
        public const OpCode KDB_CONFIG_MAPPING_SELECT = (OpCode)0xF0FC0C30;
        public const OpCode KDB_CONFIG_PASSWORD_1 = (OpCode)0xF0FD0C30;
        public const OpCode KDB_CONFIG_PASSWORD_2 = (OpCode)0xF0FE0C30;
        public const OpCode KDB_CONFIG_RECONNECT = (OpCode)0xF0FF0C30;
        public const OpCode KDB_CONFIG_SIZE = (OpCode)0xF1000C30;
        public const OpCode OpCodeModuleVideoCompositorVocsCfgV1 = (OpCode)0xE2330C30;
        public const OpCode OpCodeModuleVideoCompositorVocsCfgV2 = (OpCode)0xE2570C30;
        public const OpCode ReadSRCStatus = (OpCode)0xF1010C30;
    }

    /// <summary>Opcodes of network commands; OpCodeType.WRITE turns a read opcode into its write opcode.</summary>
    public static class RcpCommands
    {
        public static class OpCodeType
        {
            public const OpCode WRITE = OpCode.Set;
        }

        public const OpCode id_ConfTrafficShaperLimitExt = (OpCode)0x0D310C30;
        public const OpCode id_IPv4Enable = (OpCode)0x0CF00830;
        public const OpCode id_IPv6Enable = (OpCode)0x0D180830;
        public const OpCode id_NetDynamic = (OpCode)0xF1110C30;
        public const OpCode id_NetworkBandwidthThrottle = (OpCode)0xF1120C30;
    }

    /// <summary>
    /// Opcodes of recording schedules and holidays: the writes of what the scheduler (RecordingScheduler3) reads, the
    /// weekly schedule 0A0B (and 0A49, which it reads too on the family whose save writes the schedule twice), the VCA
    /// schedule and holidays per line 0A66/0A67 and the VCA mode per line 0A65.
    /// </summary>
    public static class RcpPlusDefines
    {
        public const OpCode OpCode_AISenseHdRecordSchedule_set = (OpCode)0x0A490C31;
        public const OpCode OpCode_Cire_HdRecordSchedule_set = (OpCode)0x0A0B0C31;
        public const OpCode OpCode_EventScript_set = (OpCode)0x09F30C31;
        public const OpCode OpCode_HdRecordHolidays_set = (OpCode)0x0A0C0C31;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordHolidays_get = (OpCode)0x0A670C30;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordHolidays_set = (OpCode)0x0A670C31;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordSchedule_get = (OpCode)0x0A660C30;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordSchedule_set = (OpCode)0x0A660C31;
        public const OpCode OpCode_ViprocModePerVideoLine_set = (OpCode)0x0A650131;
    }

    /// <summary>Opcodes of recording span lists.</summary>
    public static class RcpOpCodes
    {
        public const OpCode OPC_JPEG_AVAIL_STORAGEMEDIA = (OpCode)0xF1130C30;
        public const OpCode OPC_JPEG_SPAN_LIST = (OpCode)0xF1140C30;
        public const OpCode OPC_WRITE_SPAN_LIST = (OpCode)0xF1150C30;
    }

    /// <summary>Opcodes of camera capabilities.</summary>
    public static class Opc
    {
        public const OpCode CAMERA_CONF_ENC_CUR_RES = (OpCode)0xF1020C30;
        public const OpCode CT_DEWARPING_AVAIL = (OpCode)0xF1030C30;
        public const OpCode LED_FUNCTION_CAPS = (OpCode)0xF1040C30;
    }

    /// <summary>Opcodes of user configuration.</summary>
    public static class DeviceVar
    {
        public const OpCode USER_CONFIGURATION_VMTELEMETRY_RA_PERMISSION = (OpCode)0xF0EF0130;
    }

    /// <summary>Opcodes of the device access services (read and write).</summary>
    public static class Codes
    {
        public const OpCode Id_DeviceAccessServices = (OpCode)0x0C620C30;
        public const OpCode Id_DeviceAccessServices_Save = (OpCode)0x0C620C31;
    }

    /// <summary>
    /// Opcodes of module, alarm and hardware status; each is compared with the uint opcode of a value
    /// and passed where an OpCode is asked for.
    /// </summary>
    public struct OpcModEn
    {
        private readonly uint m_value;

        private OpcModEn(uint value) { m_value = value; }

        public static implicit operator OpCode(OpcModEn o) => (OpCode)o.m_value;

        public static implicit operator uint(OpcModEn o) => o.m_value;

        public static readonly OpcModEn ALARM_STATUS_DIGITAL_ENTRY_OFFSET = new OpcModEn(0xF1050C31);
        public static readonly OpcModEn ARCHIVE_GET_RAID_STATE = new OpcModEn(0xF1060C30);
        public static readonly OpcModEn COPROC_IMG_VER_GET = new OpcModEn(0xF1070C30);
        public static readonly OpcModEn DEV_DETAILS_PRODUCT_ID = new OpcModEn(0xF1080C30);
        public static readonly OpcModEn DEV_SETTINGS_COMMERCIAL_RESPONSE = new OpcModEn(0xF1090C30);
        public static readonly OpcModEn DIN_PORT_OFFSET = new OpcModEn(0xF10A0C31);
        public static readonly OpcModEn DOUT_PORT_OFFSET = new OpcModEn(0xF10B0C31);
        public static readonly OpcModEn ENCODER_GET_NETWORK_CONNECTIONS = new OpcModEn(0xF10C0C30);
        public static readonly OpcModEn FANS_PSU_INFOS = new OpcModEn(0xF10D0C30);
        public static readonly OpcModEn PRODUCT_VARIANT_ID = new OpcModEn(0xF10E0C30);
        public static readonly OpcModEn SW_CMD_GET_FAN_SPEED = new OpcModEn(0x09D60830);
        public static readonly OpcModEn SW_CMD_GET_FAN_SPEED_COUNT = new OpcModEn(0x09D50830);
        public static readonly OpcModEn SW_CMD_GET_INP_VIDEOALARM = new OpcModEn(0xF10F0C30);
        public static readonly OpcModEn SW_CMD_GET_MAX_THERMOSTAT = new OpcModEn(0x09C00830);
        public static readonly OpcModEn SW_CMD_GET_THERMOSTAT = new OpcModEn(0x09C50830);
        public static readonly OpcModEn SW_CMD_GET_THERMOSTAT_COUNT = new OpcModEn(0x09C40830);
        public static readonly OpcModEn SW_PRODUCT_STRING = new OpcModEn(0xF1101430);
    }

    public static class Cmd
    {
        public static class Serviceinfo
        {
            public const OpCode devServicesInfo = (OpCode)0xF0EE0C30;
        }
    }

    /// <summary>Tags of encoder commands.</summary>
    public enum EncTagEn : ushort
    {
        ENC_TAG_GET_CONNECTIONS = 0xF10C
    }

    /// <summary>Request flags of the RCP+ forwarder.</summary>
    public enum EnumFilterFlags : uint
    {
        RCPFF_GROUP_ID = 1
    }
}
