namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Rcpp
{
    public enum RcppDataType
    {
        /// <summary>
        /// The values follow the payload size in bytes for the fixed types, one, two and four, with
        /// TDWord at eight, and string types further on; they are protocol codes, not sizes, so use
        /// them only as given.
        /// </summary>
        Flag = 0x00,        // No actual response payload except the header containing flags.
        TOctet = 0x01,      // One Byte (8-bit) Integer, or 8-bit flags. If more than 8 bits are used, enumerates to a UInt16
        TWord = 0x02,       // Two-Byte (16-bit) Integer, or 16-bit flags. If more than 16 bits are used, this datatype enumerates to an UInt32
        TInt = 0x04,        // Four-Byte (32-bit) Flags
        TDWord = 0x08,      // Long four-Byte (32-bit) signed integer.
        POctet = 0x0C,      // Variable length binary response (20 byte max)
        PString = 0x10,     // Codepage defined text response
        PUnicode = 0x14,    // Unicode text response.
        /// <summary>
        /// 0xFF marks a field with no known type.
        /// </summary>
        None = 0xFF,        // Undefined field. If field exists in the payload except the header, please report.
    }
}
