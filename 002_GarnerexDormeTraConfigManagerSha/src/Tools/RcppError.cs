/*
 * Turns a numeric error id from the RcpPlus layer, the RcppSDK layer or the application into a
 * readable message. Most ids map to a fixed string. Ids 0xF000 to 0xF008 are command-specific, and
 * their text depends on the upper 16 bits of opCode. Anything unmatched ends in a generic message
 * that shows the id in hex.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Tools
{
    public static class RcppError
    {
        /// <summary>
        /// opCode defaults to 0, which matches neither command family. Callers with a
        /// command-specific id must pass the opCode or they get the generic message.
        /// </summary>
        public static string GetErrorString(int id, uint opCode = 0)
        {
            // Dispatch is on the exact id; ids are not masked or grouped by range.
            switch (id)
            {
                // Ids 0x10 to 0xf1 carry the "RcpPlus:" prefix.
                case 0x10:
                    return "RcpPlus:\"Invalid version\"";
                case 0x20:
                    return "RcpPlus:\"Not registered\"";
                case 0x21:
                    return "RcpPlus:\"Invalid client id\"";
                case 0x30:
                    return "RcpPlus:\"Invalid method\"";
                case 0x40:
                    return "RcpPlus:\"Invalid cmd\"";
                case 0x50:
                    return "RcpPlus:\"Invalid access type\"";
                case 0x60:
                    return "RcpPlus:\"Invalid data type\"";
                case 0x70:
                    return "RcpPlus:\"Write error\"";
                case 0x80:
                    return "RcpPlus:\"Packet size\"";
                case 0x90:
                    return "RcpPlus:\"Read not supported\"";
                case 0xa0:
                    return "RcpPlus:\"Invalid authorization level\"";
                case 0xb0:
                    return "RcpPlus:\"Invalid session id\"";
                case 0xc0:
                    return "RcpPlus:\"Try later\"";
                case 0xd0:
                    return "RcpPlus:\"Timeout\"";
                case 0xe0:
                    return "RcpPlus:\"No license\"";
                case 0xf0:
                    return "RcpPlus:\"Command specific\"";
                case 0xf1:
                    return "RcpPlus:\"Address format\"";
                // Ids 0x101 to 0x144 carry the "RcppSDK:" prefix. Gaps between them, such as
                // 0x10A, fall through to the generic message.
                case 0x101:
                    return "RcppSDK:\"Response timeout\"";
                case 0x102:
                    return "RcppSDK:\"Bad parameter\"";
                case 0x103:
                    return "RcppSDK:\"Registration failed\"";
                case 0x104:
                    return "RcppSDK:\"Invalid address\"";
                case 0x105:
                    return "RcppSDK:\"Address not found\"";
                case 0x106:
                    return "RcppSDK:\"Extension mismatch\"";
                case 0x107:
                    return "RcppSDK:\"Connection reset\"";
                case 0x108:
                    return "RcppSDK:\"Connection error\"";
                case 0x109:
                    return "RcppSDK:\"Would block\"";
                case 0x110:
                    return "RcppSDK:\"Content validation failed\"";
                case 0x121:
                    return "RcppSDK:\"I session end\"";
                case 0x122:
                    return "RcppSDK:\"I application disconnect\"";
                case 0x123:
                    return "RcppSDK:\"I connection release\"";
                case 0x124:
                    return "RcppSDK:\"I session timeout\"";
                case 0x125:
                    return "RcppSDK:\"I connection suspend\"";
                case 0x131:
                    return "RcppSDK:\"Socket error\"";
                case 0x132:
                    return "RcppSDK:\"TPTK mismatch\"";
                case 0x140:
                    return "RcppSDK:\"TLS handshake\"";
                case 0x141:
                    return "RcppSDK:\"TLS temporary key\"";
                case 0x142:
                    return "RcppSDK:\"TLS no common cipher spec\"";
                case 0x143:
                    return "RcppSDK:\"TLS client certificate not found\"";
                case 0x144:
                    return "RcppSDK:\"TLS invalid client certificate\"";
                // The 0x2xx ids have no prefix, only the quoted text.
                case 0x201:
                    return "\"Repository read error\"";
                case 0x202:
                    return "\"Repository write error\"";
                case 0x210:
                    return "\"Value is null\"";
                case 0x211:
                    return "\"Device locked\"";
                case 0x240:
                    return "\"Invalid cmd\"";
                case 0x250:
                    return "\"Connection not encrypted\"";
                // These nine ids share one branch. The id is checked again inside each family, so
                // the same id can mean different things for different commands.
                case 0xF000:
                case 0xF001:
                case 0xF002:
                case 0xF003:
                case 0xF004:
                case 0xF005:
                case 0xF006:
                case 0xF007:
                case 0xF008:
                    // Only the upper 16 bits of opCode pick the family; the lower 16 are ignored.
                    // For opCode 0x0BE90012 the family is 0xBE9, so id 0xF002 reads "The
                    // certificate or key already exists."
                    ushort opCodeType = (ushort)((opCode & 0xFFFF0000) >> 16);
                    switch (opCodeType)
                    {
                        // This family defines 0xF000 to 0xF006. Ids 0xF007 and 0xF008 break out to
                        // the generic message.
                        case 0xBE9:
                            switch (id)
                            {
                                // In this family, 0xF000 and 0xF001 return constant-style names
                                // rather than sentences.
                                case 0xF000:
                                    return "CERTIFICATE_CMD_ERROR_FAIL";
                                case 0xF001:
                                    return "CERTIFICATE_CMD_ERROR_INV_ARGS";
                                case 0xF002:
                                    return "The certificate or key already exists.";
                                case 0xF003:
                                    return "The format of the certificate or key is invalid.";
                                case 0xF004:
                                    return "No matching certificate was found for the uploaded key. Please upload the certificate before the key.";
                                case 0xF005:
                                    return "No more keys can be added to the list.";
                                case 0xF006:
                                    return "There is no certificate storage space available.";
                            }
                            break;
                        // This family defines 0xF001 to 0xF008. Id 0xF000 has no text here and
                        // breaks out to the generic message. For example, opCode 0xD0A40000 with
                        // id 0xF005 gives "Insufficient license channels available".
                        case 0xD0A4:
                            switch (id)
                            {
                                case 0xF001:
                                    return "Provided invalid credentials for device";
                                case 0xF002:
                                    return "Invalid connection parameters";
                                case 0xF003:
                                    return "Device not found";
                                case 0xF004:
                                    return "Device RCP error";
                                case 0xF005:
                                    return "Insufficient license channels available";
                                case 0xF006:
                                    return "Device is already managed by VRM";
                                case 0xF007:
                                    return "Adding device to database failed";
                                case 0xF008:
                                    return "Incompatible device type";
                            }
                            break;
                    }
                    // Any other family, including 0 from the default opCode, also leaves the
                    // switch without a message.
                    break;
            }
            // X4 pads to at least four uppercase hex digits. Id 5 gives "Unknown error. Err. ID:
            // 0x0005" and id 0x1234F gives 0x1234F. A negative id prints all eight digits of its
            // two's-complement form.
            return "Unknown error. Err. ID: " + string.Format("0x{0:X4}", id);
        }
    }
}
