/*
 * Reads a tagged CloudWatch settings block through TaggedConfig. It supplies two tables that pick,
 * per tag ID, the parser used to read a value and the converter used to write it back. Five tags
 * are strings handled as PString, and Enable is handled as Boolean. The indexer, GetTagName and
 * GetAvailableTags all work on the Tags collection that the base class fills from the bytes given
 * to the constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfCloudWatchSettings : TaggedConfig
    {
        /// <summary>
        /// Returns the first tag whose ID matches, or the default value of Tag when none does.
        /// </summary>
        public Tag this[TagID key] => Tags.FirstOrDefault(x => x.TagID == (ushort)key);

        protected override Dictionary<ushort, BinUtil.ParseDelegate> ParserByTag => m_parserByTag;
        /// <summary>
        /// Both tables list the same six tag IDs with matching data types, so each tag that can be
        /// parsed can also be converted back.
        /// </summary>
        private Dictionary<ushort, BinUtil.ParseDelegate> m_parserByTag = new Dictionary<ushort, BinUtil.ParseDelegate>() {
			{(ushort)TagID.AccessKey, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.AccessKeySecret, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Region, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Streamname, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Group, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Enable, BinUtil.Parsers[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Boolean]}};

        protected override Dictionary<ushort, BinUtil.ToArrayDelegate> ConverterByTag => m_converterByTag;
        private Dictionary<ushort, BinUtil.ToArrayDelegate> m_converterByTag = new Dictionary<ushort, BinUtil.ToArrayDelegate>() {
			{(ushort)TagID.AccessKey, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.AccessKeySecret, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Region, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Streamname, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Group, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.PString]},
			{(ushort)TagID.Enable, BinUtil.Converters[Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType.Boolean]}};
        /// <summary>
        /// The tag IDs are not contiguous. Access_Key and Access_Key_Secret are aliases holding the
        /// same values as AccessKey and AccessKeySecret.
        /// </summary>
        public enum TagID : ushort
        {
            AccessKey = 8,
            AccessKeySecret = 9,
            Region = 11,
            Streamname = 14,
            Group = 16,
            Enable = 17,
            Access_Key = AccessKey,
            Access_Key_Secret = AccessKeySecret
        }

        public ConfCloudWatchSettings(byte[] data) : base(data) { }

        protected override string GetTagName(Tag tag) 
        {
            // The numeric ID always appears. An ID of 20, which has no member, yields just "[20] "
            // because GetName returns null and any exception is swallowed.
            string tagName = $"[{tag.TagID}] ";
            try
            {
                // For IDs 8 and 9, either the original name or the alias may come back, since
                // GetName picks among members that share a value without a fixed rule.
                string id = System.Enum.GetName(typeof(TagID), tag.TagID);
                tagName += id;
            }
            catch
            {}
            return tagName;
        }

        /// <summary>
        /// Lazily casts every tag ID in the order of Tags, including IDs that have no named member.
        /// </summary>
        public IEnumerable<TagID> GetAvailableTags()
        {
            foreach(var tag in this.Tags)
            {
                yield return (TagID)tag.TagID;
            }
        }
    }
}
