// Stand-in for the RCP+ client library (Britetec.RcpPlus): further opcode constants the program names.
namespace Britetec.RcpPlus
{
    /// <summary>Opcodes of keyboard, matrix, video compositor and licence commands.</summary>
    public static class OpCodes
    {
        public const OpCode CONF_ADV_USER_MANAGEMENT_SET = (OpCode)0xF0EE0C31;
        public const OpCode KDB_CONFIG_CAMERA_MAPPING = (OpCode)0xF0F10C30;
        public const OpCode KDB_CONFIG_CURRENT_SIZE = (OpCode)0xF0F20C30;
        public const OpCode KDB_CONFIG_DECODER_GROUP = (OpCode)0xF0F30C30;
        public const OpCode KDB_CONFIG_KEYBOARD = (OpCode)0xF0F40C30;
        public const OpCode KDB_CONFIG_KEYBOARD_CONNECT = (OpCode)0xF0F50C30;
        public const OpCode KDB_CONFIG_LOCAL_IP_ADDRESS = (OpCode)0xF0F60C30;
        public const OpCode KDB_CONFIG_MAPPING = (OpCode)0xF0F70C30;
        public const OpCode KDB_CONFIG_MAPPING_KEYS_CAMERA = (OpCode)0xF0F80C30;
        public const OpCode KDB_CONFIG_MAPPING_KEYS_SALVO = (OpCode)0xF0F90C30;
        public const OpCode KDB_CONFIG_MAPPING_SELECT = (OpCode)0xF0FA0C30;
        public const OpCode KDB_CONFIG_PASSWORD_1 = (OpCode)0xF0FB0C30;
        public const OpCode KDB_CONFIG_PASSWORD_2 = (OpCode)0xF0FC0C30;
        public const OpCode KDB_CONFIG_RECONNECT = (OpCode)0xF0FD0C30;
        public const OpCode KDB_CONFIG_SIZE = (OpCode)0xF0FE0C30;
        public const OpCode OpCodeModuleVideoCompositorVocsCfgV1 = (OpCode)0xE2330C30;
        public const OpCode OpCodeModuleVideoCompositorVocsCfgV2 = (OpCode)0xE2570C30;
        public const OpCode ReadSRCStatus = (OpCode)0xF0FF0C30;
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
        public const OpCode id_NetDynamic = (OpCode)0xF1000C30;
        public const OpCode id_NetworkBandwidthThrottle = (OpCode)0xF1010C30;
    }

    /// <summary>Opcodes of recording schedules and holidays.</summary>
    public static class RcpPlusDefines
    {
        public const OpCode OpCode_AISenseHdRecordSchedule_set = (OpCode)0xF1050C31;
        public const OpCode OpCode_Cire_HdRecordSchedule_set = (OpCode)0xF1060C31;
        public const OpCode OpCode_EventScript_set = (OpCode)0x09F30C31;
        public const OpCode OpCode_HdRecordHolidays_set = (OpCode)0x0A0C0C31;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordHolidays_get = (OpCode)0xF1070C30;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordHolidays_set = (OpCode)0xF1070C31;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordSchedule_get = (OpCode)0xF1080C30;
        public const OpCode OpCode_VideoContentAnalysis2HdRecordSchedule_set = (OpCode)0xF1080C31;
        public const OpCode OpCode_ViprocModePerVideoLine_set = (OpCode)0xF1090C31;
    }

    /// <summary>Opcodes of recording span lists.</summary>
    public static class RcpOpCodes
    {
        public const OpCode OPC_JPEG_AVAIL_STORAGEMEDIA = (OpCode)0xF1020C30;
        public const OpCode OPC_JPEG_SPAN_LIST = (OpCode)0xF1030C30;
        public const OpCode OPC_WRITE_SPAN_LIST = (OpCode)0xF1040C30;
    }
}
