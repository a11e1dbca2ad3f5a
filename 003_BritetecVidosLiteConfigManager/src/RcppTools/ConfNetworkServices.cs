/*
 * Decodes the list of network services from a device and encodes one service back. The
 * ConfNetworkServices constructor walks the top-level records and passes the payload range of each
 * list entry to ConfNetworkServicesItem. ConfNetworkServicesItem walks the nested tagged fields
 * within that range, while top-level records with other tags are skipped. GetByteArrayForWrite
 * rebuilds one item as a nested list entry with CreateTagItem, reusing the byte widths recorded
 * during parsing for the enable and port fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The network services of a device (CONF_NETWORK_SERVICES): one list entry (tag 0x8000) per
    /// service, holding tagged fields for id, label, enable and port. Each record is
    /// [length u16][tag u16][payload], the length counting the 4-byte header, big-endian.
    /// </summary>
    public class ConfNetworkServices : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// The single row maps the label to the Items property.
        /// </summary>
        public string[,] VVItems
        {
            get { return new string[,] { { "Items", "Items" } }; }
        }

        /// <summary>
        /// Builds one expanded node per service, labelled with its Label, with its id, enable value
        /// and port as children.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfNetworkServices services = new ConfNetworkServices(value);
            List<ValueViewItem> result = new List<ValueViewItem>();
            foreach (ConfNetworkServicesItem item in services.Items)
            {
                ValueViewItem node = new ValueViewItem("Service", item.Label);
                node.Expand = true;
                node.Nodes = new List<ValueViewItem>();
                node.Nodes.Add(new ValueViewItem("Id", item.NumericalID));
                node.Nodes.Add(new ValueViewItem("Enable", item.Enable));
                node.Nodes.Add(new ValueViewItem("Port", item.UdpTcpPort));
                result.Add(node);
            }
            return result;
        }

        public List<ConfNetworkServicesItem> Items { get; } = new List<ConfNetworkServicesItem>();

        public ConfNetworkServices(byte[] arr) : base(arr)
        {
            // A null payload leaves Items empty.
            if (arr == null)
            {
                return;
            }
            int pos = 0;
            while (pos + 4 <= arr.Length)
            {
                // After the two header reads pos is past the header, so the payload is length - 4
                // bytes; both the bound check and the advance use that size.
                int length = GetUInt16(arr, ref pos);
                ushort tag = GetUInt16(arr, ref pos);
                // Ends at the first record whose length is below the header size or that runs past
                // the array, keeping the entries before it.
                if (length < 4 || pos + length - 4 > arr.Length)
                {
                    break;
                }
                if (tag == (ushort)ConfNetworkServicesTagEn.ListEntry)
                {
                    Items.Add(new ConfNetworkServicesItem(arr, pos, length - 4));
                }
                pos += length - 4;
            }
        }

        /// <summary>
        /// Returns the first item with that id, or null; duplicates are not merged.
        /// </summary>
        public ConfNetworkServicesItem Get(uint id)
        {
            return Items.FirstOrDefault(i => i.NumericalID == id);
        }

        public ConfNetworkServicesItem Get(string label)
        {
            return Items.FirstOrDefault(i => i.Label == label);
        }
    }

    /// <summary>One service of ConfNetworkServices. The numbers keep the width they came with.</summary>
    public class ConfNetworkServicesItem : ConfBase
    {
        /// <summary>
        /// Byte widths used when writing Enable and UdpTcpPort. The defaults apply to items made
        /// with the parameterless constructor, and parsing replaces them with the widths found.
        /// </summary>
        private int m_enableLength = 1;
        private int m_portLength = 2;

        public uint NumericalID { get; set; }
        public string Label { get; set; } = string.Empty;
        public uint Enable { get; set; }
        public uint UdpTcpPort { get; set; }

        public ConfNetworkServicesItem()
        {
        }

        /// <summary>
        /// Parses only the range from start to start + count, stopping at a field that would cross
        /// its end, so one service's fields never spill into the next. Unknown tags are skipped.
        /// </summary>
        public ConfNetworkServicesItem(byte[] arr, int start, int count)
        {
            int pos = start;
            while (pos + 4 <= start + count)
            {
                int length = GetUInt16(arr, ref pos);
                ushort tag = GetUInt16(arr, ref pos);
                int len = length - 4;
                if (len < 0 || pos + len > start + count)
                {
                    break;
                }
                switch ((ConfNetworkServicesTagEn)tag)
                {
                    case ConfNetworkServicesTagEn.NumericalID:
                        NumericalID = ReadUInt(arr, pos, len);
                        break;
                    case ConfNetworkServicesTagEn.Label:
                        Label = Encoding.ASCII.GetString(arr, pos, len).TrimEnd('\0');
                        break;
                    case ConfNetworkServicesTagEn.Enable:
                        Enable = ReadUInt(arr, pos, len);
                        m_enableLength = len;
                        break;
                    case ConfNetworkServicesTagEn.UdpTcpPort:
                        UdpTcpPort = ReadUInt(arr, pos, len);
                        m_portLength = len;
                        break;
                }
                pos += len;
            }
        }

        /// <summary>
        /// Reads big-endian, and only the first four bytes count, so a 2-byte 00 50 gives 80.
        /// </summary>
        private static uint ReadUInt(byte[] arr, int pos, int len)
        {
            uint value = 0;
            for (int i = 0; i < len && i < 4; i++)
            {
                value = (value << 8) | arr[pos + i];
            }
            return value;
        }

        /// <summary>
        /// Writes the low bytes of value from the end: 443 with len 2 gives 01 BB. A len above 4
        /// pads with leading zeros, and a smaller len drops the high bytes.
        /// </summary>
        private static byte[] WriteUInt(uint value, int len)
        {
            byte[] payload = new byte[len];
            for (int i = len - 1; i >= 0; i--)
            {
                payload[i] = (byte)value;
                value >>= 8;
            }
            return payload;
        }

        /// <summary>The service as one list entry, as the device takes it back.</summary>
        public byte[] GetByteArrayForWrite()
        {
            List<byte> fields = new List<byte>();
            // The id is always written as 4 bytes, whatever width it was read with, and the label
            // gets a trailing NUL that the parser trims again.
            fields.AddRange(CreateTagItem((ushort)ConfNetworkServicesTagEn.NumericalID, WriteUInt(NumericalID, 4)));
            fields.AddRange(CreateTagItem((ushort)ConfNetworkServicesTagEn.Label, Encoding.ASCII.GetBytes(Label + "\0")));
            fields.AddRange(CreateTagItem((ushort)ConfNetworkServicesTagEn.Enable, WriteUInt(Enable, m_enableLength)));
            fields.AddRange(CreateTagItem((ushort)ConfNetworkServicesTagEn.UdpTcpPort, WriteUInt(UdpTcpPort, m_portLength)));
            return CreateTagItem((ushort)ConfNetworkServicesTagEn.ListEntry, fields.ToArray());
        }
    }
}
