/*
 * Metadata for one tree column: its configuration ids, the XML node and property it shows,
 * optional group and aux header texts, and the header it is attached to. Index is worked out again
 * on every read from the header's position in its tree's Columns, and is -1 when there is no
 * header or the header has no tree.
 */
using System;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class ColumnsDescriptor
    {
        public enum HeaderLevel
        {
            Group = 0,
            Aux = 1
        }

        public ColumnsDescriptor()
        {
        }

        /// <summary>
        /// Default to empty strings, so the IsNullOrEmpty checks in TryGetHeaderText and AutoSize
        /// treat unset texts as missing.
        /// </summary>
        public string AbsoluteCID = string.Empty;
        public string PageAbsoluteCID = string.Empty;
        public string GroupHeader = string.Empty;
        public string AuxHeader = string.Empty;
        public string IdIndex = string.Empty;
        public ConfigXmlNode XmlNode;
        public ColumnHeader Header;
        public DBProperty Property;
        public bool IsMaster;

        /// <summary>
        /// Returns false when the chosen text is null or empty. A level outside the enum leaves
        /// text null and also returns false.
        /// </summary>
        public bool TryGetHeaderText(HeaderLevel level, out string text)
        {
            text = null;
            switch (level)
            {
                case HeaderLevel.Group: text = GroupHeader; break;
                case HeaderLevel.Aux: text = AuxHeader; break;
                default: break;
            }
            return !string.IsNullOrEmpty(text);
        }


        public int Index
        {
            get
            {
                if (Header == null)
                {
                    return -1;
                }
                if (Header.AdvTree == null)
                {
                    return -1;
                }
                return Header.AdvTree.Columns.IndexOf(Header);
            }
        }
    }
}
