namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data
{
    /// <summary>
    /// Enumerator that represents a list with the program-supported data types.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown,

        /// Boolean, a data type that can be only represented as YES/NO, TRUE/FALSE alternatives.
        /// </summary>
        Bool,

        /// Unsigned 8-bit data.
        /// </summary>
        Byte,

        /// Signed 8-bit data.
        /// </summary>
        SByte,

        /// Unsigned 16-bit data.
        /// </summary>
        Char,

        /// 128-bit fixed-point data.
        /// </summary>
        Decimal,

        /// Multiple precision floating-point data.
        /// </summary>
        Double,

        /// Single precision floating-point data.
        /// </summary>
        Float,

        /// Signed 8-bit data.
        /// </summary>
        Int8,

        /// Unsigned 8-bit data.
        /// </summary>
        UInt8,

        /// Signed 16-bit data.
        /// </summary>
        Int16,

        /// Unsigned 16-bit data.
        /// </summary>
        UInt16,

        /// Signed 32-bit data.
        /// </summary>
        Int32,

        /// Alias of int32, recommended for use when porting from UNIX systems (typically used as unary index operator).
        /// </summary>
        Integer = Int32,

        /// Unsigned 32-bit data.
        /// </summary>
        UInt32,

        /// Unsigned 32-bit data with Deg32Unit.
        /// </summary>
        Deg32,

        /// Signed 64-bit data.
        /// </summary>
        Int64,

        /// Unsigned 64-bit data.
        /// </summary>
        UInt64,

        /// Native object derived class.
        /// </summary>
        Object,

        /// Native string class.
        /// </summary>
        String,

        /// Ascii codepage variable string class.
        /// </summary>
        Ascii,

        /// UTF8 codepage variable string class.
        /// </summary>
        UTF8,

        /// Utf16 big endian variable string class.
        /// </summary>
        UTF16BE,

        /// Unicode string class.
        /// </summary>
        UTF16LE,
        /// <summary>
        /// Unicode is the same value as UTF16LE, so DateTime that follows takes the next number
        /// after it.
        /// </summary>
        Unicode = UTF16LE,

        /// <summary>
        /// Native datetime class.
        /// </summary>
        DateTime,

        /// <summary>
        /// Native IP Address (v4) class.
        /// </summary>
        IpAddress,

        /// <summary>
        /// RGB color space value representation as an array of 3.
        /// </summary>
        RGB,

        /// <summary>
        /// Custom object, abstract class, needs further inheritance.
        /// </summary>
        Parser,

        /// <summary>
        /// User-defined data type.  A custom serializer might be needed when exchanging such elements.
        /// </summary>
        Custom,

        ListOfUInt8Values,

        // The same types under the names the callers use
        Boolean = Bool,
        BOOL = Bool,
        SINT8 = Int8,
        UINT8 = UInt8,
        SINT16 = Int16,
        UINT16 = UInt16,
        UWORD = UInt16,
        SINT32 = Int32,
        UINT32 = UInt32,
        U32 = UInt32,
        RCPP_UINT32 = UInt32,
        DEG32 = Deg32,
        UINT64 = UInt64,
        STR = String,
        STRING = String,
        PString = String,
        ASCII = String,
        StringUTF8 = UTF8,
        UnicodeString = UTF16BE,
        STRUNICODE = Unicode,
        IPADDRESS = IpAddress,
        KeyValueArrayParser = Parser,
    }
}
