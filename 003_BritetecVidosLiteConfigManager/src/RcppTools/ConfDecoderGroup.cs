/*
 * Splits a decoder group value into ConfDecoderGroupItem records and joins them back into bytes.
 * Each record is a 6-byte header followed by 4 bytes per monitor. The constructor first walks the
 * data using the count byte at header offset 5. If that walk does not consume the bytes exactly,
 * it discards what it found and cuts the array into fixed 14- or 22-byte records instead.
 * GetByteArray writes the items back in order, dropping those without an address.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds the RCPP version of a decoder group.
    /// </summary>
    public class ConfDecoderGroup : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// Header size in bytes. The byte at offset headerSize - 1, which is the item's MaxScreens
        /// position, holds the monitor count that TryParse uses to size each record.
        /// </summary>
        public const int headerSize = 6;

        // Monitor settings
        public const int itemSize = 4;

        public string[,] VVItems { get { return new string[,] { }; } }
        /// <summary>
        /// Builds one node per item holding its IP and screen count, plus the start key and maximum
        /// number for each monitor from 1 to Screens.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfDecoderGroup cdg = new ConfDecoderGroup(value);
            List<ValueViewItem> items = new List<ValueViewItem>();

            int idx = 0;
            foreach (var item in cdg.Items)
            {
                ValueViewItem vi = new ValueViewItem(string.Format(" [{0}]", idx), "");
                vi.Expand = true;
                vi.Nodes = new List<ValueViewItem>();
                vi.Nodes.Add(new ValueViewItem("IP", item.IP));
                vi.Nodes.Add(new ValueViewItem("Screens", item.Screens));

                ValueViewItem sub = null;
                for (int i = 1; i <= item.Screens; i++)
                {
                    sub = new ValueViewItem(string.Format("Monitor {0}", i), "");
                    vi.Nodes.Add(sub);
                    sub.Expand = true;
                    sub.Nodes = new List<ValueViewItem>();
                    sub.Nodes.Add(new ValueViewItem("Start key", item.GetMonitorStartKey(i)));
                    sub.Nodes.Add(new ValueViewItem("Max. number", item.GetMonitorMaxNumber(i)));
                }
                items.Add(vi);
                idx++;
            }
            return items;
        }

        #region memberVariables
        private List<ConfDecoderGroupItem> m_items = new List<ConfDecoderGroupItem>();
        #endregion

        #region ctor
        public ConfDecoderGroup(byte[] arr)
        {
            // Null or empty input leaves the item list empty.
            if (arr == null || arr.Length == 0)
            {
                return;
            }
            if (TryParse(arr))
            {
                return;
            }
            // TryParse may add some items before it fails, so the list is cleared before the
            // fixed-size fallback.
            m_items.Clear();
            int sizeOfItem = 14; // Default dual monitor
            // Picks 14 when the length divides by 14, else 22 when it divides by 22, else 14. For
            // example, 44 bytes gives two 22-byte items and 154 bytes gives eleven 14-byte items.
            // 30 bytes gives two 14-byte items and ignores the last two bytes.
            int modSi1 = (arr.Length % 14); // Dual monitor
            if (modSi1 == 0)
            {
                sizeOfItem = 14;
            }
            else
            {
                int modSi2 = arr.Length % 22; // Quad monitor
                if (modSi2 == 0)
                {
                    sizeOfItem = 22;
                }
            }

            int items = arr.Length / sizeOfItem;
            int pos = 0;
            for (int i = 0; i < items; i++)
            {
                m_items.Add(new ConfDecoderGroupItem(ConvertArray.GetSub(arr, pos, sizeOfItem)));
                pos += sizeOfItem;
            }
        }

        private bool TryParse(byte[] arr)
        {
            int arrayPos = 0;

            while (arrayPos < arr.Length)
            {
                // Fails when the count byte of the next record lies past the end of the array.
                if (arr.Length <= (arrayPos + headerSize - 1))
                {
                    return false;
                }
                byte screens = arr[arrayPos + headerSize - 1];
                // A count of zero counts as a failed walk, so the fallback runs.
                if (screens == 0)
                {
                    return false;
                }
                // A count of 2 gives 6 + 8 = 14 bytes and a count of 4 gives 22, the same sizes
                // the fallback uses.
                int itemLength = headerSize + (itemSize * screens);
                if (arr.Length < (arrayPos + itemLength))
                {
                    return false;
                }
                m_items.Add(new ConfDecoderGroupItem(ConvertArray.GetSub(arr, arrayPos, itemLength)));
                arrayPos += itemLength;
            }
            // Reached only when the last record ends exactly at the end of the array.
            return true;
        }
        #endregion

        #region methods
        public byte[] GetByteArray()
        {
            List<byte> arr = new List<byte>();
            foreach (ConfDecoderGroupItem item in m_items)
            {
                if (string.IsNullOrEmpty(item.IP) || item.IP == "0.0.0.0")
                {
                    continue; // skip items without IP
                }
                // Zeroes the monitor entries beyond Screens. With MaxScreens 4, Screens 2 and a
                // 22-byte array, bytes 14 to 21 are cleared, while the record keeps its full
                // length in the output.
                if (item.Screens < item.MaxScreens)
                {
                    // Clear rest of RCPP-Entry
                    int endPos = headerSize + (4 * item.Screens);
                    System.Array.Clear(item.ValueArray, endPos, item.ValueArray.Length - endPos);
                }
                arr.AddRange(item.ValueArray);
            }
            return arr.ToArray();
        }
        #endregion

        #region properties
        public List<ConfDecoderGroupItem> Items
        {
            get
            {
                return m_items;
            }
        }
        #endregion
    }
}
