/*
 * Decodes and encodes per-line records whose byte layout depends on a format version. V1NDx
 * records are 4 bytes, SubSampling then Scale, with no line field. V1ND0 adds a leading 2-byte
 * line for 6 bytes, and V2 adds Flags at offset 6 in a 10-byte record. VocsConfig walks a buffer
 * by calling VocsItem.Create, which reads one record at a shared offset and moves the offset past
 * it. Items are stored by line, and GetByteArr writes them back in dictionary order.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VocsConfig
    {
        public enum ConfigVersionEn
        {
            V1NDx,
            V1ND0,
            V2
        }

        public ConfigVersionEn ConfigVersion { get; set; }

        /// <summary>
        /// Defines if parameter line is included in the data stream.
        /// </summary>
        public bool IncludeLine { get; set; }

        
        /// <summary>
        /// Keyed by each item's Line. For V1NDx that key comes from the caller's counter, not from
        /// the data.
        /// </summary>
        public Dictionary<ushort, VocsItem> Items { get; set; } = new Dictionary<ushort, VocsItem>();

        public VocsConfig(ConfigVersionEn version)
        {
            ConfigVersion = version;
        }
        public VocsConfig(ConfigVersionEn version, byte[] arr)
        {
            ConfigVersion = version;
            IncludeLine = true;
            Set(arr, 0);
        }

        public VocsItem GetItem(int line)
        {
            if (Items.TryGetValue((ushort)line, out VocsItem item))
                return item;

            return null;
        }

        public byte[] GetByteArr()
        {
            List<byte> list = new List<byte>();
            foreach (KeyValuePair<ushort, VocsItem> pair in Items)
            {
                list.AddRange(pair.Value.GetByteArr());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the record of the single item with that line, or null if there is none. For
        /// V1NDx the record carries no line.
        /// </summary>
        public byte[] GetByteArr(int line, bool includeIndex)
        {
            VocsItem item = GetItem(line);

            if (item == null)
            {
                return null;
            }

            return item.GetByteArr();
        }

        public void Set(byte[] arr, int line)
        {
            // Buffers shorter than 4 bytes are ignored, and the existing items stay.
            if (arr == null || arr.Length < 4)
                return;

            int start = 0;
            // Create returns null once less than one record's worth of bytes remains, which ends
            // the loop and drops a short tail. Example: a 13-byte V1ND0 buffer yields records at 0
            // and 6, then 12 + 6 > 13 stops the loop.
            while(start < arr.Length)
            {
                // In V1NDx items have no line field, so the first item takes the given line and each
                // later item the next one.
                VocsItem item = VocsItem.Create(ConfigVersion, arr, ref start, line++);
                if (item == null)
                    break;

                // A repeated line replaces the earlier item.
                Items[item.Line] = item;
            }
        }

        /// <summary>
        /// Add one item to the collection.
        /// </summary>
        public void AddItem(byte[] arr, int line)
        {
            int start = 0;
            VocsItem item = VocsItem.Create(ConfigVersion, arr, ref start, line);
            if (item != null)
            {
                // Unlike Set, Dictionary.Add throws ArgumentException when the line is already
                // present. A null or too-short buffer adds nothing.
                Items.Add(item.Line, item);
            }
        }
    }

    public class VocsItem
    {

        /// <summary>
        /// Stored so that GetByteArr writes the same layout the item was read with.
        /// </summary>
        public VocsConfig.ConfigVersionEn ConfigVersion { get; set; }

        /// <summary>
        /// Content line set by platform.
        /// </summary>
        public ushort Line { get; set; }

        /// <summary>
        /// When SubSampling is set to 0 there is no sub-sampling and we have a 1:1 ratio
        /// lt: h_subsampling = -1 rt:h_subsampling = +1 no: h_subsampling = 0
        /// </summary>
        public short SubSampling { get; set; }

        /// <summary>
        /// There is summing resampling along lines and there is double summing along columns.
        /// upper_row: v_divider  lower_row: v_divider
        /// </summary>
        public short Scale { get; set; }

        /// <summary>
        /// Current contributing columns
        /// TopRowAdd
        /// BottomRowAdd
        /// TopRowSub
        /// BottomRowSub
        /// </summary>
        public ushort Flags { get; set; }

        /// <summary>
        /// Reads fields at offsets relative to start and then moves start past the record, so
        /// repeated calls walk a buffer. Only Create checks bounds. V2 reads 8 of its 10 bytes and
        /// steps over the last two.
        /// </summary>
        public VocsItem(VocsConfig.ConfigVersionEn version, byte[] arr, ref int start, int line)
        {
            ConfigVersion = version;

            switch(version)
            {
                case VocsConfig.ConfigVersionEn.V1NDx:
                    Line = (ushort)line;
                    SubSampling = ConvertArray.ToInt16(arr, start);
                    Scale = ConvertArray.ToInt16(arr, start + 2);
                    break;
                case VocsConfig.ConfigVersionEn.V1ND0:
                    Line = ConvertArray.ToUInt16(arr, start);
                    SubSampling = ConvertArray.ToInt16(arr, start + 2);
                    Scale = ConvertArray.ToInt16(arr, start + 4);
                    break;
                case VocsConfig.ConfigVersionEn.V2:
                    Line = ConvertArray.ToUInt16(arr, start);
                    SubSampling = ConvertArray.ToInt16(arr, start + 2);
                    Scale = ConvertArray.ToInt16(arr, start + 4);
                    Flags = ConvertArray.ToUInt16(arr, start + 6);
                    break;
            }

            start += GetPayloadLength(version);
        }

        /// <summary>
        /// Returns null for a null buffer or when the record would run past the end. Only V1NDx
        /// uses line; the other versions read the line from the data.
        /// </summary>
        public static VocsItem Create(VocsConfig.ConfigVersionEn version, byte[] arr, ref int start, int line)
        {
            if (arr == null)
                return null;

            if (arr.Length < start + GetPayloadLength(version))
                return null;

            return new VocsItem(version, arr, ref start, line);
        }

        /// <summary>
        /// Signed fields are cast to ushort, which in the default unchecked context keeps the bit
        /// pattern, so SubSampling -1 is written as 0xFFFF. V1NDx leaves out Line, and V2 leaves
        /// bytes 8-9 zero.
        /// </summary>
        public byte[] GetByteArr()
        {
            byte[] arr = new byte[GetPayloadLength(ConfigVersion)];

            switch(ConfigVersion)
            {
                case VocsConfig.ConfigVersionEn.V1NDx:
                    ConvertArray.FromUInt16(ref arr, 0, (ushort)SubSampling);
                    ConvertArray.FromUInt16(ref arr, 2, (ushort)Scale);
                    break;

                case VocsConfig.ConfigVersionEn.V1ND0:
                    ConvertArray.FromUInt16(ref arr, 0, Line);
                    ConvertArray.FromUInt16(ref arr, 2, (ushort)SubSampling);
                    ConvertArray.FromUInt16(ref arr, 4, (ushort)Scale);
                    break;
                case VocsConfig.ConfigVersionEn.V2:
                    ConvertArray.FromUInt16(ref arr, 0, Line);
                    ConvertArray.FromUInt16(ref arr, 2, (ushort)SubSampling);
                    ConvertArray.FromUInt16(ref arr, 4, (ushort)Scale);
                    ConvertArray.FromUInt16(ref arr, 6, Flags);
                    break;
            }
            return arr;
        }

        /// <summary>
        /// Record sizes in bytes per version; a value outside the three named members gives 0.
        /// </summary>
        public static int GetPayloadLength(VocsConfig.ConfigVersionEn version)
        {
            switch(version)
            {
                case VocsConfig.ConfigVersionEn.V1NDx: return 4;
                case VocsConfig.ConfigVersionEn.V1ND0: return 6;
                case VocsConfig.ConfigVersionEn.V2: return 10;
            }

            return 0;
        }
    }
}
