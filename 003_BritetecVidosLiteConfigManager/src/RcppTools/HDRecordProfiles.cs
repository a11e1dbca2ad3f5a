/*
 * Holds a fixed set of recording profiles, each stored as 56 bytes. Set builds all ten from one
 * buffer by passing it with the slot index to HDRecordProfile. Get joins each profile's bytes in
 * slot order. GetValueViewItems parses a buffer and gives one labelled view node per slot.
 */
using System.Web;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class HDRecordProfiles
	{
		public const int ProfileCount = 10;

		/// <summary>
		/// The slots stay null until a Set call succeeds.
		/// </summary>
		private HDRecordProfile[] m_profile = new HDRecordProfile[ProfileCount];
		public HDRecordProfile[] Profile
		{
			get { return m_profile; }
			set { m_profile = value; }
		}


		public HDRecordProfiles()
		{}
		
		public HDRecordProfiles(byte[] arr)
		{
			Set(arr);
		}

		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			HDRecordProfiles item = new HDRecordProfiles(value);
			if (item.Profile == null)
			{
				return null;
			}
			List<ValueViewItem> list = new List<ValueViewItem>();
			for (int i = 0; i < item.Profile.Length; i++)
			{
				ValueViewItem vi = new ValueViewItem("Profile " + (i + 1).ToString());
				vi.Nodes = RcppValueView.Get(typeof(HDRecordProfile), item.Profile[i]);
				list.Add(vi);
			}
			return list;
		}

		public void Set(byte[] arr)
		{
			// At least 10 * 56 = 560 bytes are needed. Shorter or null input leaves the slots as
			// they were.
			if (arr==null || arr.Length < 10*56)
				return;

			for (int i=0;i<ProfileCount;i++)
			{
				m_profile[i] = new HDRecordProfile(arr, i);
			}
		}

		public byte[] Get()
		{
			// Get returns null if any slot is still null, as happens after the default constructor.
			if (m_profile == null || m_profile.Length == 0)
			{
				return null;
			}
			// The buffer size follows the current array length, which the Profile setter can
			// change, so ten slots give 560 bytes.
			byte[] arr = new byte[56*m_profile.Length];
			
			for (int i=0;i<m_profile.Length;i++)
			{
				if (m_profile[i] == null)
					return null;
				Britetec.VidosLite.ConfigManager.Utility.ConvertArray.Copy(ref arr, i*56, 56, m_profile[i].Get());
			}
			return arr;
		}
	}
}
