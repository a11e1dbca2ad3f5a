/*
 * Decodes and builds a fixed 140-byte iSCSI authentication record. Its first eight bytes hold the
 * address block: a big-endian integer, target index, flags and two port bytes. Byte 11 holds the
 * type, and two 64-byte string fields at offsets 12 and 76 hold user and password. Parse copies a
 * received record into the instance fields, and the static CreateDefaultEntry overloads return new
 * records that are zero except for the bytes they set.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	using System;
	using System.Text;
	using Britetec.VidosLite.ConfigManager.Utility;

    public class ConfIscsiAuth
    {


		public enum TypeEn : int
		{
			None = 0,
			Chap = 1,
		}
		public class Address
		{
			public int IpAddress;
			public byte TargetIndex;
			public byte Flags;
			public byte[] TargetPort = new byte[2];
		}

		public Address Addres = new Address();

		public TypeEn Type;

		public string User = "";
		public string Password = "";


		#region SWID1217464668
		public void Parse(byte[] valArr)
		{

			byte[] buf = new byte[4];

			// The four address bytes are read in big-endian order, so on little-endian hosts they
			// are reversed before BitConverter turns them into the integer.
			Array.Copy(valArr, 0, buf, 0, 4);

			if (BitConverter.IsLittleEndian == true)
				Array.Reverse(buf);
			Addres.IpAddress = BitConverter.ToInt32(buf, 0);


			Addres.TargetIndex = valArr[4];
			Addres.Flags = valArr[5];

			Addres.TargetPort[0] = valArr[6];
			Addres.TargetPort[1] = valArr[7];

			Type = TypeEn.None;
			User = "";
			Password = "";

			// A record shorter than 140 bytes keeps the decoded address but reports type None with
			// empty user and password.
			if (valArr == null || valArr.Length < 140)
				return;




			Type = (TypeEn)valArr[11];

			if (Type == TypeEn.Chap)
			{
				User = ConvertArray.ToString(valArr, 12, 64);
				Password = ConvertArray.ToString(valArr, 76, 64);
			}

		}

		public static byte[] CreateDefaultEntry(string user, string password)
		{
			byte[] auth = new byte[140];
			for (int i = 0; i < 5; i++)
				auth[i] = 0xff;
			// A non-empty password sets type Chap; an empty one leaves byte 11 at 0, which Parse
			// reads back as None.
			if (password.Length > 0)
				auth[11] = 0x01;

			ConvertArray.FromString(ref auth, 12, user.Length, user);
			ConvertArray.FromString(ref auth, 76, password.Length, password);
			return auth;
		}


		public static byte[] CreateDefaultEntry(uint addr, string user, string password)
		{
			byte[] auth = new byte[140];
			byte[] tmp = BitConverter.GetBytes(addr);
			Array.Copy(tmp, auth, 4);
			auth[4] = 0xff;
			if (password.Length > 0)
				auth[11] = 0x01;
			ConvertArray.FromString(ref auth, 12, user.Length, user);
			ConvertArray.FromString(ref auth, 76, password.Length, password);
			return auth;
		}
		#endregion SWID1217464668

    }
}
