using System;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Layout of a list held in one binary device value: a header with the item count, then per
    /// item a header with its key and the item's value. Numbers are big-endian, as on the wire.
    /// The format is "list", optionally followed by '/'-separated sizes in bytes:
    /// "list/countBytes/countOffset/headerSize/itemKeySize/itemHeaderSize/itemValueSize/encoding"
    /// (itemValueSize -1: zero terminated; encoding utf8, ascii or unicode). Plain "list" is a
    /// 16-bit count followed by 16-bit keys.
    /// </summary>
    public class KeyValueArrayParser
    {
        public int countBytes = 2;
        public int countOffset = 0;
        public int headerSize = 2;
        public int itemKeySize = 2;
        public int itemHeaderSize = 2;
        public int itemValueSize = 0;
        public Encoding Encoding = Encoding.UTF8;

        public KeyValueArrayParser(string format)
        {
            string[] p = (format ?? "list").Split('/');
            if (p.Length > 1)
            {
                countBytes = int.Parse(p[1]);
                headerSize = countOffset + countBytes;
            }
            if (p.Length > 2)
            {
                countOffset = int.Parse(p[2]);
                headerSize = countOffset + countBytes;
            }
            if (p.Length > 3)
                headerSize = int.Parse(p[3]);
            if (p.Length > 4)
                itemHeaderSize = itemKeySize = int.Parse(p[4]);
            if (p.Length > 5)
                itemHeaderSize = int.Parse(p[5]);
            if (p.Length > 6)
                itemValueSize = int.Parse(p[6]);
            if (p.Length > 7)
            {
                switch (p[7].ToLowerInvariant())
                {
                    case "ascii":
                        Encoding = Encoding.ASCII;
                        break;
                    case "unicode":
                        Encoding = Encoding.BigEndianUnicode;
                        break;
                }
            }
        }

        public int GetCount(byte[] arr, int pos)
        {
            return (int)Read(arr, pos + countOffset, countBytes);
        }

        public uint GetItemKey(byte[] arr, int pos)
        {
            return Read(arr, pos, itemKeySize);
        }

        /// <summary>
        /// Writes value big-endian into size bytes at ofs.
        /// </summary>
        public void Write(byte[] arr, int ofs, int size, int value)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                arr[ofs + i] = (byte)value;
                value >>= 8;
            }
        }

        private static uint Read(byte[] arr, int pos, int size)
        {
            uint value = 0;
            for (int i = 0; i < size && pos + i < arr.Length; i++)
            {
                value = (value << 8) | arr[pos + i];
            }
            return value;
        }
    }
}
