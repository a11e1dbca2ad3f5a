using System.Text;

namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Encoding
{
    /// <summary>
    /// Encoding codepage enumerator. 
    /// </summary>
    public enum EncodingType
    {
        /// <summary>
        /// Specifies an UTF-16 encoding using the little endian byte order.
        /// </summary>
        Unicode,

        /// <summary>
        /// Specifies an UTF-16 encoding using the big endian byte order.
        /// </summary>
        BigEndianUnicode,

        /// <summary>
        /// Specifies an UTF-8 encoding or code page.
        /// </summary>
        UTF8,

        /// <summary>
        /// Specifies ASCII encoding or code page.
        /// </summary>
        Default,

        ASCII
    }
}
