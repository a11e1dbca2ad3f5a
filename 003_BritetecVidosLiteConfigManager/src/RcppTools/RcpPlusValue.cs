/*
 * Caches the values of one opcode per number descriptor, and converts between opcodes, "rcpp:"
 * command strings and byte arrays. An opcode carries its tag code in the upper 16 bits and its
 * data type in bits 8 to 15. Reading a missing slot returns null or a zero-like default and asks
 * the owning device, through OnValueMissingInCache, for that slot's command; the value is stored
 * later with SetValue. The static helpers build command strings from the prefix, the opcode text,
 * 'n' and a decimal number, and parse them back by fixed positions. RcpPlusValueStatus counts
 * received and transmitted events and their errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;


using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;

using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RcpPlusValue
    {
        /// <summary>Tag codes (the upper half of the opcode) of the values that are looked up by tag.</summary>
        public enum RcppTagCodeEnum : ushort
        {
            CAM_ETH1_LINK_STATUS = (ushort)((uint)OpCode.CAM_ETH1_LINK_STATUS >> 16),
            CAM_WLAN_OPERATING_MODE = (ushort)((uint)OpCode.CAM_WLAN_OPERATING_MODE >> 16),
            CAM_WLAN_REGION_CODE = (ushort)((uint)OpCode.CAM_WLAN_REGION_CODE >> 16),
            CAM_WLAN_SSID = (ushort)((uint)OpCode.CAM_WLAN_SSID >> 16),
            CAM_WLAN_WPA_PSK = (ushort)((uint)OpCode.CAM_WLAN_WPA_PSK >> 16),
            CAM_WLAN_RX_RAMP_CONTROL_CTRL_INFO = (ushort)((uint)OpCode.CTRL_CAM_WLAN_RX_RAMP_CONTROL_CTRL_REQ >> 16),
        }

        static string s_rcppProt = "rcpp:";
        static char s_rcppN = 'n';
        /// <summary>
        /// Numbers up to this bound use the precomputed strings in s_numDescs; larger numbers are
        /// formatted on each cache miss.
        /// </summary>
        static uint s_maxDesc = 64;
        static string[] s_numDescs = InitNumDesc();
        /// <summary>
        /// Keyed by the opcode in the upper 32 bits and the number in the lower bits, so each pair
        /// maps to one built command string.
        /// </summary>
        static ConcurrentDictionary<ulong, string> CmdCache = new ConcurrentDictionary<ulong, string>();

        private OpCode m_opCode;

        /// <summary>
        /// Values indexed by number descriptor. The array starts with one slot and grows in
        /// SetValue; a null slot means not loaded.
        /// </summary>
        private object[] m_values = new object[1];
        private RcppDevice m_device;

        public ushort TagCode
        {
            get { return (ushort)(((uint)m_opCode) >> 16); }
        }

        public uint opCode
        {
            get { return (uint)m_opCode; }
        }

        public RcppDataType DataType
        {
            // Bits 8 to 15 of the opcode, cast straight to RcppDataType; GetRcppDataType maps the
            // same bits through an explicit table instead.
            get { return (RcppDataType)(((int)((uint)m_opCode >> 8) & 0xff)); }
        }

        public IEnumerable<object> Values
        {
            get { return m_values; }
        }

        /// <summary>
        /// The low four bits of the opcode are cleared, so variants that differ only there share
        /// one value object. With a device, the command for number 0 is requested at once.
        /// </summary>
        public RcpPlusValue(OpCode opCode, RcppDevice device)
        {
            m_opCode = opCode & (OpCode)0xFFFFFFF0;
            m_device = device;

            // If rcpp device, read all
            if (m_device != null)
            {
                m_device.OnValueMissingInCache(RcpPlusValue.GetCmd(m_opCode, 0));
            }
        }

        public bool TryGetValue(ushort numDescr, out object value)
        {
            value = GetValue(numDescr);
            return value != null;
        }

        /// <summary>
        /// Returns the stored slot, or null when the index lies beyond the array or the slot is
        /// empty. In that case the device, if any, is asked for the command of that slot, and the
        /// caller still gets null now.
        /// </summary>
        public object GetValue(ushort numDescr)
        {
            object result = null;

            if (m_values.Length > numDescr)
            {
                result = m_values[numDescr];
            }

            // Om inte laddat, läs från device
            if (result != null)
            {
                return result;
            }

            // Om rcpp-device, läs och cacha
            if (m_device != null)
            {
                m_device.OnValueMissingInCache(RcpPlusValue.GetCmd(m_opCode, numDescr));
            }

            return null;
        }

        /// <summary>
        /// Typed getters return 0, false or "" when GetValue returns null, so a zero can also mean
        /// not yet loaded. GetByte and GetBool cast directly and need the stored object to be of
        /// exactly that type.
        /// </summary>
        public byte GetByte(ushort numDescr)
        {
            object o = GetValue(numDescr);
            return (o != null) ? (byte)o : (byte)0;
        }

        public ushort GetUInt16(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);
            return (o != null) ? Convert.ToUInt16(o) : (ushort)0;
        }

        public int GetInt(ushort numDescr)
        {
            object o = GetValue(numDescr);
            return (o != null) ? Convert.ToInt32(o) : 0;
        }

        public uint GetUInt32(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);
            return (o != null) ? Convert.ToUInt32(o) : (uint)0;
        }

        public string GetString(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);

            if (o != null)
            {
                string tmp;
                // Byte arrays become uppercase hex with two digits per byte: {0x0A, 0xFF} gives
                // "0AFF".
                if (o.GetType() == typeof(byte[]))
                {
                    tmp = "";
                    byte[] t = (byte[])o;
                    if (t == null) return "";
                    for (int i = 0; i < t.Length; i++) tmp += string.Format("{0:X2}", t[i]);
                    return tmp;

                }
                else
                    return o.ToString();
            }
            return "";
        }

        public bool GetBool(ushort numDescr)
        {
            object o = GetValue(numDescr);
            return (o != null && (bool)o);
        }

        public byte[] GetByteArray(ushort numDescr = 0)
        {
            object o = GetValue(numDescr);
            // Uses the data type bits of this value's opcode to encode the stored object.
            return (o != null) ? GetValueAsByteArray(o, DataType) : null;
        }

        /// <summary>
        /// Grows the array to exactly numDescr + 1 slots and keeps the old entries: with one slot,
        /// SetValue(5, v) makes six slots and fills the last one.
        /// </summary>
        public void SetValue(ushort numDescr, object val)
        {
            if (numDescr >= m_values.Length)
            {
                object[] t = new object[numDescr + 1];
                m_values.CopyTo(t, 0);
                m_values = t;
            }
            m_values[numDescr] = val;
        }

        public void Remove(ushort numDescr)
        {
            if (m_values.Length > numDescr)
            {
                m_values[numDescr] = null;
            }
        }

        private static string[] InitNumDesc()
        {
            string[] tmp = new string[s_maxDesc + 1];
            for (uint i = 0; i <= s_maxDesc; i++)
            {
                tmp[i] = i.ToString();
            }
            return tmp;
        }

        public bool IsNumDescrSet(ushort numDescr)
        {
            // Reads the array field once, so the length check and the index use the same array
            // even if SetValue replaces it meanwhile.
            object[] tmp = m_values;
            return tmp.Length > numDescr && tmp[numDescr] != null;
        }



        public static string GetCmd(OpCode opCode, ushort numDescr)
        {
            return GetCmd((uint)opCode, numDescr);
        }

        /// <summary>
        /// Returns the command string for an opcode and number, building it once and reusing it
        /// from CmdCache afterwards. Example: opcode 0x12340C00 with number 3 gives the key
        /// 0x12340C0000000003. If two threads miss at the same time, both build the same text and
        /// TryAdd keeps one of them.
        /// </summary>
        public static string GetCmd(uint opCode, ushort numDescr)
        {
            ulong cacheIndex = ((ulong)opCode << 32) | numDescr;
            string resultString = null;
            if (!CmdCache.TryGetValue(cacheIndex, out resultString))
            {
                resultString = s_rcppProt + ConvertArray.ToBinAscii(opCode) + s_rcppN + ((numDescr > s_maxDesc) ? numDescr.ToString() : s_numDescs[numDescr]);
                CmdCache.TryAdd(cacheIndex, resultString);
            }
            return resultString;
        }

        public static ushort GetRcppTagCode(OpCode opCode)
        {
            return (ushort)(((uint)opCode & 0xFFFF0000) >> 16);
        }

        public static ushort GetRcppTagCode(uint opCode)
        {
            return (ushort)((opCode & 0xFFFF0000) >> 16);
        }

        /// <summary>
        /// Reads four hex characters starting at index 5, which is the upper half of the opcode
        /// after the five-character prefix, and so gives the tag code.
        /// </summary>
        public static ushort GetRcppTagCode(string opCodeString)
        {
            return (ushort)Britetec.VidosLite.ConfigManager.Utility.Ut.ParseAsciiHex(opCodeString, 5, 4);
        }

        /// <summary>
        /// Reads all eight opcode hex characters after the prefix.
        /// </summary>
        public static OpCode GetOpCode(string opCodeString)
        {
            uint id = Ut.ParseAsciiHex(opCodeString, 5, 8);
            return (OpCode)id;
        }

        /// <summary>
        /// Maps bits 8 to 15 of the opcode to a data type; any value not listed, such as 0x03,
        /// gives None.
        /// </summary>
        public static RcppDataType GetRcppDataType(OpCode opCode)
        {
            RcppDataType res = RcppDataType.None;
            switch (((uint)opCode & 0xFF00) >> 8)
            {
                case 0x00:
                    res = RcppDataType.Flag;
                    break;
                case 0x01:
                    res = RcppDataType.TOctet;
                    break;
                case 0x02:
                    res = RcppDataType.TWord;
                    break;
                case 0x04:
                    res = RcppDataType.TInt;
                    break;
                case 0x08:
                    res = RcppDataType.TDWord;
                    break;
                case 0x0c:
                    res = RcppDataType.POctet;
                    break;
                case 0x10:
                    res = RcppDataType.PString;
                    break;
                case 0x14:
                    res = RcppDataType.PUnicode;
                    break;
                default:
                    res = RcppDataType.None;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Parses the decimal number from index 14 to the end of the string. A short string or any
        /// non-numeric text, including a trailing parameter, yields 0.
        /// </summary>
        public static ushort GetRcppNumDescr(string opCodeString)
        {
            try { return Convert.ToUInt16(opCodeString.Substring(14)); }
            catch { }
            return 0;
        }

        /// <summary>
        /// Expects eight hex digits of opcode at index 5, after the prefix, and the number from
        /// index 14, after the separator. Any exception from parsing is logged and reported as
        /// false; the ref arguments keep whatever was set before the failure.
        /// </summary>
        public static bool ParseControlId(string id, ref uint opCode, ref ushort numDescr)
        {
            try
            {
                opCode = Ut.ParseAsciiHex(id, 5, 8);
                numDescr = (ushort)Ut.ParseInt(id, 14);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "RcpPlusValue.ParseControlId: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like the overload above, except that if the character where the number ended is 'p',
        /// everything after it is returned as parameters; otherwise parameters stays null. Example:
        /// "2" followed by "p00ff" gives 2 and "00ff".
        /// </summary>
        public static bool ParseControlId(string id, ref uint opCode, ref ushort numDescr, out string parameters)
        {
            parameters = null;

            try
            {
                opCode = Ut.ParseAsciiHex(id, 5, 8);
                int endNumDesc = 0;
                numDescr = (ushort)Ut.ParseInt(id, 14, out endNumDesc);
                if (endNumDesc < id.Length && id[endNumDesc] == 'p')
                {
                    parameters = id.Substring(endNumDesc + 1);
                }
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingType.Error, "RcpPlusValue.ParseControlId: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Encodes a value for the given data type. Multi-byte integers are written most
        /// significant byte first: TWord 0x1234 gives {0x12, 0x34}, and TInt -1 gives four 0xFF
        /// bytes. Null input and data types without a case give null.
        /// </summary>
        public static byte[] GetValueAsByteArray(object o, RcppDataType dataType)
        {
            byte[] t = null;
            if (o == null) return t;
            switch (dataType)
            {
                case RcppDataType.Flag:

                    if (o.GetType() != typeof(bool)) o = Convert.ToBoolean(o);
                    t = new byte[1];
                    if ((bool)o) t[0] = 0x1; else t[0] = 0x0;

                    break;

                case RcppDataType.TOctet:

                    if (o.GetType() != typeof(byte)) o = Convert.ToByte(o);
                    t = new byte[1];
                    t[0] = (byte)o;

                    break;

                case RcppDataType.TWord:

                    if (o.GetType() != typeof(UInt16)) o = Convert.ToUInt16(o);
                    t = new byte[2];
                    UInt16 ui2 = Convert.ToUInt16(o);
                    t[0] = (byte)((ui2 & 0xff00) >> 8);
                    t[1] = (byte)((ui2 & 0xff));

                    break;

                case RcppDataType.TInt:

                    if (o.GetType() != typeof(Int32)) o = Convert.ToInt32(o);
                    t = new byte[4];
                    int i = Convert.ToInt32(o);
                    t[0] = (byte)((i & 0xff000000) >> 24);
                    t[1] = (byte)((i & 0xff0000) >> 16);
                    t[2] = (byte)((i & 0xff00) >> 8);
                    t[3] = (byte)((i & 0xff));

                    break;

                case RcppDataType.TDWord:

                    if (o.GetType() == typeof(UInt32)) o = Convert.ToUInt32(o);
                    t = new byte[4];
                    uint ui = Convert.ToUInt32(o);
                    t[0] = (byte)((ui & 0xff000000) >> 24);
                    t[1] = (byte)((ui & 0xff0000) >> 16);
                    t[2] = (byte)((ui & 0xff00) >> 8);
                    t[3] = (byte)((ui & 0xff));

                    break;

                case RcppDataType.POctet:
                    // A string goes through ConvertArray.FromString with true as the second
                    // argument, unlike the PString case; anything else must already be a byte
                    // array.
                    if (o.GetType() == typeof(string)) t = ConvertArray.FromString(o.ToString(), true);
                    else t = (byte[])o;
                    break;

                case RcppDataType.PString:
                    t = ConvertArray.FromString(o.ToString(), false);
                    break;

                case RcppDataType.PUnicode:
                    t = ConvertArray.FromUnicodeString(o.ToString(), false);
                    break;

            }
            return t;
        }

        /// <summary>
        /// Character 12 is the last opcode hex digit, and a '0' there counts as a read. Strings
        /// shorter than 13 characters are never reads.
        /// </summary>
        public static bool IsReadOperation(string cmd)
        {
            if (cmd.Length < 13) return false;
            return cmd[12] == '0';
        }

    }

    /// <summary>
    /// Counts events for one opcode; AppendEvent increments the matching counter and ignores any
    /// other event value.
    /// </summary>
    public class RcpPlusValueStatus
    {
        private OpCode m_opCode;
        private int m_received;
        private int m_transmitted;
        private int m_receiveError;
        private int m_transmitError;

        private string m_errorMessage;

        public OpCode OpCode { get { return m_opCode; } set { m_opCode = value; } }
        public int Received { get { return m_received; } set { m_received = value; } }
        public int Transmitted { get { return m_transmitted; } set { m_transmitted = value; } }
        public int ReceiveError { get { return m_receiveError; } set { m_receiveError = value; } }
        public int TransmitError { get { return m_transmitError; } set { m_transmitError = value; } }

        public string ErrorMessage { get { return m_errorMessage; } set { m_errorMessage = value; } }

        public RcpPlusValueStatus(OpCode opCode)
        {
            m_opCode = opCode;
        }

        public void AppendEvent(RcpPlusValueEvent valEvent)
        {
            switch (valEvent)
            {
                case RcpPlusValueEvent.Received:
                    m_received++;
                    break;
                case RcpPlusValueEvent.Transmitted:
                    m_transmitted++;
                    break;
                case RcpPlusValueEvent.ReceiveError:
                    m_receiveError++;
                    break;
                case RcpPlusValueEvent.TransmitError:
                    m_transmitError++;
                    break;
            }
        }
    }
}
