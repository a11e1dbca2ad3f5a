/*
 * Splits a byte array into 2-byte layout entries. Each Item is given the whole array together with
 * its own offset, and reads a 16-bit Value and four 4-bit fields from its two bytes.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfDecoderLayoutList
    {
        public List<Item> Items
        {
            get;
            private set;
        } = new List<Item>();

        public ConfDecoderLayoutList(byte[] arr)
        {
            Set(arr);
        }

        public void Set(byte[] arr)
        {
            // Null input or fewer than 2 bytes leaves the list empty. An odd trailing byte is
            // ignored, and repeated calls append to the list.
            if (arr == null || arr.Length < 2)
            {
                return;
            }
            int pos = 0;
            int layoutCount = arr.Length / 2;
            for (int i = 0; i < layoutCount; i++)
            {
                Items.Add(new Item(arr, pos));
                pos += 2;
            }
        }

        public class Item : ConfBase
        {
            private int m_index;

            public UInt16 Value
            {
                get
                {
                    return GetUInt16(m_index);
                }
            }

            public int vArray
            {
                get
                {
                    // The nibble fields read the raw bytes directly. For bytes 0x21, 0x34 at the
                    // offset, vOrientation is 1, vExtraColumn 2, vArray 4 and vThumbnails 3.
                    return m_valArr[m_index + 1] & 0xF;
                }
            }

            public int vThumbnails
            {
                get
                {
                    return (m_valArr[m_index + 1] & 0xF0) >> 4;
                }
            }

            public int vOrientation
            {
                get
                {
                    return m_valArr[m_index] & 0xF;
                }
            }

            public int vExtraColumn
            {
                get
                {
                    return (m_valArr[m_index] & 0xF0) >> 4;
                }
            }
            public Item(byte[] data, int index) : base(data)
            {
                m_index = index;
            }

            /// <summary>
            /// Builds a standalone item whose two bytes come from ConvertArray.FromUInt16, read
            /// from offset 0.
            /// </summary>
            public Item(ushort val)
            {
                this.m_index = 0;
                m_valArr = ConvertArray.FromUInt16(val);
            }
        }
    }
}
