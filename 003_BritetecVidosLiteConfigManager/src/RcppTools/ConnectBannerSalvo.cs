/*
 * Parses and rebuilds a list of banner salvo assignments, each a 6-byte record of three 16-bit
 * values: line, position and salvo identifier. Set reads records until fewer than 6 bytes remain.
 * GetSalvo finds a record by line and position, and GetByteArray writes the records back in list
 * order.
 */
using Britetec.VidosLite.ConfigManager.Utility;

using System.Collections.Generic;


namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConnectBannerSalvo
	{
        public List<ConnectBannerSalvoItem> Items { get; private set; } = new List<ConnectBannerSalvoItem>();

		public ConnectBannerSalvo(byte[] arr)
		{
			Set(arr);
		}

		public void Set(byte[] arr)
		{
			if (arr == null || arr.Length < 2)
			{
				return;
			}

			int pos = 0;
			// Example: a 14-byte buffer gives two records; at pos 12, Create finds 12 + 6 > 14 and
			// returns null, so the last two bytes are dropped. Set appends without clearing Items.
			while (pos < arr.Length)
			{
				ConnectBannerSalvoItem connectBannerItem = ConnectBannerSalvoItem.Create(arr, ref pos);
				if (connectBannerItem == null)
				{
					break;
				}
                this.Items.Add(connectBannerItem);
			}
		}

		public ConnectBannerSalvoItem GetSalvo(ushort line, ushort position)
		{
			foreach (ConnectBannerSalvoItem banner in this.Items)
			{
				if (banner.Line == line && banner.Position == position)
				{
					// Returns the first match when several records share a line and position, and
					// null when none matches.
					return banner;
				}
			}
			return null;
		}


        public byte[] GetByteArray()
        {
            List<byte> data = new List<byte>();

            foreach (ConnectBannerSalvoItem b in this.Items)
            {
                data.AddRange(b.GetByteArray());
            }

            return data.ToArray();
        }

	}


    public class ConnectBannerSalvoItem
    {
        public ushort Line;
        public ushort Position;
        public ushort BannerSalvoIdentifier;

        public ConnectBannerSalvoItem(byte[] arr, ref int start)
        {
            Line = ConvertArray.ToUInt16(arr, start);
            // The shifts give offsets of 2 and 4 bytes.
            Position = ConvertArray.ToUInt16(arr, start + (1 << 1));
            BannerSalvoIdentifier = ConvertArray.ToUInt16(arr, start + (2 << 1));

            //advance position by 3 16-bit ints -> 6 bytes
            start = start + (3 << 1);
        }

        public static ConnectBannerSalvoItem Create(byte[] arr, ref int start)
        {
            if (arr == null || arr.Length < (start + (3 << 1)))
            {
                return null;
            }

            return new ConnectBannerSalvoItem(arr, ref start);
        }


        public byte[] GetByteArray()
        {
            List<byte> data = new List<byte>();
            // Writes the fields in the same order the parser reads them.
            data.AddRange(ConvertArray.FromUInt16(this.Line));
            data.AddRange(ConvertArray.FromUInt16(this.Position));
            data.AddRange(ConvertArray.FromUInt16(this.BannerSalvoIdentifier));
            return data.ToArray();
        }

    }
}
