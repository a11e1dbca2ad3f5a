/*
 * Builds and parses an entity list request: an entity id, the properties to return, the sort order
 * and sort property, a start index and an item limit. Payload writes these into a fixed 14-byte
 * header followed by two bytes per property. Parse reads the same fields back from a stream and
 * can check them against the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class EntityListRequest
    {
        public enum SortDirection : byte
        {
            Ascending,
            Descending
        }
        /// <summary>
        /// Both defaults are their type's maximum value; the constructor replaces Entity.
        /// </summary>
        public uint Entity = 4294967295u;
        public ushort MaxItems = 65535;
        public byte CommandFlag;
        public SortDirection SortOrder;
        public ushort SortProperty;
        public ushort StartIndex;
        public List<ushort> Properties = new List<ushort>();
        /// <summary>
        /// Header size in bytes. With three properties, PayloadLength is 14 + 3 * 2 = 20.
        /// </summary>
        private int payloadLength = 14;
        public int PayloadLength => payloadLength + Properties.Count * 2;
        public byte[] Payload
        {
            get
            {
                ushort propertyCount = (ushort)Properties.Count;
                var array = new byte[PayloadLength];
                // Each multi-byte field is BitConverter's host-order bytes reversed, which is
                // big-endian on little-endian hosts. Layout: entity at 0, property count at 4,
                // command flag at 6, sort order at 7, sort property at 8, start index at 10, max
                // items at 12, properties from 14.
                Buffer.BlockCopy(BitConverter.GetBytes(Entity).Reverse().ToArray(), 0, array, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(propertyCount).Reverse().ToArray(), 0, array, 4, 2);
                array[6] = CommandFlag;
                array[7] = (byte)SortOrder;
                // Reading Payload changes state: a zero SortProperty is replaced by the first
                // property. With an empty property list, First throws InvalidOperationException.
                if (SortProperty == 0)
                {
                    SortProperty = Properties.First();
                }
                Buffer.BlockCopy(BitConverter.GetBytes(SortProperty).Reverse().ToArray(), 0, array, 8, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(StartIndex).Reverse().ToArray(), 0, array, 10, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(MaxItems).Reverse().ToArray(), 0, array, 12, 2);
                var offset = 14;
                foreach (ushort item in Properties)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(item).Reverse().ToArray(), 0, array, offset, 2);
                    offset += 2;
                }
                return array;
            }
        }
        /// <summary>
        /// The params array is copied into a new list, keeping any duplicates it contains.
        /// </summary>
        public EntityListRequest(uint entity, params ushort[] property)
        {
            Entity = entity;
            Properties = new List<ushort>(property);
        }
        /// <summary>
        /// Reads the fields in payload order. With validate set, any field that differs from the
        /// current value throws a plain Exception, and fields read before it have already been
        /// overwritten.
        /// </summary>
        public void Parse(RcpInputStream stream, bool validate = false)
        {
            var entity = stream.readULong();
            if (validate && entity != Entity)
            {
                throw new Exception();
            }
            Entity = entity;
            var propertyCount = stream.readUShort();
            if (validate && propertyCount != Properties.Count)
            {
                throw new Exception();
            }
            // The command flag byte is read and discarded, so CommandFlag is neither checked nor
            // updated.
            stream.readOctet();
            var sortOrder = stream.readOctet();
            if (validate && sortOrder != (byte)SortOrder)
            {
                throw new Exception();
            }
            SortOrder = (SortDirection)sortOrder;
            var sortProperty = stream.readUShort();
            if (validate && sortProperty != SortProperty)
            {
                throw new Exception();
            }
            SortProperty = sortProperty;
            var startIndex = stream.readUShort();
            if (validate && startIndex != StartIndex)
            {
                throw new Exception();
            }
            StartIndex = startIndex;
            var maxItems = stream.readUShort();
            if (validate && maxItems != MaxItems)
            {
                throw new Exception();
            }
            MaxItems = maxItems;
            // The property count is checked before these reads. Properties not yet listed are
            // appended, so parsing into an existing request merges the two lists without
            // duplicates.
            for (var i = 0; i < propertyCount; i++)
            {
                var property = stream.readUShort();
                if (validate && !Properties.Contains(property))
                {
                    throw new Exception();
                }
                if (!Properties.Contains(property))
                {
                    Properties.Add(property);
                }
            }
        }
    }
}
