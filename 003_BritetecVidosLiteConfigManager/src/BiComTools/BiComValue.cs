/*
 * Parses and builds BiCom command strings such as "bicom:" followed by ten hex digits, a data-type
 * code, an optional "&" mode, an "I" index and a "_RND" number, and converts between typed values
 * and raw value bytes. An instance is created from one such string, takes its raw bytes later
 * through SetValue, and returns them through the typed getters. When bytes are missing or too
 * short, each getter reports the rebuilt command string to the attached device. The static members
 * do the same parsing without an instance: they build the byte form of a command with an optional
 * payload, edit operation, index and instance fields in the text, and read the index, the "_RND"
 * number and whether the operation is a read.
 */
using System;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComValue
    {
        /// <summary>
        /// Operation byte taken from the fifth id byte (string characters 14-15); XmlCommandString
        /// writes it back as two hex digits.
        /// </summary>
        BiComOperation m_operation;
        /// <summary>
        /// Set by the constructor only when an '&amp;' appears at or after character 16; m_mode
        /// then holds the two hex digits that follow it.
        /// </summary>
        bool m_extension = false;
        byte m_mode = 0;
        /// <summary>
        /// Raw value bytes, null until SetValue is called; every getter treats null or too few
        /// bytes as a value missing from the cache.
        /// </summary>
        byte [] m_value = null;
        BiComDataType m_dataType;

        /// <summary>
        /// Receives OnValueMissingInCache calls; when null, missing values are not reported
        /// anywhere.
        /// </summary>
        RcppDevice m_device = null;

        /// <summary>
        /// The eight characters after "bicom:"; stays empty when the constructor rejects the
        /// string.
        /// </summary>
        public string OpCodeString { get; }

        public string XmlCommandString
        {
            get
            {
                // Operation and mode are formatted as two upper-case hex digits, so "bicom:" plus
                // OpCodeString "01020003", operation 0x20 and mode 5 gives "...0102000320", the
                // type code, then "&05"; any "I" index or "_RND" suffix is not carried into the
                // rebuilt string.
                string cmd = "bicom:" + OpCodeString + $"{(byte)m_operation:X2}";
                cmd += BiComConverter.GetString(m_dataType);
                if (m_extension)
                {
                    cmd = cmd + '&' + $"{m_mode:X2}";
                }
                return cmd;
            }
        }

        public BiComValue(string xmlCommandString, RcppDevice device)
        {
            OpCodeString = string.Empty;
            // Strings shorter than 17 characters or without the prefix leave the object with
            // defaults and no device, so nothing is ever reported for it.
            if (xmlCommandString.Length < 17)
                return;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return;
            OpCodeString = xmlCommandString.Substring(6, 8);
            // Ten hex characters give five bytes: format revision, server type, a two-byte server
            // uid and the operation.
            string id = xmlCommandString.Substring(6, 10);
            int extpos = xmlCommandString.IndexOf('&', 16);
            byte[] idbuf;
            try
            {
                idbuf = ConvertArray.StringToByteArray(id);
            }
            catch
            {
                // Returning here leaves the operation, data type and device unset.
                return;
            }
            byte msgFormatRevision = idbuf[0];
            BiComServerType serverType = (BiComServerType)idbuf[1];
            // The uid is read with its high byte first, so "0003" in characters 10-13 gives 3.
            ushort serverUid = (ushort)((idbuf[2] << 8) + idbuf[3]);
            m_operation = (BiComOperation)(idbuf[4]);
            BiComDataType dt;
            if (extpos > 0)
            {
                m_extension = true;
                dt = ParseDataType(xmlCommandString);
                // The mode is read only when two characters follow the '&'; otherwise m_mode stays
                // 0 while the extension flag is still set.
                if (xmlCommandString.Length >= extpos + 3)
                {
                    try
                    {
                        m_mode = Convert.ToByte(xmlCommandString.Substring(extpos + 1, 2), 16);
                    }
                    catch
                    {
                        // A mode that is not valid hex ends construction before the data type and
                        // device are stored.
                        return;
                    }
                }
            }
            else
            {
                dt = ParseDataType(xmlCommandString);
            }
            m_value = null;
            m_dataType = dt;
            m_device = device;
            // A new instance holds no bytes yet, so the device is asked for this value at once.
            m_device?.OnValueMissingInCache(xmlCommandString);
        }

        public object GetTypedValue()
        {
            // sInt32 and auto have no case here and yield null; the array types return the stored
            // byte array itself, which may be null.
            switch(m_dataType)
            {
                case BiComDataType.UInt16: 
                    return GetUInt16();
                case BiComDataType.sInt16:
                    return GetInt16();
                case BiComDataType.UInt8:
                    return GetByte();
                case BiComDataType.String:
                    return GetString();
                case BiComDataType.UInt32:
                    return GetUInt32();
                case BiComDataType.Array:
                case BiComDataType.ArrayShort:
                case BiComDataType.ArrayLong:
                    return m_value;
            }
            return null;
        }

        public BiComDataType GetDataType()
        {
            // auto is reported to callers as UInt16, although the getters in GetValueString still
            // treat it as unformattable.
            if(m_dataType == BiComDataType.auto)
            {
                return BiComDataType.UInt16;
            }
            return m_dataType;
        }

        public string GetValueString()
        {
            byte[] val = m_value;
            if (val == null || val.Length == 0)
            {
                // Empty bytes are reported as missing before the type is checked, so even an
                // auto-typed value triggers a device request.
                m_device?.OnValueMissingInCache(XmlCommandString);
                return string.Empty;
            }
            if (m_dataType == BiComDataType.auto)
            {
                return string.Empty;
            }
            switch (m_dataType)
            {
                case BiComDataType.UInt16:
                    return GetUInt16().ToString();
                case BiComDataType.sInt16:
                    return GetInt16().ToString();
                case BiComDataType.UInt8:
                    return GetByte().ToString();
                case BiComDataType.String:
                    return GetString().ToString();
                case BiComDataType.UInt32:
                    return GetUInt32().ToString();
                case BiComDataType.Array:
                case BiComDataType.ArrayShort:
                case BiComDataType.ArrayLong:
                    // Array types print every stored byte through ToBinAscii rather than
                    // converting to a number.
                    return ConvertArray.ToBinAscii(val, 0, val.Length);
            }
            return "";
        }

        public byte GetByte()
        {
            byte[] val = m_value;
            if (val == null || val.Length < 1)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            return val[0];
        }

        public byte[] GetByteArr()
        {
            byte[] val = m_value;
            // Unlike the numeric getters, an empty array is returned as-is without a report; only
            // null is reported.
            if (val == null)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
            }
            return val;
        }

        public Int16 GetInt16()
        {
            byte[] val = m_value;
            if (val == null || val.Length < 2)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            // A conversion failure is logged and turned into 0, so callers cannot tell it apart
            // from a stored zero.
            try
            {
                return ConvertArray.ToInt16(val, 0);
            }
            catch
            {
                CmLog.Log(LoggingType.LOG_APPL_ERROR, "BiComValue.GetInt16(): Could not convert value to Int16.");
            }
            return 0;
        }

        public ushort GetUInt16()
        {
            byte[] val = m_value;
            if (val == null || val.Length < 2)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            try
            {
                return ConvertArray.ToUInt16(val, 0);
            }
            catch
            {
                CmLog.Log(LoggingType.LOG_APPL_ERROR, "BiComValue.GetUInt16(): Could not convert value to UInt16.");
            }
            return 0;
        }

        public UInt32 GetUInt32()
        {
            byte[] val = m_value;
            if (val == null || val.Length < 4)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
                return 0;
            }
            try
            {
                return ConvertArray.ToUInt32(val, 0);
            }
            catch
            {
                CmLog.Log(LoggingType.LOG_APPL_ERROR, "BiComValue.GetUInt32(): Could not convert value to UInt32.");
            }
            return 0;
        }

        public string GetString()
        {
            byte[] val = m_value;
            if (val == null)
            {
                m_device?.OnValueMissingInCache(XmlCommandString);
            }
            // A null array was already reported above; an empty one just gives an empty string
            // without a report.
            if (val == null|| val.Length == 0)
            {
                return "";
            }
            return ConvertArray.ToStringFromUnicode(val);
        }

        /// <summary>
        /// Builds the command bytes: the five id bytes, preceded by the mode byte when an '&amp;'
        /// with two digits is present, followed by two index bytes when an "I" index is present.
        /// </summary>
        public static byte[] GetCmdArr(string xmlCommandString)
        {
            if (xmlCommandString.Length < 17)
                return null;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return null;

            byte[] idx = null;
            // ParseIndex gives -1 when there is no usable index; any index above 65535 is
            // truncated by the ushort cast.
            int index = ParseIndex(xmlCommandString);
            if (index >= 0)
            {
                idx = new byte[2];
                ConvertArray.FromUInt16(ref idx, 0, (ushort)index);
            }

            // The search starts at 17 here but at 16 in the constructor, so an '&' directly at
            // character 16 sets m_extension there but is ignored here.
            int extpos = xmlCommandString.IndexOf('&', 17);
            if (extpos > 0 && xmlCommandString.Length >= extpos + 3)
            {
                if (idx != null)
                {
                    // For "...0102000320us&05I7" the text "05"+"0102000320" is parsed into six
                    // bytes starting with 0x05, and the two bytes of index 7 are appended.
                    return ConvertArray.Concat(Ut.ParseAsciiHexToByteArr(xmlCommandString.Substring(extpos + 1, 2) + xmlCommandString.Substring(6,10), 0,0), idx);
                }
                else
                {
                    return Ut.ParseAsciiHexToByteArr(xmlCommandString.Substring(extpos + 1, 2) + xmlCommandString.Substring(6, 10), 0, 0);
                }
            }
            else
            {
                if (idx != null)
                {
                    return ConvertArray.Concat(Ut.ParseAsciiHexToByteArr(xmlCommandString,6,10),idx);
                }
                else
                {
                    return Ut.ParseAsciiHexToByteArr(xmlCommandString, 6, 10);
                }
            }
        }

        public static byte[] GetCmdArr(string xmlCommandString, byte[] val)
        {
            if (xmlCommandString.Length < 17)
                return null;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return null;
            
            byte[] cmd = GetCmdArr(xmlCommandString);
            if (cmd == null)
                return null;

            // A null payload still yields the bare command, so a read and a write with no data
            // produce the same bytes.
            if (val == null)
                return cmd;

            return cmd.Concat(val).ToArray();
        }
        public static byte[] GetCmdArr(string xmlCommandString, object val, ByteOrder valByteOrder, BiComDataType type)
        {
            if (xmlCommandString.Length < 17)
                return null;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return null;

            byte[] cmd = GetCmdArr(xmlCommandString);
            if (cmd == null)
                return null;

            if (val == null)
                return cmd;

            byte[] convertedArr = ConvertToByteArray(val, valByteOrder, type);
            // A payload that cannot be converted drops the whole command, unlike a null payload,
            // which keeps it.
            if (convertedArr == null)
                return null;
            return cmd.Concat(convertedArr).ToArray();
        }

        public static byte[] GetCmdArr(string xmlCommandString, BiComError error)
        {
            if (xmlCommandString.Length < 17)
                return null;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return null;

            byte[] cmd = GetCmdArr(xmlCommandString);
            if (cmd == null)
                return null;

            // The error is sent as two bytes, a zero byte then the low byte of the error code:
            // error 0x0105 becomes 00 05.
            byte[] err = new byte[2];
            err[0] = 0;
            err[1] = (byte)((ushort)error & 0xFF);

            return cmd.Concat(err).ToArray();
        }

        /// <summary>
        /// Lets "true" or "false" in any letter case pass through Convert as booleans, so "True"
        /// becomes 1 for numeric types; all other strings are returned unchanged for Convert to
        /// parse as numbers.
        /// </summary>
        static object CheckBoolString(object val)
        {
            if (val.GetType() == typeof(String))
            {
                if(Boolean.TryParse((String)val, out bool b))
				{
                    return b;
				}
            }
            return val;
        }
        public static byte[] ConvertToByteArray(string dataValue, string dataType)
        {
            // Text-typed callers always get most-significant-byte-first order, with the type
            // chosen from its name.
            return ConvertToByteArray(dataValue, ByteOrder.MSByte_First, BiComConverter.GetBiComDataType(dataType));
        }

        public static byte[] ConvertToByteArray(object dataValue, ByteOrder byteOrder, BiComDataType dataType)
        {
            // Any conversion failure, such as "70000" for UInt16 or a null value, is swallowed and
            // yields null, as do auto and other types with no case.
            try
            {
                switch (dataType)
                {
                    case BiComDataType.UInt16:
                    {
                        return ConvertArray.ToUInt16Arr(Convert.ToUInt16(CheckBoolString(dataValue)), byteOrder);
                    }
                    case BiComDataType.sInt16:
                    {
                        return ConvertArray.ToInt16Arr(Convert.ToInt16(CheckBoolString(dataValue)), byteOrder);
                    }
                    case BiComDataType.UInt8:
                    {
                        byte[] convertArr = new byte[1];
                        // A single byte has no byte order, so byteOrder is ignored for UInt8.
                        convertArr[0] = Convert.ToByte(CheckBoolString(dataValue));
                        return convertArr;
                    }
                    case BiComDataType.String:
                    {
                        // Strings skip CheckBoolString, so a boolean value is encoded as its text.
                        return ConvertArray.ToUnicodeArr(Convert.ToString(dataValue), byteOrder);
                    }
                    case BiComDataType.UInt32:
                    {
                        return ConvertArray.ToUInt32Arr(Convert.ToUInt32(CheckBoolString(dataValue)), byteOrder);
                    }
                    case BiComDataType.sInt32:
                    {
                        return ConvertArray.ToInt32Arr(Convert.ToInt32(CheckBoolString(dataValue)), byteOrder);
                    }
                    case BiComDataType.Array:
                    case BiComDataType.ArrayShort:
                    case BiComDataType.ArrayLong:
                    {
                        // A byte array is returned as the same instance; any other value is read
                        // as hex text.
                        if (dataValue.GetType() == typeof(byte[]))
                        {
                            return (byte[])dataValue;
                        }
                        return Ut.ParseAsciiHexToByteArr(dataValue.ToString(), 0, 0);
                    }
                }
            }
            catch(Exception)
            {
            }
            return null;
        }

        public void SetValue(byte[] val)
        {
            // Stores the caller's array reference directly, so later changes to that array change
            // this value.
            m_value = val;
        }


        public void SetValue(byte[] arr, int arrStart)
        {
            // Copies from arrStart to the end of arr.
            SetValue(arr, arrStart, arr.Length-arrStart);
        }

        public void SetValue(byte[] arr, int arrStart, int arrLen)
        {
            // Copies exactly arrLen bytes into a new array; a range reaching outside arr throws
            // IndexOutOfRangeException before anything is stored.
            byte[] val = new byte[arrLen];
            int index = 0;
            for(int i = arrStart; i < arrStart+arrLen; i++)
            {
                val[index] = arr[i];
                index++;
            }
            SetValue(val);
        }

        public void SetDataType(BiComDataType dataType)
        {
            m_dataType = dataType;
        }

        public void SetOperation(string xmlCommandString)
        {
            if (xmlCommandString.Length < 17)
                return;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return;
            // Only the two hex characters of the operation are read; the rest of the instance is
            // untouched.
            m_operation = ParseOperation(xmlCommandString[14], xmlCommandString[15]);
        }

        public static bool ParseCommandString(string xmlCommandString, ref BiComOperation operation)
        {
            if (xmlCommandString.Length < 17)
                return false;
            if (xmlCommandString.Substring(0, 6) != "bicom:")
                return false;
            // The operation is written only when true is returned; otherwise the caller's value
            // stays as it was.
            operation = ParseOperation(xmlCommandString[14], xmlCommandString[15]);
            return true;
        }

        public static BiComOperation ParseOperation(char ch1, char ch2)
        {
            return (BiComOperation)ConvertArray.CharsToByte(ch1, ch2);
        }

        /// <summary>
        /// Requires at least 17 characters, because character 16 is read without a check; a missing
        /// character 17 is treated as '0'.
        /// </summary>
        public static BiComDataType ParseDataType(string command)
        {
            char ch1 = command[16];
            char ch2 = command.Length > 17 ? command[17] : '0';
            // "uc", "us" and "ul" map to UInt8, UInt16 and UInt32; 'u' with any other second
            // character falls through to auto.
            if (ch1 == 'u')
            {
                if (ch2 == 'c')
                {
                    return BiComDataType.UInt8;
                }
                if (ch2 == 's')
                {
                    return BiComDataType.UInt16;
                }
                if (ch2 == 'l')
                {
                    return BiComDataType.UInt32;
                }
            }
            else if (ch1 == 's')
            {
                if (ch2 == 's')
                {
                    return BiComDataType.sInt16;
                }
                else
                {
                    // Any 's' code other than "ss" is taken as String, so "s" at the end of the
                    // string is String.
                    return BiComDataType.String;
                }
            }
            else if (ch1 == 'a')
            {
                if (ch2 == 'l')
                {
                    return BiComDataType.ArrayLong;
                }
                if (ch2 == 's')
                {
                    return BiComDataType.ArrayShort;
                }
                else
                {
                    // After 'a', "al" and "as" pick the long and short forms; any other second
                    // character means Array.
                    return BiComDataType.Array;
                }
            }
            return BiComDataType.auto;
        }

        /// <summary>
        /// Reads the decimal digits directly after the first "I" found from character 17 on, so
        /// "...usI12_RND3" gives 12.
        /// </summary>
        public static int ParseIndex(string cmd)
        {
            if (cmd == null)
                return -1;
            if (cmd.Length < 18)
                return -1;
            int iind = cmd.IndexOf("I", 17);
            if (iind < 0)
            {
                return -1;
            }
            bool end = false;
            string no = "";
            // Collection stops at the first non-digit; an "I" with no digits, or more digits than
            // int can hold, gives -1.
            for (int i = iind + 1; i < cmd.Length; i++)
            {
                switch (cmd[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        no += cmd[i];
                        break;
                    default:
                        {
                            end = true;
                            break;
                        }
                }
                if (end)
                {
                    break;
                }
            }
            int ind = -1;
            if (no.Length > 0)
            {
                try
                {
                    ind = int.Parse(no);
                }
                catch
                {
                    ind = -1;
                }
            }
            return ind;
        }

        /// <summary>
        /// Reads the decimal digits after "_RND" found from character 17 on, so "..._RND5" gives 5.
        /// </summary>
        public static UInt16 ParseRND(string cmd, ValueOptions vo)
        {
            if (cmd == null)
                return CheckConfBicomCommandNumDescr(index: 0, vo);
            if (cmd.Length < 18)
                return CheckConfBicomCommandNumDescr(index: 0, vo);
            int rms = cmd.IndexOf("_RND", 17);
            if (rms < 0)
            {
                return CheckConfBicomCommandNumDescr(index: 0, vo);
            }
            // Moving ahead three places points at the 'D', so the loop starts at the first
            // character after "_RND".
            rms += 3;
            bool end = false;
            string rnd = "";
            for (int i = rms + 1; i < cmd.Length; i++)
            {
                switch (cmd[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        rnd += cmd[i];
                        break;
                    default:
                        {
                            end = true;
                            break;
                        }
                }
                if (end)
                {
                    break;
                }
            }
            ushort rr = 0;
            if (rnd.Length > 0)
            {
                try
                {
                    rr = ushort.Parse(rnd);
                }
                catch
                {
                    // A number above 65535 cannot be parsed as ushort and becomes 0, so the
                    // configured fallback applies.
                    rr = 0;
                }
            }
            return CheckConfBicomCommandNumDescr(index: rr, vo);
        }

        public static ushort CheckConfBicomCommandNumDescr(ushort index, ValueOptions vo)
        {
            // Only a zero index is replaced, and only by a positive configured value; for example
            // 0 with a configured 4 gives 4, while 5 stays 5.
            if (index == 0 && vo != null && vo.ConfBicomCommandNumDescr > 0)
            {
                return vo.ConfBicomCommandNumDescr;
            }
            return index;
        }

        public static string SetOperation(string cmd, int operation)
        {
            if (cmd == null)
                return cmd;
            if (cmd.Length < 16)
                return cmd;
            // Replaces characters 14-15 with the operation in hex; the value must be within 0-255
            // to fill exactly those two places.
            return cmd.Substring(0, 14) + $"{operation:X2}" + cmd.Substring(16);
        }

        public static string SetIndex(string cmd, int index)
        {
            // Appends without looking for an existing index, and ParseIndex reads the first "I" it
            // finds, so an index already present in the string takes precedence.
            return $"{cmd}I{index}";
        }

        /// <summary>
        /// Adds the instance's high nibble to the byte at characters 10-11 and its low nibble,
        /// shifted up, to the byte at 12-13; byte sums wrap past 0xFF.
        /// </summary>
        public static string SetIdInstance(string cmd, int instance)
        {
            if (cmd == null || cmd.Length < 16)
                return cmd;
            byte b1 = 0;
            byte b2 = 0;
            try
            {
                b1 = Convert.ToByte(cmd.Substring(10, 2),16);
                b2 = Convert.ToByte(cmd.Substring(12, 2), 16);
            }
            catch
            {
                return cmd;
            }
            byte i = (byte)(instance & 0xFF);
            // Example: bytes 0x13 and 0x40 with instance 0x25 become 0x15 and 0x90, giving "1590"
            // in characters 10-13.
            b1 += (byte)((i & 0xF0) >> 4);
            b2 += (byte)((i & 0xF) << 4);
            return cmd.Substring(0, 10) + $"{b1:X2}{b2:X2}" + cmd.Substring(14);
        }

        /// <summary>
        /// Reverses SetIdInstance: idPattern carries the original low nibble of the first byte in
        /// its high half and the original high nibble of the second byte in its low half.
        /// </summary>
        public static int GetIdInstance(string cmd, byte idPattern)
        {
            if (cmd == null || cmd.Length < 16)
                return -1;
            byte b1 = 0;
            byte b2 = 0;
            try
            {
                b1 = Convert.ToByte(cmd.Substring(10, 2), 16);
                b2 = Convert.ToByte(cmd.Substring(12, 2), 16);
            }
            catch
            {
                return -1;
            }
            // With the previous example, 0x15 and 0x90 with idPattern 0x34 give 0x50-0x30 = 0x20
            // and 9-4 = 5, so the result is 0x25; invalid hex gives -1.
            b1 = (byte)(((b1 & 0xF) << 4) - (idPattern & 0xF0));
            b2 = (byte)(((b2 & 0xF0) >> 4) - (idPattern & 0xF));
            return b1 | b2;
        }


        public static string GetOpCodeString(string cmd)
        {
            // Needs only 14 characters, fewer than the constructor's 17; anything that does not
            // qualify, including null, is returned unchanged.
            if (!string.IsNullOrEmpty(cmd) && cmd.Length >= 14 && cmd.StartsWith("bicom:"))
            {
                return cmd.Substring(6, 8);
            }
            return cmd;
        }

        public static bool IsReadOperation(string cmd)
        {
            if (cmd == null)
                return true;
            if (cmd.Length < 16)
                return true;
            // Only the high hex digit of the operation is checked: operations 0x20-0x3F and
            // 0x80-0x9F give false, and every other value, a null string or a short one gives
            // true.
            string op = cmd.Substring(14, 1);
            if (op == "2" || op == "3" || op == "8" || op == "9")
            {
                return false;
            }
            return true;
        }
    }
}
