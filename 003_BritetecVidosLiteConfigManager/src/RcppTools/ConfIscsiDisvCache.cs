/*
 * Parses a nested tag-length-value discovery-cache value into a tree of objects: cache, entries,
 * LUN groups and path groups. Each level walks its byte range and reads a 16-bit total length,
 * which includes the four-byte header, followed by a 16-bit tag. It checks that the payload fits,
 * then either decodes a leaf value or passes the payload range to the next level's Create. A bad
 * header, a failing child, or an unknown tag at the cache or LUN-group level makes Create return
 * null, so the caller gets either the whole tree or nothing.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using Britetec.VidosLite.ConfigManager.Utility;

	internal class ConfIscsiDisvCache
	{
		public enum ConfIscsiDisvCacheTagEn : ushort
		{
			CacheEntry = 0x8009,
		}

		/// <summary>
		/// Assigned only by Create, so CacheEntries is null on an instance built with the default
		/// constructor.
		/// </summary>
		List<ConfIscsiDisvCacheEntry> m_items;
		public List<ConfIscsiDisvCacheEntry> CacheEntries
		{
			get
			{
				return m_items;
			}
		}

		/// <summary>
		/// Parsing starts at offset 0 and indexEnd is an exclusive end. If indexEnd exceeds the
		/// array length, or the array is null, the result is null before any record is read.
		/// </summary>
		public static ConfIscsiDisvCache Create(byte[] arr, int indexEnd)
		{
			if (arr == null || indexEnd > arr.Length)
				return null;
			ConfIscsiDisvCache dest = new ConfIscsiDisvCache();
			int index = 0;
			dest.m_items = new List<ConfIscsiDisvCacheEntry>();
			while (index < indexEnd)
			{
				if (indexEnd - index < 4)
					return null;

				// The stored length counts its own four header bytes, so a stored 16 leaves len 12
				// payload bytes; a stored value below 4 gives a negative len, which is rejected
				// below.
				int len = ConvertArray.ToInt16(arr, index) - 4;
				index += 2;

				// A tag value outside the enum still casts without error but falls to the default
				// case, which fails the whole cache.
				ConfIscsiDisvCacheTagEn tag = (ConfIscsiDisvCacheTagEn)((ushort)ConvertArray.ToInt16(arr, index));
				index += 2;

				// Keeping len within the remaining range stops the child parser and the index step
				// from running past indexEnd.
				if (len < 0 || len > indexEnd - index)
					return null;

				switch (tag)
				{
					case ConfIscsiDisvCacheTagEn.CacheEntry:
						{
							// The child parses exactly the payload range, from index to index +
							// len, and its null result rejects the whole cache.
							ConfIscsiDisvCacheEntry next = ConfIscsiDisvCacheEntry.Create(arr, index, index + len);
							if (next == null)
								return null;

							dest.m_items.Add(next);
							index += len;
						} break;

					default: return null;
				}
			}
			return dest;
		}
	}

	internal class ConfIscsiDisvCacheEntry
	{
		public enum ConfIscsiDisvCacheTagEn : ushort
		{
			LunGroup = 0x8008,
			TargetIp = 0x000a,
			TargetId = 0x000b,
			Iqn = 0x000c,
			ExternalInstance = 0x000d
		}

		List<ConfIscsiDisvCacheLunGroup> m_items;
		/// <summary>
		/// Fields whose tags never appear keep these defaults: empty strings and zero indices.
		/// </summary>
		string m_ip = "";
		uint m_targetIdx;
		string m_iqn = "";
		uint m_externalInstance;


		public List<ConfIscsiDisvCacheLunGroup> LunGroups
		{
			get
			{
				return m_items;
			}
		}
		public string IP
		{
			get
			{
				return m_ip;
			}
		}
		public uint TargetIdx
		{
			get
			{
				return m_targetIdx;
			}
		}
		public string IQN
		{
			get
			{
				return m_iqn;
			}
		}
		public uint ExternalInstance
		{
			get
			{
				return m_externalInstance;
			}
		}

		/// <summary>
		/// Unlike the cache level, an entry ignores unknown tags. They are stepped over by the
		/// shared index += len after the switch, which also advances past every known record.
		/// </summary>
		public static ConfIscsiDisvCacheEntry Create(byte[] arr, int index, int indexEnd)
		{
			ConfIscsiDisvCacheEntry dest = new ConfIscsiDisvCacheEntry();
			dest.m_items = new List<ConfIscsiDisvCacheLunGroup>();
			while (index < indexEnd)
			{
				if (indexEnd - index < 4)
					return null;

				int len = ConvertArray.ToInt16(arr, index) - 4;
				index += 2;

				ConfIscsiDisvCacheTagEn tag = (ConfIscsiDisvCacheTagEn)((ushort)ConvertArray.ToInt16(arr, index));
				index += 2;

				if (len < 0 || len > indexEnd - index)
					return null;

				switch (tag)
				{
					case ConfIscsiDisvCacheTagEn.TargetIp:
						{
							// A 4-byte payload is an IPv4 address; a 20-byte payload carries an
							// IPv6 address in its first 16 bytes, and IPAddress throws for a
							// length it cannot accept, which becomes null.
							if (len == 4)
							{
								byte[] ip = new byte[4];
								Array.Copy(arr, index, ip, 0, 4);
								IPAddress ipAddress;
								try
								{
									ipAddress = new IPAddress(ip);
								}
								catch
								{
									return null;
								}
								dest.m_ip = ipAddress.ToString();
							}
							else if (len == 20)
							{
								byte[] ip = new byte[16];
								Array.Copy(arr, index, ip, 0, 16);
								IPAddress ipAddress;
								try
								{
									ipAddress = new IPAddress(ip);
								}
								catch
								{
									return null;
								}
								dest.m_ip = ipAddress.ToString();
							}
							else
							{
								return null;
							}
						} break;

					case ConfIscsiDisvCacheTagEn.TargetId:
						{
							// Reads the first four payload bytes as an unsigned value through
							// ConvertArray; ExternalInstance below is read the same way.
							dest.m_targetIdx = ConvertArray.ToUInt32(arr, index);
						} break;

					case ConfIscsiDisvCacheTagEn.Iqn:
						{
							// The IQN string is decoded from the full payload length.
							dest.m_iqn = ConvertArray.ToString(arr, index, len);
						} break;

					case ConfIscsiDisvCacheTagEn.ExternalInstance:
						{
							dest.m_externalInstance = ConvertArray.ToUInt32(arr, index);
						} break;

					case ConfIscsiDisvCacheTagEn.LunGroup:
						{
							// A LUN group whose own parse fails makes the whole entry, and so the
							// cache, fail.
							ConfIscsiDisvCacheLunGroup next = ConfIscsiDisvCacheLunGroup.Create(arr, index, index + len);
							if (next == null)
								return null;

							dest.m_items.Add(next);
						} break;
				}
				index += len;
			}

			if (index != indexEnd)
				return null;

			return dest;
		}
	}

	internal class ConfIscsiDisvCacheLunGroup
	{
		public enum ConfIscsiDisvCacheLunGroupTagEn : ushort
		{
			PathGroup = 0x8004,

		}

		List<ConfIscsiDisvCachePathGroup> m_items;

		public List<ConfIscsiDisvCachePathGroup> PathGroups
		{
			get
			{
				return m_items;
			}
		}
		/// <summary>
		/// Accepts only PathGroup records; any other tag, or a path group that fails to parse,
		/// returns null for this LUN group.
		/// </summary>
		public static ConfIscsiDisvCacheLunGroup Create(byte[] arr, int index, int indexEnd)
		{
			ConfIscsiDisvCacheLunGroup dest = new ConfIscsiDisvCacheLunGroup();
			dest.m_items = new List<ConfIscsiDisvCachePathGroup>();
			while (index < indexEnd)
			{
				if (indexEnd - index < 4)
					return null;

				int len = ConvertArray.ToInt16(arr, index) - 4;
				index += 2;

				ConfIscsiDisvCacheLunGroupTagEn tag = (ConfIscsiDisvCacheLunGroupTagEn)((ushort)ConvertArray.ToInt16(arr, index));
				index += 2;

				if (len < 0 || len > indexEnd - index)
					return null;

				switch (tag)
				{

					case ConfIscsiDisvCacheLunGroupTagEn.PathGroup:
						{
							ConfIscsiDisvCachePathGroup next = ConfIscsiDisvCachePathGroup.Create(arr, index, index + len);
							if (next == null)
								return null;
							dest.m_items.Add(next);
							index += len;
						} break;

					default: return null;
				}
			}

			return dest;
		}
	}

	internal class ConfIscsiDisvCachePathGroup
	{
		public enum ConfIscsiDisvCachePathGroupTagEn : ushort
		{
			PathIp = 0x0005,
			LunNr = 0x0006,
			Flags = 0x0007
		}

		string m_ip = "";
		uint m_lunNr;
		uint m_flags;

		public string IP
		{
			get
			{
				return m_ip;
			}
		}
		public uint LunNr
		{
			get
			{
				return m_lunNr;
			}
		}
		public uint Flags
		{
			get
			{
				return m_flags;
			}
		}

		/// <summary>
		/// Leaf level of the tree: it fills IP, LunNr and Flags from their tags, skips unknown
		/// tags, and returns null only for a bad header or an unusable address payload.
		/// </summary>
		public static ConfIscsiDisvCachePathGroup Create(byte[] arr, int index, int indexEnd)
		{
			ConfIscsiDisvCachePathGroup dest = new ConfIscsiDisvCachePathGroup();
			while (index < indexEnd)
			{
				if (indexEnd - index < 4)
					return null;

				int len = ConvertArray.ToInt16(arr, index) - 4;
				index += 2;

				ConfIscsiDisvCachePathGroupTagEn tag = (ConfIscsiDisvCachePathGroupTagEn)((ushort)ConvertArray.ToInt16(arr, index));
				index += 2;

				if (len < 0 || len > indexEnd - index)
					return null;

				switch (tag)
				{
					case ConfIscsiDisvCachePathGroupTagEn.PathIp:
						{
							// Same address-length rule as the entry's TargetIp record: 4 bytes for
							// IPv4, 20 bytes with the IPv6 address in the first 16, and any other
							// length rejects the path group.
							if (len == 4)
							{
								byte[] ip = new byte[len];
								Array.Copy(arr, index, ip, 0, len);
								IPAddress ipAddress;
								try
								{
									ipAddress = new IPAddress(ip);
								}
								catch
								{
									return null;
								}
								dest.m_ip = ipAddress.ToString();
							}
							else if (len == 20)
							{
								byte[] ip = new byte[16];
								Array.Copy(arr, index, ip, 0, 16);
								IPAddress ipAddress;
								try
								{
									ipAddress = new IPAddress(ip);
								}
								catch
								{
									return null;
								}
								dest.m_ip = ipAddress.ToString();
							}
							else
							{
								return null;
							}
						} break;

					case ConfIscsiDisvCachePathGroupTagEn.LunNr:
						{
							dest.m_lunNr = ConvertArray.ToUInt32(arr, index);
						} break;

					case ConfIscsiDisvCachePathGroupTagEn.Flags:
						{
							dest.m_flags = ConvertArray.ToUInt32(arr, index);
						} break;
				}
				index += len;
			}
			return dest;
		}
	}
}
