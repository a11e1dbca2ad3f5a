/*
 * Carries one RCPP request and its answer as XML under the root element rcp, and runs that request
 * against a device. DoCgiRcppRequest reads the query fields, turns the payload text into bytes for
 * the data type and packs command, type and direction into one number. It then awaits the device
 * call and decodes the reply into an RcppResult, whose setters mirror the text into HexValue and
 * DecimalValue. ToString serializes the finished response, and GetContentAsBytes goes back from
 * the result text to raw bytes, with numbers most significant byte first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Array;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Threading.Tasks;
namespace Britetec.VidosLite.ConfigManager.Utility
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Text;
    using System.IO;
    using System.Collections.Generic;

    [XmlRoot("rcp")]
    public sealed class RcppCgiResponse
    {
        /// <summary>
        /// Each name here needs its mirror entry in DataTypesReverse so that a type survives the
        /// trip from enum to name and back; DoCgiRcppRequest reads only the reverse table.
        /// </summary>
        internal static readonly Dictionary<RcppDataType, string> DataTypes = new Dictionary<RcppDataType, string>
        {
            { RcppDataType.Flag, "F_FLAG" },
            { RcppDataType.TOctet, "T_OCTET" },
            { RcppDataType.TWord, "T_WORD" },
            { RcppDataType.TInt, "T_INT" },
            { RcppDataType.TDWord, "T_DWORD" },
            { RcppDataType.POctet, "P_OCTET" },
            { RcppDataType.PString, "P_STRING" },
            { RcppDataType.PUnicode, "P_UNICODE" },
        };

        internal static readonly Dictionary<string, RcppDataType> DataTypesReverse = new Dictionary<string, RcppDataType>
        {
            { "F_FLAG", RcppDataType.Flag },
            { "T_OCTET", RcppDataType.TOctet },
            { "T_WORD", RcppDataType.TWord },
            { "T_INT", RcppDataType.TInt },
            { "T_DWORD", RcppDataType.TDWord },
            { "P_OCTET", RcppDataType.POctet },
            { "P_STRING", RcppDataType.PString },
            { "P_UNICODE", RcppDataType.PUnicode },
        };

        /// <summary>
        /// The element names match the query parameter names that DoCgiRcppRequest reads, such as
        /// idstring and sessionid.
        /// </summary>
        [XmlElement("command")]
        public Command Command { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("direction")]
        public string Direction { get; set; }

        [XmlElement("num")]
        public int Num { get; set; }

        [XmlElement("idstring")]
        public string IdString { get; set; }

        [XmlElement("payload")]
        public string Payload { get; set; }

        [XmlElement("sessionid")]
        public string SessionId { get; set; }

        [XmlElement("auth")]
        public int Auth { get; set; }

        [XmlElement("protocol")]
        public string Protocol { get; set; }

        [XmlElement("result")]
        public RcppResult Result { get; set; }

        public RcppCgiResponse() { }

        public RcppCgiResponse(Command command, string type, string direction, int num, RcppResult result,
            string idString = null, string payload = null, string sessionId = null, int auth = 0,
            string protocol = null)
        {
            Command = command;
            Type = type;
            Direction = direction;
            Num = num;
            Result = result;
            IdString = idString;
            Payload = payload;
            SessionId = sessionId;
            Auth = auth;
            Protocol = protocol;
        }

        /// <summary>
        /// Serializes this object with XmlSerializer to tab-indented XML without a declaration; any
        /// failure is returned as an error element string instead of thrown.
        /// </summary>
        public override string ToString()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(RcppCgiResponse));
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd xmlns attributes to the rcp element.
                ns.Add(string.Empty, string.Empty);

                using (var writer = new StringWriter())
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8, // Explicit UTF-8
                    NamespaceHandling = NamespaceHandling.OmitDuplicates
                }))
                {
                    serializer.Serialize(xmlWriter, this, ns);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                return $"<error>Failed to serialize RcppCgiResponse: {ex.Message}</error>";
            }
        }

        /// <summary>
        /// Accepts hex pairs with optional spaces, dashes and line feeds, so "0A-FF 10" becomes
        /// "0AFF10" and then {0x0A, 0xFF, 0x10}; an odd digit count throws FormatException, and a
        /// non-hex pair throws from Convert.ToByte.
        /// </summary>
        private static byte[] ParseHexStringToByteArray(string hexString)
        {
            hexString = hexString.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("\n",string.Empty);
            if (hexString.Length % 2 != 0)
                throw new FormatException("Invalid hex string length.");

            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// Picks the conversion by the Type text, not by RcppDataType. A non-empty Error throws
        /// before any conversion, and an unknown Type throws NotSupportedException.
        /// </summary>
        public byte[] GetContentAsBytes()
        {
            if (!string.IsNullOrEmpty(Result.Error))
                throw new InvalidOperationException($"RCPP Error: {Result.Error}");

            switch (Type)
            {
                case "F_FLAG":
                    // The numeric cases cast DecimalValue, and decimal conversions are always
                    // checked, so 300 for a T_OCTET throws OverflowException; fractions are
                    // truncated toward zero.
                    return new[] { (byte)Result.DecimalValue };

                case "T_OCTET":
                    return new[] { (byte)Result.DecimalValue };

                case "T_WORD":
                    // AdjustByteOrder puts the most significant byte first: 258 gives
                    // BitConverter's {0x02, 0x01} on a little-endian machine, which is reversed to
                    // {0x01, 0x02}.
                    return AdjustByteOrder(BitConverter.GetBytes((ushort)Result.DecimalValue));

                case "T_INT":
                    return AdjustByteOrder(BitConverter.GetBytes((int)Result.DecimalValue));

                case "T_DWORD":
                    return AdjustByteOrder(BitConverter.GetBytes((uint)Result.DecimalValue));

                // The three P_ cases read StringContent, and a null string gives an empty array.
                // P_STRING turns non-ASCII characters into '?' through Encoding.ASCII, and
                // P_UNICODE writes UTF-16 little-endian, two bytes per char.
                case "P_OCTET":
                    return Result.StringContent != null 
                        ? ParseHexStringToByteArray(Result.StringContent) 
                        : new byte[0];

                case "P_STRING":
                    return Result.StringContent != null 
                        ? Encoding.ASCII.GetBytes(Result.StringContent) 
                        : new byte[0];

                case "P_UNICODE":
                    return Result.StringContent != null 
                        ? Encoding.Unicode.GetBytes(Result.StringContent) 
                        : new byte[0];

                default:
                    throw new NotSupportedException($"Type '{Type}' is not supported.");
            }
        }

        /// <summary>
        /// Reverses in place only on little-endian hosts, so the result is big-endian on any host;
        /// the array passed in is itself changed and returned.
        /// </summary>
        private static byte[] AdjustByteOrder(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }

    /// <summary>
    /// Holds the command number both as lowercase hex text and as decimal; DoCgiRcppRequest fills
    /// both from one value, such as 2573 and "0x0a0d".
    /// </summary>
    public sealed class Command
    {
        [XmlElement("hex")]
        public string Hex { get; set; }

        [XmlElement("dec")]
        public uint Dec { get; set; }

        public Command() { }
    }

    
    /// <summary>
    /// Holds the reply fields. The hex and dec setters keep typed copies in HexValue and
    /// DecimalValue, which the serializer skips, so a deserialized result gets its numbers through
    /// these setters.
    /// </summary>
    public sealed class RcppResult
    {
        private string m_decimalContent;
        private string m_hexContent;

        [XmlElement("err")]
        public string Error { get; set; }

        [XmlElement("len")]
        public string Length { get; set; }

        [XmlElement("str")]
        public string StringContent { get; set; }

        [XmlElement("hex")]
        public string HexContent
        {
            get { return m_hexContent; }
            set
            {
                m_hexContent = value;
                if (!string.IsNullOrEmpty(value))
                {
                    int hexValue;
                    // NumberStyles.HexNumber takes bare hex digits and reads eight of them as a
                    // bit pattern, so "1F" gives 31 and "FFFFFFFF" gives -1. Text that does not
                    // parse, or an empty or null value, sets HexValue to null.
                    if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out hexValue))
                    {
                        HexValue = hexValue;
                    }
                    else
                    {
                        HexValue = null;
                    }
                }
                else
                {
                    HexValue = null;
                }
            }
        }

        [XmlIgnore]
        public int? HexValue { get; private set; }

        [XmlElement("dec")]
        public string DecimalContent
        {
            get { return m_decimalContent; }
            set
            {
                m_decimalContent = value;
                decimal decimalValue;
                // Unlike HexContent, text that does not parse leaves DecimalValue at its previous
                // value, which is 0 for a new object, instead of clearing it; parsing follows the
                // current culture.
                if (decimal.TryParse(value, out decimalValue))
                {
                    DecimalValue = decimalValue;
                }
            }
        }

        [XmlIgnore]
        public decimal DecimalValue { get; private set; }

        // Parameterless constructor for serialization
        public RcppResult() { }
    }

    public static class RcppCgiExtensions
    {
        /// <summary>
        /// Empty or null input yields 0, and an optional 0x or 0X prefix is dropped, so "0x0A0D"
        /// gives 2573; more than four significant hex digits overflow ushort and Convert throws.
        /// </summary>
        static ushort ParseHexToUInt16(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return 0;

            // Remove any leading "0x" if present.
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);

            return Convert.ToUInt16(hex, 16);
        }

        /// <summary>
        /// Runs one device request described by CGI-style parameters and reports it as an
        /// RcppCgiResponse. Errors while parsing num, the type, the payload or the command happen
        /// before the try block and reach the caller as exceptions. Errors in the device call or in
        /// decoding its reply become a result with Error 0xFF.
        /// </summary>
        public static async Task<RcppCgiResponse> DoCgiRcppRequest(
            this RcppDevice dev,
            NameValueCollection request)
        {
            // --- 1) Extract parameters from the query string ---

            var command = request["command"];      // e.g. "0x0000"
            var dataType = request["type"];        // e.g. "T_WORD", "T_INT", "P_OCTET", etc.
            var direction = request["direction"];   // e.g. "READ" or "WRITE"
            // A missing num counts as 0, but text that is not an integer throws FormatException
            // here.
            var num = int.Parse(request["num"] ?? "0");  // e.g. "0"
            var idString = request["idstring"] ?? "";
            var payload = request["payload"] ?? "";
            var sessionId = request["sessionid"] ?? "0x00000000";

            RcppDataType dt;
            // An unknown type name leaves dt at default(RcppDataType), yet the response still
            // carries the original type text.
            RcppCgiResponse.DataTypesReverse.TryGetValue(dataType, out dt);

            // --- 2) Convert the payload into the bytes to send ---
            MemoryStream payloadStream = null;

            if (!string.IsNullOrEmpty(payload))
            {
                // The "0x" prefix is removed for every type; numeric types given with it are then
                // parsed in base 16.
                var fromBase = 10;
                if (payload.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    // Because payload itself is reassigned, the payload echoed in the response
                    // lacks the 0x prefix, and for P_OCTET its spaces as well.
                    payload = payload.Substring(2);
                    fromBase = 16;
                }
                byte[] payloadData = null;

                switch (dt)
                {
                    case RcppDataType.Flag:
                    case RcppDataType.TOctet:
                        // single byte
                        payloadData = new byte[1];
                        // Single-byte values are given in decimal or with a hex prefix, so "255" is
                        // allowed and "256" throws.
                        payloadData[0] = Convert.ToByte(payload, fromBase: fromBase);  
                        break;

                    case RcppDataType.TWord:
                        // Word and double-word text is converted by GuardedConvert in the detected
                        // base, then laid out as bytes in ByteOrder.HiLoByte order by
                        // ArrayConverters.
                        payloadData = ArrayConverters.ToUInt16Arr(GuardedConvert.ToUInt16(payload, fromBase), ByteOrder.HiLoByte);
                        break;

                    case RcppDataType.TDWord:
                        payloadData = ArrayConverters.ToUInt32Arr(GuardedConvert.ToUInt32(payload, fromBase), ByteOrder.HiLoByte);
                        break;

                    case RcppDataType.TInt:
                        // For T_INT a hex payload goes through Convert.ToInt32, which reads eight
                        // digits as a bit pattern, so "0xFFFFFFFF" becomes -1; decimal text goes
                        // through GuardedConvert without a base.
                        payloadData = ArrayConverters.ToInt32Arr(fromBase == 16 ? Convert.ToInt32(payload, 16) : GuardedConvert.ToInt32(payload), ByteOrder.HiLoByte);
                        break;

                    case RcppDataType.POctet:
                        // Spaces are removed first, so "0A 0B" and "0A0B" give StringToByteArray
                        // the same input.
                        payload = payload.Replace(" ", "");
                        payloadData = ArrayConverters.StringToByteArray(payload);
                        break;

                    default:
                        payloadData = ArrayConverters.FromString(payload, payload.Length);
                        break;
                }



                // An empty or missing payload skips this block, so payloadStream stays null for
                // the device call.
                payloadStream = new MemoryStream(payloadData);
                payloadStream.Position = 0;
            }

            // The command is parsed outside the try block; holding the 16-bit value in a uint lets
            // it shift into the upper half below.
            uint commandUint = ParseHexToUInt16(command);
            // Anything other than WRITE, in any letter case, is sent as a read; a null direction
            // is a read as well.
            var rw = string.Equals(direction, "WRITE", StringComparison.OrdinalIgnoreCase) ? (byte)0x31 : (byte)0x30; // '1': write, '0':read 

            // Packs the request into one number: the command in bits 16 to 31, the data type's
            // enum value in bits 8 to 15 and the direction character in bits 0 to 7. Writing
            // command 0x0A0D therefore gives 0x0A0Dtt31, where tt is the type value.
            uint numArg = (((commandUint << 16) | ((uint)dt << 8)) | rw);

            // --- 3) Invoke asynchronous method ---
            // Any failure of the request is returned as an error in the XML.

            RcppResult result = null;
            // The early returns below run inside this try as well, so a failure while decoding a
            // string reply also ends in the catch. The catch discards the exception details and
            // fills Error 0xFF, length 0 and zero values.
            try
            {
                var responseData = await dev.DoRcppRequest(
                    numArg,   // The combined command, data type and direction
                    num, // e.g. item # in the device
                    payloadStream   // The data to write, if any
                );

                result = new RcppResult{ };
                // String and octet replies return early and never set HexContent or
                // DecimalContent. Decoded text passes through SanitizeForXml so that ToString does
                // not fall into its error path over characters XML cannot hold.
                if (dt == RcppDataType.PString)
                {
                    result.StringContent = SanitizeForXml(Encoding.UTF8.GetString(responseData));
                    return new RcppCgiResponse(new Command { Dec = commandUint, Hex = $"0x{commandUint:X4}".ToLower() }
                        , dataType, direction, num, result
                        , idString, payload, sessionId, dev.Client.getPrivilegeLevel(), "TCP");
                }
                else if (dt == RcppDataType.PUnicode)
                {
                    result.StringContent = SanitizeForXml(Encoding.Unicode.GetString(responseData));
                    return new RcppCgiResponse(new Command { Dec = commandUint, Hex = $"0x{commandUint:X4}".ToLower() }
                        , dataType, direction, num, result
                        , idString, payload, sessionId, dev.Client.getPrivilegeLevel(), "TCP");
                }
                else if (dt == RcppDataType.POctet)
                {
                    // Octet replies record their byte count in Length and their bytes as text from
                    // ToBinAscii.
                    result.Length = responseData.Length.ToString();
                    result.StringContent = responseData.ToBinAscii(true);
                    return new RcppCgiResponse(new Command { Dec = commandUint, Hex = $"0x{commandUint:X4}".ToLower() }
                        , dataType, direction, num, result
                        , idString, payload, sessionId, dev.Client.getPrivilegeLevel(), "TCP");
                }

                switch (dt)
                {
                    case RcppDataType.Flag:
                    case RcppDataType.TOctet:
                        // An empty reply throws here and ends in the 0xFF error result; a reply
                        // starting with 10 gives HexContent "0x0A" and DecimalContent "10".
                        byte bVal = responseData[0];
                        result.HexContent = $"0x{bVal:X2}";     
                        result.DecimalContent = bVal.ToString();
                        break;

                    case RcppDataType.TWord:
                        ushort uVal = responseData.ToUInt16(0);
                        result.HexContent = $"0x{uVal:X4}";
                        result.DecimalContent = uVal.ToString();
                        break;

                    case RcppDataType.TInt:
                        int iVal = responseData.ToInt32(0);
                        // X8 prints the two's-complement bits, so -1 gives "0xFFFFFFFF" while
                        // DecimalContent keeps "-1".
                        result.HexContent = $"0x{iVal:X8}";
                        result.DecimalContent = iVal.ToString();
                        break;

                    case RcppDataType.TDWord:
                        uint udVal = responseData.ToUInt32(0);
                        result.HexContent = $"0x{udVal:X8}";
                        result.DecimalContent = udVal.ToString();
                        break;

                    default:
                        // Types without a numeric case report hex 0x00 and decimal 0.
                        result.HexContent = "0x00";
                        result.DecimalContent = "0";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Provide the error back to the XML:
                result = new RcppResult
                {
                    Error = "0xFF",
                    Length = "0",
                    StringContent = "",
                    HexContent = "0x00",
                    DecimalContent = "0"
                };
            }

            // --- 4) Build the final RcppCgiResponse object from whatever we have. ---
            return new RcppCgiResponse(
                new Command
                {
                    Dec = commandUint,
                    Hex = $"0x{commandUint:X4}".ToLower()
                },

                dataType,
                direction,
                num,
                result,
                idString,
                payload,
                sessionId,
                dev.Client.getPrivilegeLevel(),
                "TCP"
            );
        }

        /// <summary>
        /// Keeps tab, line feed, carriage return and the ranges 0x20 to 0xD7FF and 0xE000 to
        /// 0xFFFD, checked per UTF-16 char. Surrogate halves fall outside both ranges, so
        /// characters beyond U+FFFF are removed, and null input stays null.
        /// </summary>
        private static string SanitizeForXml(string input)
        {
            if (input == null) return null;

            // Remove any characters not allowed in XML 1.0 (0x20 to 0xD7FF, and specific allowed ranges)
            return new string(input
                .Where(c => c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD))
                .ToArray());
        }
    }

}
