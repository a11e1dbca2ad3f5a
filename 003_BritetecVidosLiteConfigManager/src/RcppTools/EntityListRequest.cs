using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Request for an entity list; multi-byte fields are written byte-reversed, which is big-endian
    /// on little-endian hosts.
    /// </summary>
    public class EntityListRequest
    {
        public enum SortDirection : byte
        {
            Ascending,
            Descending
        }
        public uint Entity = 4294967295u;
        public ushort MaxItems = 65535;
        public byte CommandFlag;
        public SortDirection SortOrder;
        public ushort SortProperty;
        public ushort StartIndex;
        public List<ushort> Properties = new List<ushort>();
        /// <summary>
        /// Fixed header size in bytes; each property adds two. Example: three properties give 20.
        /// </summary>
        private int payloadLength = 14;
        public int PayloadLength => payloadLength + Properties.Count * 2;
        public byte[] Payload
        {
            get
            {
                ushort num = (ushort)Properties.Count;
                var array = new byte[PayloadLength];
                Buffer.BlockCopy(BitConverter.GetBytes(Entity).Reverse().ToArray(), 0, array, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(num).Reverse().ToArray(), 0, array, 4, 2);
                array[6] = CommandFlag;
                array[7] = (byte)SortOrder;
                // Throws on an empty property list when no sort property is set. The getter also
                // stores the chosen sort property.
                if (SortProperty == 0)
                {
                    SortProperty = Properties.First();
                }
                Buffer.BlockCopy(BitConverter.GetBytes(SortProperty).Reverse().ToArray(), 0, array, 8, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(StartIndex).Reverse().ToArray(), 0, array, 10, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(MaxItems).Reverse().ToArray(), 0, array, 12, 2);
                var num2 = 14;
                foreach (ushort item in Properties)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(item).Reverse().ToArray(), 0, array, num2, 2);
                    num2 += 2;
                }
                return array;
            }
        }
        public EntityListRequest(uint entity, params ushort[] property)
        {
            Entity = entity;
            Properties = new List<ushort>(property);
        }
        /// <summary>
        /// Reads fields in the same order as Payload. With validate set, any mismatch throws;
        /// otherwise fields are overwritten.
        /// </summary>
        public void Parse(RcpInputStream stream, bool validate = false)
        {
            var num = stream.readULong();
            if (validate && num != Entity)
            {
                throw new Exception();
            }
            Entity = num;
            var num2 = stream.readUShort();
            if (validate && num2 != Properties.Count)
            {
                throw new Exception();
            }
            // The command flag byte is skipped and never checked or stored.
            stream.readOctet();
            var num3 = stream.readOctet();
            if (validate && num3 != (byte)SortOrder)
            {
                throw new Exception();
            }
            SortOrder = (SortDirection)num3;
            var num4 = stream.readUShort();
            if (validate && num4 != SortProperty)
            {
                throw new Exception();
            }
            SortProperty = num4;
            var num5 = stream.readUShort();
            if (validate && num5 != StartIndex)
            {
                throw new Exception();
            }
            StartIndex = num5;
            var num6 = stream.readUShort();
            if (validate && num6 != MaxItems)
            {
                throw new Exception();
            }
            MaxItems = num6;
            for (var i = 0; i < num2; i++)
            {
                var num7 = stream.readUShort();
                if (validate && !Properties.Contains(num7))
                {
                    throw new Exception();
                }
                // Properties are merged without duplicates, so the list can grow across parses.
                if (!Properties.Contains(num7))
                {
                    Properties.Add(num7);
                }
            }
        }
    }
}
