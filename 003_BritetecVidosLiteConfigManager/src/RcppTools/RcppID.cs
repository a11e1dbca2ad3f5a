using OpCode = Britetec.RcpPlus.OpCode;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Time and daylight saving settings; the *_SET codes are the write forms (last byte 0x31).</summary>
    public static class RcppID
    {
        public const OpCode DAYLIGHT_SAVE_STATUS = (OpCode)0x094D0030;
        public const OpCode DAYLIGHT_SAVE_STATUS_SET = (OpCode)0x094D0031;
        public const OpCode DAYLIGHT_SAVE_TIMEZONE = (OpCode)0x024E0430;
        public const OpCode DAYLIGHT_SAVE_TIMEZONE_SET = (OpCode)0x024E0431;
        public const OpCode DAYLIGHT_SAVE_TIME_TABLE = (OpCode)0x09870C30;
        public const OpCode DAYLIGHT_SAVE_TIME_TABLE_SET = (OpCode)0x09870C31;
        public const OpCode TIME_ZONE = (OpCode)0x031F0430;
        public const OpCode TIME_ZONE_SET = (OpCode)0x031F0431;
        public const OpCode TIME_SERVER_IP_ADDRESS = (OpCode)0x024F1030;
        public const OpCode TIME_SERVER_IP_ADDRESS_SET = (OpCode)0x024F1031;
        public const OpCode NTP_SYNC_MODE = (OpCode)0x031E0830;
        public const OpCode NTP_SYNC_MODE_SET = (OpCode)0x031E0831;
        public const OpCode TIME_SERVER_OVERWRITE_BY_DHCP = (OpCode)0x0C0E0130;
        public const OpCode TIME_SERVER_OVERWRITE_BY_DHCP_SET = (OpCode)0x0C0E0131;
    }

    /// <summary>
    /// Values the device pages look up by opcode. Their numbers are not known from the program,
    /// so they take free tag codes from 0xF100 up (0x0C octet data, read).
    /// </summary>
    public static class RCPP
    {
        public const OpCode STREAM_MUX_CONFIG = (OpCode)0xF1000C30;
        public const OpCode STREAM_MUX_CONFIG_DEPRECATED = (OpCode)0xF1010C30;
        public const OpCode STORAGE_MAP = (OpCode)0xF1020C30;
        public const OpCode SERIAL_TO_TUNNEL_DECODER_USED = (OpCode)0xF1030C30;
        public const OpCode IVA_PACK_PRESENT = (OpCode)0xF1040C30;
        public const OpCode VCA_CLASSIFICATION_MODE_AVAIL = (OpCode)0xF1050C30;
    }

    /// <summary>Privacy mask settings of the video service (free tag codes, see RCPP).</summary>
    public static class RcppCmdCodes
    {
        public const OpCode c_servPrivMaskCommon = (OpCode)0xF1100C30;
        public const OpCode c_servPrivMaskCommonWrite = (OpCode)0xF1100C31;
        public const OpCode c_servPrivMaskAction = (OpCode)0xF1110C30;
        public const OpCode c_servPrivMaskActionWrite = (OpCode)0xF1110C31;
        public const OpCode c_servPrivMaskOptions = (OpCode)0xF1120C30;
    }

    /// <summary>Recording management values (free tag codes, see RCPP).</summary>
    public static class RecordMgmt
    {
        public const OpCode CFG_VALUE_STORAGE_USED_NO_PARTS = (OpCode)0xF1200C30;
    }

    /// <summary>Tags and values of a certificate operation sent with ConfTagCollection.</summary>
    public static class ConfCertificateAttributes
    {
        public static class ConfTags
        {
            public const ushort CertificateEntryLabel = 0x0000;
            public const ushort CertificateEntryPassword = 0x0001;
            public const ushort CertificateOperationType = 0x0002;
            public const ushort CertificateType = 0x0003;
        }

        public enum OperationType : uint
        {
            None = 0,
            DecryptPrivateKeyCert = 1
        }

        public enum CertAction : uint
        {
            None = 0,
            DeleteCert = 1
        }
    }
}
