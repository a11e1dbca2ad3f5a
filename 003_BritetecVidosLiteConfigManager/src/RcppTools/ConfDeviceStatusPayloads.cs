/*
 * Decodes status payloads read from a device and encodes one request payload. ConfTaggedFields
 * parses a tag-length stream into a dictionary. ConfRemotePortalInfo and ConfLinkedDeviceDiscover
 * read that dictionary through GetString and GetUInt. The Create overloads of ConfTaggedFields
 * build the records that ConfLinkedDeviceBind concatenates. The fixed-layout classes instead
 * derive from ConfBase and read fields at fixed offsets in their property getters. Classes
 * implementing IValueView pair display labels with property names in VVItems, and their static
 * GetValueViewItems wraps a raw payload in a new instance and passes both to RcppValueView.Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Reads a payload of tagged fields, [length u16, counting the 4-byte header][tag u16][data],
    /// big-endian, into their data by tag; a later field of the same tag wins.
    /// </summary>
    public static class ConfTaggedFields
    {
        /// <summary>
        /// Walks the records front to back and stops at the first one whose header is cut short,
        /// whose length is below 4 or which runs past the end, returning what it has so far; a null
        /// array gives an empty dictionary. The length &lt; 4 check also ends the loop where pos
        /// would not advance, since a length of 0 would repeat the same record forever. Example: 00
        /// 08 00 01 00 00 00 05 gives tag 1 with data 00 00 00 05, and pos becomes 8.
        /// </summary>
        public static Dictionary<ushort, byte[]> Parse(byte[] arr)
        {
            Dictionary<ushort, byte[]> fields = new Dictionary<ushort, byte[]>();
            int pos = 0;
            while (arr != null && pos + 4 <= arr.Length)
            {
                int length = (arr[pos] << 8) | arr[pos + 1];
                ushort tag = (ushort)((arr[pos + 2] << 8) | arr[pos + 3]);
                if (length < 4 || pos + length > arr.Length)
                {
                    break;
                }
                // The data excludes the 4 header bytes, so a record of length 4 stores an empty
                // array.
                fields[tag] = arr.Skip(pos + 4).Take(length - 4).ToArray();
                pos += length;
            }
            return fields;
        }

        public static string GetString(Dictionary<ushort, byte[]> fields, ushort tag)
        {
            byte[] data;
            // Trailing NULs are removed because Create(string) writes one after the text; a
            // missing tag yields an empty string.
            return fields.TryGetValue(tag, out data) ? Encoding.UTF8.GetString(data).TrimEnd('\0') : string.Empty;
        }

        /// <summary>
        /// Folds at most the first four data bytes big-endian, so a shorter field reads as a
        /// smaller number: 01 BB gives 443, a missing or empty field gives 0, and bytes after the
        /// fourth are ignored.
        /// </summary>
        public static uint GetUInt(Dictionary<ushort, byte[]> fields, ushort tag)
        {
            byte[] data;
            uint value = 0;
            if (fields.TryGetValue(tag, out data))
            {
                foreach (byte b in data.Take(4))
                {
                    value = (value << 8) | b;
                }
            }
            return value;
        }

        public static byte[] Create(ushort tag, byte[] data)
        {
            // The length counts the header too, so 3 data bytes give 00 07 before the tag bytes.
            int length = data.Length + 4;
            return new byte[] { (byte)(length >> 8), (byte)length, (byte)(tag >> 8), (byte)tag }.Concat(data).ToArray();
        }

        public static byte[] Create(ushort tag, string text)
        {
            // Null text is written as an empty string, and a terminating NUL is always appended,
            // so "ab" becomes a record of length 7.
            return Create(tag, Encoding.UTF8.GetBytes((text ?? string.Empty) + "\0"));
        }
    }

    /// <summary>
    /// Life span of an SD card (CONF_SD_CARD_LIFESPAN): [percent of the estimated life span used,
    /// 0xFF when the card does not tell][size in MB u32][manufacturer, 16 chars][product, 16 chars].
    /// </summary>
    public class ConfSDCardLifeSpanStatus : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// Each row pairs a display label with the name of a property of this class.
        /// </summary>
        public string[,] VVItems
        {
            get { return new string[,] { { "Manufacturer", "ManfName" }, { "Product", "ProdString" }, { "Size (MB)", "Size" }, { "Life span used (%)", "EstimatedLiveSpanPercentDone" } }; }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfSDCardLifeSpanStatus), new ConfSDCardLifeSpanStatus(value));
        }

        public ConfSDCardLifeSpanStatus(byte[] arr) : base(arr)
        {
        }

        /// <summary>-1 when the card does not report it.</summary>
        public int EstimatedLiveSpanPercentDone
        {
            // Yields -1 when ArrIsNullOrInvalidLength(1) holds or the first byte is 0xFF,
            // otherwise the byte itself, 0 to 254.
            get { return ArrIsNullOrInvalidLength(1) || GetByte(0) == 0xFF ? -1 : GetByte(0); }
        }

        public uint Size { get { return GetUInt(1, 4); } }
        /// <summary>
        /// The fixed 16-byte text fields are padded, so trailing NULs and spaces are stripped from
        /// both.
        /// </summary>
        public string ManfName { get { return GetString(5, 16).TrimEnd('\0', ' '); } }
        public string ProdString { get { return GetString(21, 16).TrimEnd('\0', ' '); } }
    }

    /// <summary>State of the remote portal connection (CG_SOCKET_KNOCKER_STATUS): [state u8][reason u32].</summary>
    public class ConfSocketKnockerStatus : ConfBase, IValueView, IReflectionAware
    {
        public enum SKSStateEn : byte
        {
            NotRunning = 0,
            TryingToConnect = 1,
            Connected = 2
        }

        public string[,] VVItems
        {
            get { return new string[,] { { "State", "State" }, { "Reason", "Reason" } }; }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfSocketKnockerStatus), new ConfSocketKnockerStatus(value));
        }

        public ConfSocketKnockerStatus(byte[] arr) : base(arr)
        {
        }

        /// <summary>
        /// Casts the byte directly, so a value other than 0, 1 or 2 becomes an unnamed SKSStateEn
        /// value rather than throwing.
        /// </summary>
        public SKSStateEn State { get { return (SKSStateEn)GetByte(0); } }
        public uint Reason { get { return GetUInt(1, 4); } }
    }

    /// <summary>Remote portal registration (tagged): 1 status u32, 2 device URL.</summary>
    public class ConfRemotePortalInfo
    {
        public ConfRemotePortalInfo(byte[] arr)
        {
            Dictionary<ushort, byte[]> fields = ConfTaggedFields.Parse(arr);
            // Missing tags leave Status at 0 and DeviceURL empty.
            Status = ConfTaggedFields.GetUInt(fields, 1);
            DeviceURL = ConfTaggedFields.GetString(fields, 2);
        }

        public uint Status { get; private set; }
        public string DeviceURL { get; private set; }
    }

    /// <summary>
    /// A device linked to this one, as found by discovery (CONF_DLC_DISCOVERY_STATUS, tagged): 1
    /// friendly name, 2 unit name, 3 software version (raw), 4 IPv4 address, 5 MAC address, 6
    /// HTTPS port u16. Valid when it names an address.
    /// </summary>
    public class ConfLinkedDeviceDiscover : IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                return new string[,] { { "Friendly name", "FriendlyName" }, { "Unit name", "UnitName" }, { "IPv4 address", "IPAddressV4" },
                    { "MAC address", "MacAddress" }, { "HTTPS port", "HttpsPort" } };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfLinkedDeviceDiscover), new ConfLinkedDeviceDiscover(value));
        }

        public ConfLinkedDeviceDiscover(byte[] arr)
        {
            Dictionary<ushort, byte[]> fields = ConfTaggedFields.Parse(arr);
            FriendlyName = ConfTaggedFields.GetString(fields, 1);
            UnitName = ConfTaggedFields.GetString(fields, 2);
            byte[] version;
            // The version is kept as raw bytes, or as an empty array when tag 3 is absent, never
            // null.
            SwVersion = fields.TryGetValue(3, out version) ? version : new byte[0];
            IPAddressV4 = ConfTaggedFields.GetString(fields, 4);
            MacAddress = ConfTaggedFields.GetString(fields, 5);
            // GetUInt folds up to four bytes, and the cast keeps only the low 16 bits.
            HttpsPort = (ushort)ConfTaggedFields.GetUInt(fields, 6);
        }

        /// <summary>
        /// Only tag 4 decides validity; a discovery reply without an IPv4 string is invalid even if
        /// it carries names.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(IPAddressV4); } }
        public string FriendlyName { get; private set; }
        public string UnitName { get; private set; }
        public byte[] SwVersion { get; private set; }
        public string IPAddressV4 { get; private set; }
        public string MacAddress { get; private set; }
        public ushort HttpsPort { get; private set; }
    }

    /// <summary>Credentials that bind the linked device (CONF_LINKED_DEVICE_BIND, tagged): 1 user, 2 password.</summary>
    public class ConfLinkedDeviceBind
    {
        private readonly string m_userName;
        private readonly string m_password;

        public ConfLinkedDeviceBind(string userName, string password)
        {
            m_userName = userName;
            m_password = password;
        }

        public byte[] ToByteArray()
        {
            // Writes the user first, then the password, each NUL-terminated by Create; a null
            // value is written as just the NUL.
            return ConfTaggedFields.Create(1, m_userName).Concat(ConfTaggedFields.Create(2, m_password)).ToArray();
        }
    }
}
