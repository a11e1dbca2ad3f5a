/*
 * Tag-based form of the account settings. It gives TaggedConfig per-tag parser and converter
 * tables through the overridden properties, keyed by StorageAccounts.TagID values. Tags 1, 13 and
 * 15 are unsigned 32-bit values. Tag 7 is a boolean packed into bit 24 of a 32-bit value, and
 * every other listed tag is a string. The indexer writes through SetValue, and Get looks a tag up
 * by ID.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAccountSettings2 : TaggedConfig
	{
		//Overrides for easier access;
		//e.g.: 
		//confAccountSettings2[StorageAccounts.TagID.Name] = <new_name>;
		//Get(StorageAccounts.TagID.Name).Value;
		public object this[StorageAccounts.TagID key]
		{
			// Write-only; read values through Get.
			set
			{
				this.SetValue((UInt16)key, value);
			}
		}

		public Tag Get(StorageAccounts.TagID key)
		{
			// Returns the default value when the data held no tag with that ID.
			return Tags.FirstOrDefault(x => x.TagID == (UInt16)key);
		}
		//End of overrides
		//=====

		private Dictionary<UInt16, BinUtil.ParseDelegate> m_parserByTag = new Dictionary<ushort, BinUtil.ParseDelegate>()
		{
			{ 1		, BinUtil.Parsers[DataType.RCPP_UINT32] },
			{ 2		, BinUtil.Parsers[DataType.STRING] },
			{ 3		, BinUtil.Parsers[DataType.STRING] },
			{ 4		, BinUtil.Parsers[DataType.STRING] },
			{ 5		, BinUtil.Parsers[DataType.STRING] },
			{ 6		, BinUtil.Parsers[DataType.STRING] },
			{ 7		, x=> ((UInt32)BinUtil.Parsers[DataType.RCPP_UINT32](x) & (1<<24)) != 0 },
			{ 8		, BinUtil.Parsers[DataType.STRING] },
			{ 9		, BinUtil.Parsers[DataType.STRING] },
			{ 10	, BinUtil.Parsers[DataType.STRING] },
			{ 11	, BinUtil.Parsers[DataType.STRING] },
			{ 12	, BinUtil.Parsers[DataType.STRING] },
			{ 13	, BinUtil.Parsers[DataType.RCPP_UINT32] },
			{ 14	, BinUtil.Parsers[DataType.STRING] },
			{ 15	, BinUtil.Parsers[DataType.RCPP_UINT32] },
		};

		/// <summary>
		/// Must cover the same tag IDs as the parser table, with each tag encoded the way it is
		/// parsed.
		/// </summary>
		private Dictionary<UInt16, BinUtil.ToArrayDelegate> m_converterByTag = new Dictionary<ushort, BinUtil.ToArrayDelegate>()
		{
			{ 1		, BinUtil.Converters[DataType.RCPP_UINT32] },
			{ 2		, BinUtil.Converters[DataType.STRING] },
			{ 3		, BinUtil.Converters[DataType.STRING] },
			{ 4		, BinUtil.Converters[DataType.STRING] },
			{ 5		, BinUtil.Converters[DataType.STRING] },
			{ 6		, BinUtil.Converters[DataType.STRING] },
			{ 7		, (x, ms)=> 
			{
				bool useProxy=false;
				UInt32 converted = 0;
				// Any value whose text parses as true sets bit 24, so it writes 0x01000000
				// (16777216). False or text that does not parse writes 0.
				if (Boolean.TryParse(x.ToString(), out useProxy) && useProxy)
				{
					//this flag is stored in bit 24
					converted |= 1<<24;
				}
				BinUtil.Converters[DataType.RCPP_UINT32](converted, ms);
			} },
			{ 8		, BinUtil.Converters[DataType.STRING] },
			{ 9		, BinUtil.Converters[DataType.STRING] },
			{ 10	, BinUtil.Converters[DataType.STRING] },
			{ 11	, BinUtil.Converters[DataType.STRING] },
			{ 12	, BinUtil.Converters[DataType.STRING] },
			{ 13	, BinUtil.Converters[DataType.RCPP_UINT32] },
			{ 14	, BinUtil.Converters[DataType.STRING] },
			{ 15	, BinUtil.Converters[DataType.RCPP_UINT32] },
		};

		public ConfAccountSettings2(byte[] data) : base(data)
		{
		}

		protected override Dictionary<UInt16, BinUtil.ParseDelegate> ParserByTag
		{
			get
			{
				return m_parserByTag;
			}
		}

		protected override Dictionary<UInt16, BinUtil.ToArrayDelegate> ConverterByTag
		{
			get
			{
				return m_converterByTag;
			}
		}

		protected override string GetTagName(Tag tag)
		{
			// For example, tag 2 gives "[2] " followed by its enum name. An ID without a name
			// gives just the bracketed number, e.g. "[17] ", whether the lookup returns null or
			// throws.
			string result = string.Format("[{0}] ", tag.TagID);
			try
			{
				string name = Enum.GetName(typeof(StorageAccounts.TagID), tag.TagID);
				result += name;
			}
			catch
			{

			}
			return result;
		}

		public IEnumerable<StorageAccounts.TagID> GetAvailableTags()
		{
			// Yields IDs in the order of Tags, cast to TagID even where the enum has no member
			// with that value.
			foreach(var item in this.Tags)
			{
				yield return (StorageAccounts.TagID)item.TagID;
			}
		}
	}
}
