/*
 * Reads and writes a fixed-layout account record: a 4-byte type, a 32-byte UTF-8 name, a 64-byte
 * user name, a 32-byte password, a 64-byte path, a 64-byte URL and an optional 4-byte flags value.
 * Set remembers the incoming array length, and GetByteArr builds an array of that same length, or
 * 264 bytes if Set never stored one. Flags are written only when FlagsAvailable is true, which Set
 * makes so for arrays of at least 264 bytes. VVItems pairs display labels with member names for
 * RcppValueView.Get.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAccountSettings : IValueView, IReflectionAware
	{
		public UInt16	Index;
		public UInt32	Type;
		public string	Name			= "";
		public string	UserName		= "";
		public string	Password		= "";
		public string	Path			= "";
		public string	URL				= "";
		
		public ConfAccountSettingsFlagsEn Flags;

		public string FlagsString
		{
			get
			{
				return EnumTools.GetStringSetFlagsFromIntEnumValue<ConfAccountSettingsFlagsEn>(this.Flags, ',');
			}
		}

		/// <summary>
		/// Length of the last array Set accepted; zero means none, so GetByteArr falls back to the
		/// full layout.
		/// </summary>
		private int m_arrLength = 0;
		public bool FlagsAvailable = false;


		public string[,] VVItems
		{
			get { return new string[,] { { "Type", "Type" }, { "Name", "Name" }, { "User Name", "UserName" }, { "Password", "Password" }, { "Path", "Path" }, { "URL", "URL" }, { "Flags", "FlagsString" }, { "FlagsAvailable", "FlagsAvailable" }}; }
		}

		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			// Index 0 is used, so an empty name falls back to the account name for index 0.
			ConfAccountSettings cas = new ConfAccountSettings(value, 0);
			return RcppValueView.Get(typeof(ConfAccountSettings), cas);
		}


		public ConfAccountSettings(byte[]arr, ushort index)
		{
			// Index must be assigned before Set, because an empty decoded name is replaced by the
			// name looked up for this index.
			Index = index;
			Set(arr);
		}

		public byte[] GetByteArr()
		{
			if (m_arrLength == 0)	// set in Set(byte[]) until special treatment is implemented here
			{
				m_arrLength = 264;	// must be adjusted on extending the structure
			}
			byte[] arr = new byte[m_arrLength];
			int nOffs = 0;

			ConvertArray.FromUInt32(ref arr, nOffs, Type);
			nOffs += 4;

            if (Name.Length > 0)
            {
                if (Name.Length > 32)
                {
                    // Truncating reassigns the field itself, so the object keeps the shortened
                    // string after serializing; the fields below behave the same way.
                    Name = Name.Substring(0, 32);
                }
                var unicodeEncoder = System.Text.Encoding.Unicode;
                // Name is stored as UTF-8, unlike the other strings; the encoded bytes are cut at
                // a character boundary to fit the 32-byte slot.
                byte[] converted = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, unicodeEncoder.GetBytes(Name));
                int nNameLen = Math.Min(converted.Length, 32);
                // Example: if a two-byte character has its lead byte at 31 and its continuation
                // byte at 32, then converted[32] matches 10xxxxxx and nNameLen drops to 31. Only
                // bytes 0 to 30 are copied, so the broken character is left out.
                while (nNameLen > 0 && nNameLen < converted.Length && (converted[nNameLen] & 0xC0) == 0x80)
                {
                    nNameLen--;
                }
                ConvertArray.Copy(ref arr, nOffs, nNameLen, converted);
            }
            nOffs += 32;

			if (UserName.Length > 0)
			{
				if (UserName.Length > 64)
				{
					UserName = UserName.Substring(0, 64);
				}
				ConvertArray.FromString(ref arr, nOffs, UserName.Length, UserName);
			}
			nOffs += 64;

			if (Password.Length > 0)
			{
				if (Password.Length > 32)
				{
					Password = Password.Substring(0, 32);
				}
				ConvertArray.FromString(ref arr, nOffs, Password.Length, Password);
			}
			nOffs += 32;

			if (Path.Length > 0)
			{
				if (Path.Length > 64)
				{
					Path = Path.Substring(0, 64);
				}
				ConvertArray.FromString(ref arr, nOffs, Path.Length, Path);
			}
			nOffs += 64;

			if (URL.Length > 0)
			{
				if (URL.Length > 64)
				{
					URL = URL.Substring(0, 64);
				}
				ConvertArray.FromString(ref arr, nOffs, URL.Length, URL);
			}
			nOffs += 64;

			if (FlagsAvailable)
			{
				ConvertArray.FromUInt32(ref arr, nOffs, (UInt32)Flags);
			}

			return arr;
		}

		public void Set(byte[] arr)
		{
			// Null or arrays under 22 bytes leave every field and the stored length unchanged.
			if (arr == null || arr.Length < 22)
			{
				return;
			}
			m_arrLength = arr.Length;
			int nOffs = 0;

			Type = ConvertArray.ToUInt32(arr, nOffs);
			nOffs += 4;

			Name = ConvertArray.ToStringFromUTF8(arr, nOffs, 32);
			if (string.IsNullOrEmpty(Name))
			{
				Name = DynLayout.StorageAccounts.GetAccountName(Index);
			}
			nOffs += 32;

			UserName = ConvertArray.ToString(arr, nOffs, 64);
			nOffs += 64;

			Password = ConvertArray.ToString(arr, nOffs, 32);
			nOffs += 32;

			Path = ConvertArray.ToString(arr, nOffs, 64);
			nOffs += 64;

			URL = ConvertArray.ToString(arr, nOffs, 64);
			nOffs += 64;

			// The string fields end at offset 260 (4+32+64+32+64+64), so the flags occupy bytes
			// 260 to 263.
			if (arr.Length >= 264)
			{
				Flags = (ConfAccountSettingsFlagsEn)ConvertArray.ToUInt32(arr, nOffs);
				FlagsAvailable = true;
			}
		}
	}
}
