/*
 * Opcode constants for certificate, SSD and software-version operations, each an integer literal
 * cast to RcpOpCode so it can be passed wherever that type is expected. Names ending in _r and _w
 * come in pairs whose values differ only in the last hex digit: 0 for the _r member and 1 for the
 * _w member.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Constants.Rcpp
{
    /// <summary> RcppOpCodes constants class </summary>
    public class RcppOpCodes
    {
        // OPCodes
        /* Certificate Operations */
        public const RcpOpCode CONF_CERTIFICATE_r = (RcpOpCode)0xBE90C30;
        public const RcpOpCode CONF_CERTIFICATE_w = (RcpOpCode)0xBE90C31;
        public const RcpOpCode CONF_CERTIFICATE_OPTIONS = (RcpOpCode)0xBEA0C30;
        public const RcpOpCode CONF_CERTIFICATE_LIST = (RcpOpCode)0xBEB0C30;
        public const RcpOpCode CONF_CERTIFICATE_USAGE_OPTIONS = (RcpOpCode)0xBF30C30;
        public const RcpOpCode CONF_CERTIFICATE_REQUEST_OPTIONS = (RcpOpCode)0xBED0C30;
        public const RcpOpCode CONF_CERTIFICATE_REQUEST_PROGRESS = (RcpOpCode)0xBF00C30;
        public const RcpOpCode CONF_CERTIFICATE_USAGE_r = (RcpOpCode)0xBF20C30;
        public const RcpOpCode CONF_CERTIFICATE_USAGE_w = (RcpOpCode)0xBF20C31;
        public const RcpOpCode CONF_CERTIFICATE_REQUEST_w = (RcpOpCode)0xBEC0C31;
        public const RcpOpCode CONF_SECURITY_COPROC_VERSION = (RcpOpCode)0xB930830;
        /*---------------------*/
        /* SSD Opcodes */
        public const RcpOpCode SSD_CAPABILITIES = (RcpOpCode)0xE2260830;
        /// <summary>
        /// As in the certificate group, each SSD _r/_w pair shares every digit but the last, e.g.
        /// 0xE2270830 and 0xE2270831, while SSD_CAPABILITIES has no _w partner.
        /// </summary>
        public const RcpOpCode SSD_WRITE_PROTECTION_MODE_r = (RcpOpCode)0xE2270830;
        public const RcpOpCode SSD_WRITE_PROTECTION_MODE_w = (RcpOpCode)0xE2270831;
        public const RcpOpCode SSD_ENCRYPTION_MODE_r = (RcpOpCode)0xE2280830;
        public const RcpOpCode SSD_ENCRYPTION_MODE_w = (RcpOpCode)0xE2280831;
        /*---------------------*/
        /* Software Name/Version */
        public const RcpOpCode CONF_SOFTWARE_VERSION = (RcpOpCode)0x2F1030;
        /*-----------------------*/
    }
}
