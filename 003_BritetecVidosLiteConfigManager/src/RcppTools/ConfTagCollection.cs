/*
 * Holds an ordered list of ConfTag records, filled either by splitting a byte buffer with
 * ConfTag.Create or through the AddTag overloads. GetArray turns the list back into one buffer by
 * concatenating the records in list order. GetValueViewItems parses a buffer and shows each record
 * as a node " [n]" with its length, tag and payload.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfTagCollection : IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                // No fields are listed by name; the view is built by GetValueViewItems instead.
                return new string[0, 0];
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfTagCollection confTags = new ConfTagCollection(value);

            List<ValueViewItem> vvItems = new List<ValueViewItem>();
            int index = 0;
            foreach (ConfTag confTag in confTags.Tags)
            {
                ValueViewItem item = new ValueViewItem(string.Format(" [{0}]", index), "");
                item.Nodes = new List<ValueViewItem>();
                item.Nodes.Add(new ValueViewItem("Length", confTag.Length));
                item.Nodes.Add(new ValueViewItem("Tag", confTag.Tag));

                // GetValue returns null for a record with no payload, and that null is passed to
                // ToBinAscii as it is.
                item.Nodes.Add(new ValueViewItem("Payload", ConvertArray.ToBinAscii(confTag.GetValue())));

                vvItems.Add(item);

                index++;
            }

            return vvItems;
        }

        private List<ConfTag> m_tags = new List<ConfTag>();

        public List<ConfTag> Tags
        {
            get
            {
                return m_tags;
            }
        }

        public ConfTagCollection()
        {
        }

        public ConfTagCollection(byte[] arr)
        {
            Set(arr);
        }

        /// <summary>
        /// Appends to the tags already held, so call Clear first to replace them. Parsing stops at
        /// the first record that is too short or runs past the end, and keeps the records read
        /// before it.
        /// </summary>
        public void Set(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            int pos = 0;
            while (pos < arr.Length)
            {
                ConfTag confTag = ConfTag.Create(arr, ref pos);
                if (confTag == null)
                {
                    break;
                }
                m_tags.Add(confTag);
            }
        }

        public void AddTag(ushort tag)
        {
            m_tags.Add(new ConfTag(tag));
        }

        public void AddTag(ushort tag, uint payload)
        {
            m_tags.Add(new ConfTag(tag, payload));
        }

        public void AddTag(ushort tag, string payload)
        {
            m_tags.Add(new ConfTag(tag, payload));
        }

        public void AddTag(ushort tag, byte[] payload)
        {
            m_tags.Add(new ConfTag(tag, payload));
        }

        public byte[] GetArray()
        {
            byte[] arr = null;   // if the TagList is empty set null return value

            foreach (ConfTag confTag in m_tags)
            {
                if (arr == null)
                {
                    // With a single tag, the result is that tag's own array rather than a copy.
                    arr = confTag.GetArray();
                }
                else
                {
                    arr = ConvertArray.Concat(new byte[][] {
                        arr,
                        confTag.GetArray()});
                }
            }

            return arr;
        }

        public void Clear()
        {
            m_tags.Clear();
        }
    }
}
