using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Encoding;
using System.Text;

namespace Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode
{
    /// <summary>
    /// Конвертер Unicode кодировки
    /// </summary>
    public static class UnicodeConverter
    {
        /// <summary>
        /// Тип кодировки массива с данными
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataType GetArrayUnicodeFormat(this byte[] data)
        {
            // Arrays shorter than two bytes cannot hold a byte order mark, so they count as UTF-8.
            if (data.Length < 2)
            {
                return DataType.UTF8;
            }

            // FF FE is the UTF-16 little-endian byte order mark.
            if (data[0] == 0xFF && data[1] == 0xFE)
            {
                return DataType.UTF16LE;
            }

            // FE FF is the UTF-16 big-endian byte order mark. Any other start, a UTF-8 BOM
            // included, is treated as UTF-8.
            if (data[0] == 0xFE && data[1] == 0xFF)
            {
                return DataType.UTF16BE;
            }

            return DataType.UTF8;
        }

        /// <summary>
        /// Получить строку из массива byte[]
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ArrayToUnicode(this byte[] data)
        {
            // The detected byte order mark is still passed to GetString, so the returned string
            // can begin with U+FEFF.
            switch (data.GetArrayUnicodeFormat())
            {
                case DataType.UTF16LE:
                    return Encoding.Unicode.GetString(data);
                case DataType.UTF16BE:
                    return Encoding.BigEndianUnicode.GetString(data);
                case DataType.UTF8:
                default:
                    return Encoding.UTF8.GetString(data);
            }
        }

        /// <summary>
        /// Преобразовать в byte[]
        /// </summary>
        /// <param name="value"></param>
        /// <param name="inputEncoding"></param>
        /// <returns></returns>
        public static byte[] EncodingTypeToArray(string value, EncodingType inputEncoding)
        {
            switch (inputEncoding)
            {
                case EncodingType.Unicode:
                    return UnicodeToArray(value);
                case EncodingType.BigEndianUnicode:
                    return BigEndianUnicodeToArray(value);
                // Encoding.Default is the system ANSI code page on .NET Framework, so its output
                // depends on the machine's locale.
                case EncodingType.Default:
                    return DefaultToArray(value);
                // Any value not named here, UTF8 included, encodes as UTF-8.
                default:
                    return UTF8ToArray(value);
            }
        }

        /// <summary>
        /// Преобразовать в byte[]
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] UTF8ToArray(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Преобразовать в byte[]
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] DefaultToArray(string value)
        {
            return Encoding.Default.GetBytes(value);
        }

        /// <summary>
        /// Преобразовать в byte[]
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] BigEndianUnicodeToArray(string value)
        {
            return Encoding.BigEndianUnicode.GetBytes(value);
        }

        /// <summary>
        /// Преобразовать в byte[]
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] UnicodeToArray(string value)
        {
            return Encoding.Unicode.GetBytes(value);
        }

        /// <summary>
        /// Преобразовать строку из UTF8 в системную кодировку по умолчанию
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string UTF8ToDefault(string value)
        {
            // The UTF-8 bytes are read back as ANSI text. For non-ASCII characters this changes
            // the string and does not round-trip.
            byte[] bytes = UnicodeConverter.EncodingTypeToArray(value, EncodingType.UTF8);
            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Преобразовать строку из BigEndianUnicode в системную кодировку по умолчанию
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string BigEndianUnicodeToDefault(string value)
        {
            // The UTF-16BE bytes are decoded as ANSI, one character per byte, so the result is
            // roughly twice the length of the input.
            byte[] bytes = UnicodeConverter.EncodingTypeToArray(value, EncodingType.BigEndianUnicode);
            return Encoding.Default.GetString(bytes);
        }


        /// <summary>
        /// Преобразовать из указанной кодировки в системную кодировку по умолчанию
        /// </summary>
        /// <param name="value"></param>
        /// <param name="outputEncoding"></param>
        /// <returns></returns>
        public static string EncodingTypeToDefault(string value, EncodingType outputEncoding)
        {
            // Unicode and Default pass through unchanged, because only BigEndianUnicode and UTF8
            // are converted.
            switch (outputEncoding)
            {
                case EncodingType.BigEndianUnicode:
                    return BigEndianUnicodeToDefault(value);
                case EncodingType.UTF8:
                    return UTF8ToDefault(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Преобразовать из системной кодировки по умолчанию в UTF8
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DefaultToUTF8(string value)
        {
            // The ANSI bytes are decoded as UTF-8. Bytes above 0x7F that do not form valid UTF-8
            // become U+FFFD.
            byte[] bytes = UnicodeConverter.EncodingTypeToArray(value, EncodingType.Default);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Преобразовать из системной кодировки по умолчанию в BigEndianUnicode
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DefaultToBigEndianUnicode(string value)
        {
            // The ANSI bytes are paired into UTF-16BE characters. An odd byte count leaves a
            // trailing replacement character.
            byte[] bytes = UnicodeConverter.EncodingTypeToArray(value, EncodingType.Default);
            return Encoding.BigEndianUnicode.GetString(bytes);
        }

        /// <summary>
        /// Преобразовать из системной кодировки по умолчанию в необходимую выходную кодировку
        /// </summary>
        /// <param name="value"></param>
        /// <param name="inputEncoding"></param>
        /// <returns></returns>
        public static string DefaultToEncodingType(string value, EncodingType inputEncoding)
        {
            // This mirrors EncodingTypeToDefault: Unicode and Default return the input unchanged.
            switch (inputEncoding)
            {
                case EncodingType.BigEndianUnicode:
                    return DefaultToBigEndianUnicode(value);
                case EncodingType.UTF8:
                    return DefaultToUTF8(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Преобразование из строки применительно к кодировке видеосистемы (Bws, BwsCx)
        /// </summary>
        /// <param name="encodingType"></param>
        /// <returns></returns>
        public static EncodingType ParseEncodingType(string encodingType)
        {
            // The match is case-sensitive. Unrecognised names and null all default to UTF8.
            switch (encodingType)
            {
                case "UTF-16":
                case "UTF-16LE":
                case "unicode":
                    return EncodingType.Unicode;
                case "UTF-16BE":
                case "bigendianunicode":
                    return EncodingType.BigEndianUnicode;
                case "UTF-8":
                case "utf8":
                default:
                    return EncodingType.UTF8;
            }
        }
    }
}
