/*
 * Decodes an iSCSI multipath state value into per-connection groups and turns them into a tree of
 * ValueViewItem rows for display. The outer constructor scans top-level records for tag 0x8000 and
 * gives each payload to ConfIscsiMultipathStateGroup, which reads its own tagged fields into
 * properties. Parsing is lenient: a bad length stops the scan but keeps whatever was already read,
 * and failed address conversions are ignored, so a partial value still produces a view.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using Britetec.VidosLite.ConfigManager.Utility;
	using Britetec;

	public class ConfIscsiMultipathState : IValueView, IReflectionAware
	{
		public string[,] VVItems
		{
			get
			{
				return new string[0, 0];
			}
		}

		/// <summary>
		/// Produces either one "No active connection" row or one expanded row per group, labelled
		/// by its zero-based position such as " [0]", with five child rows. The state is passed as
		/// the raw enum value, not through ConnectionStateString.
		/// </summary>
		public static List<ValueViewItem> GetValueViewItems(Byte[] value)
		{
			ConfIscsiMultipathState dest = new ConfIscsiMultipathState(value);

			List<ValueViewItem> itemList = new List<ValueViewItem>();

			if (dest.NoActiveConnection)
			{
				ValueViewItem item = new ValueViewItem(
					"No active connection",
					"");
				itemList.Add(item);
			}
			else
			{
				int index = 0;
				foreach (ConfIscsiMultipathStateGroup group in dest.Groups)
				{

					ValueViewItem item = new ValueViewItem(
						string.Format(" [{0}]", index),
						"");

					item.Expand = true;
					item.Nodes = new List<ValueViewItem>();

					item.Nodes.Add(new ValueViewItem(
						"MainPathIP",
						group.MainPathIP
						));

					item.Nodes.Add(new ValueViewItem(
						"ConnectedIP",
						group.ConnectedIP
						));

					item.Nodes.Add(new ValueViewItem(
						"ConnectionStateted",
						group.ConnectionStatete
						));

					item.Nodes.Add(new ValueViewItem(
						"TargetIndex",
						group.TargetIndex
						));

					item.Nodes.Add(new ValueViewItem(
						"MultipathSupport",
						group.MultipathSupport
						));
					itemList.Add(item);

					index++;
				}
			}



			return itemList;
		}

		public bool NoActiveConnection
		{
			get;
			private set;
		}

		public List<ConfIscsiMultipathStateGroup> Groups
		{
			get;
			private set;
		} = new List<ConfIscsiMultipathStateGroup>();

		public ConfIscsiMultipathState(byte[] arr)
		{
			// Null or shorter input leaves NoActiveConnection false and Groups empty, so the view
			// shows no rows at all.
			if (arr == null || arr.Length < 4)
				return;

			// When the 16-bit value at offset 2 equals 4, the value counts as having no active
			// connection and no records are parsed.
			if (ConvertArray.ToUInt16(arr, 2) == (ushort)4)
			{
				NoActiveConnection = true;
				return;
			}

			int indexEnd = 0;
			while (indexEnd < arr.Length)
			{
				if (arr.Length - indexEnd < 4)
					break;
				// Each record starts with a total length that includes its four-byte header. A
				// length below 4 or past the array end stops the scan, and records with other tags
				// are stepped over by the same length.
				int len = ConvertArray.ToInt16(arr, indexEnd);
				if (len < 4 || len > arr.Length - indexEnd)
					break;
				ushort tag = ConvertArray.ToUInt16(arr, indexEnd + 2);
				switch (tag)
				{
					case 0x8000:
						{
							// The group sees only the payload, starting after the four header
							// bytes and len - 4 bytes long.
							ConfIscsiMultipathStateGroup group = new ConfIscsiMultipathStateGroup(arr, indexEnd + 4, len - 4);
							Groups.Add(group);
						}
						break;
				}
				indexEnd += len;
			}
		}
	}

	public class ConfIscsiMultipathStateGroup
	{
		public string MainPathIP
		{
			get;
			private set;
		} = "";

		public string ConnectedIP
		{
			get;
			private set;
		} = "";

		public ConfIscsiMultipathStateConnectionStateEn ConnectionStatete
		{
			get;
			private set;
		} = ConfIscsiMultipathStateConnectionStateEn.Offline;

		public uint TargetIndex
		{
			get;
			private set;
		}

		public bool MultipathSupport
		{
			get;
			private set;
		}

		/// <summary>
		/// Looks the text up under the fixed context name "ConfIscsiMultipathStateGroup".
		/// </summary>
		private string tr(string text)
		{
			return Translator.Translate("ConfIscsiMultipathStateGroup", text);
		}


		public ConfIscsiMultipathStateGroup(byte[] arr, int startIndex, int len)
		{
			Parse(arr, startIndex, len);
		}

		/// <summary>
		/// Walks records inside the range from startIndex to startIndex + len and stops at the
		/// first malformed length, so fields not yet read keep their defaults: empty strings,
		/// Offline, 0 and false.
		/// </summary>
		private void Parse(byte[] arr, int startIndex, int len)
		{
			IPAddress ipAddress;
			for (int index = startIndex; index < startIndex + len; )
			{
				ipAddress = null;
				int count = ConvertArray.ToInt16(arr, index);
				if (count < 4 || count > startIndex + len - index)	// Erroresult
					return;
				
				ConfIscsiMultipathStateTagsEn tag = (ConfIscsiMultipathStateTagsEn)ConvertArray.ToUInt16(arr, index + 2);
				switch (tag)
				{
					case ConfIscsiMultipathStateTagsEn.MainPathIP:
						try
						{
							// The whole payload goes to IPAddress, so 4 bytes give IPv4 and 16
							// give IPv6; any other length throws, and the empty catch leaves the
							// property unchanged.
							ipAddress = new IPAddress(ConvertArray.GetSub(arr, index + 4, count - 4));
							MainPathIP = ipAddress.ToString();
						}
						catch { }
						break;

					case ConfIscsiMultipathStateTagsEn.ConnectedIP:
						try
						{
							ipAddress = new IPAddress(ConvertArray.GetSub(arr, index + 4, count - 4));
							this.ConnectedIP = ipAddress.ToString();
						}
						catch { }
						break;

					case ConfIscsiMultipathStateTagsEn.ConnectionState:
						ConnectionStatete = (ConfIscsiMultipathStateConnectionStateEn)ConvertArray.ToUInt32(arr, index + 4);
						break;

					case ConfIscsiMultipathStateTagsEn.TargetIndex:
						TargetIndex = ConvertArray.ToUInt32(arr, index + 4);
						break;

					case ConfIscsiMultipathStateTagsEn.MultipathSupport:
						// Only the exact value 1 means supported; any other number reads as false.
						MultipathSupport = 1u == ConvertArray.ToUInt32(arr, index + 4);
						break;
				}

				index += count;
			}
		}

		/// <summary>
		/// Maps the state to a translated label through tr; a value without a case returns an empty
		/// string.
		/// </summary>
		public string ConnectionStateString()
		{
			switch (ConnectionStatete)
			{
				case ConfIscsiMultipathStateConnectionStateEn.CheckFailed:
					return tr("Check Failed");

				case ConfIscsiMultipathStateConnectionStateEn.Closing:
					return tr("Closing");

				case ConfIscsiMultipathStateConnectionStateEn.NonOptimized:
					return tr("Non optimized");

				case ConfIscsiMultipathStateConnectionStateEn.AlternatePathUnoptimized:
					return tr("Alternate path unoptimized");

				case ConfIscsiMultipathStateConnectionStateEn.AlternatePathOptimized:
					return tr("Alternate path optimized");

				case ConfIscsiMultipathStateConnectionStateEn.MainIP:
					return tr("Main IP address");

				case ConfIscsiMultipathStateConnectionStateEn.Offline:
					return tr("Offline");
			}
			return "";
		}
	}
}
