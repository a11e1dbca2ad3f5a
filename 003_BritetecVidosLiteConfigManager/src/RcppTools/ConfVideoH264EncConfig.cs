/*
 * Presents an H.264 encoder configuration buffer as 11 profiles, numbered 0 to 10. Each profile
 * takes 12 bytes, read as three 32-bit values: mode, stream 1 and stream 2.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoH264EncConfig : IValueView, IReflectionAware
    {
        public byte[] m_value;

        public string[,] VVItems
        {
            get { return null; }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfVideoH264EncConfig confVideoH264EncConfig = new ConfVideoH264EncConfig(value);

            List<ValueViewItem> vvItems = new List<ValueViewItem>();

            int pos = 0;
            // Example: profile 3 starts at byte 36, and its stream values sit at 40 and 44.
            for (int i = 0; i <= 10; i++)
            {
                ValueViewItem item = new ValueViewItem("Profile " + i);
                item.Nodes = new List<ValueViewItem>();
                item.Nodes.Add(new ValueViewItem("Mode", confVideoH264EncConfig.Get(pos)));
                item.Nodes.Add(new ValueViewItem("Stream 1", confVideoH264EncConfig.Get(pos + 4)));
                item.Nodes.Add(new ValueViewItem("Stream 2", confVideoH264EncConfig.Get(pos + 8)));

                vvItems.Add(item);

                pos += 12;
            }

            return vvItems;
        }

        public ConfVideoH264EncConfig(byte[] arr)
        {
            m_value = arr;
        }

        public int Get(int index)
        {
            // A null buffer, or an offset at or past the end of the buffer, reads as 0.
            if (m_value == null || m_value.Length <= index)
            {
                return 0;
            }

            return ConvertArray.ToInt32(m_value, index);
        }
    }
}
