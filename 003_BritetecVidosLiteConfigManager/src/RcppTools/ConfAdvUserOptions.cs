/*
 * Holds read-only user-account capabilities, parsed once in the constructor from a 14-byte layout.
 * Three 32-bit values at 0, 4 and 8 give the maximum number of users, user name length and
 * password length. One byte each at 12 and 13 gives password-user and certificate-user support.
 * Null or shorter input leaves every value at zero or false. VVItems maps labels to property names
 * for RcppValueView.Get.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAdvUserOptions : IValueView, IReflectionAware
	{
		private UInt32 m_maxNumberOfUsers       = 0;
		private UInt32 m_maxUserNameLength		= 0;
		private UInt32 m_maxPasswordLength		= 0;
		private bool m_passwordUserSupport		= false;
		private bool m_certificateUserSupport	= false;

		public string[,] VVItems
		{
			get { return new string[,] { { "Max Number Of Users", "MaxNumberOfUsers" }, { "Max User Name Length", "MaxUserNameLength" }, { "Max Password Length", "MaxPasswordLength" }, { "Password User Support", "PasswordUserSupport" }, { "Certificate User Support", "CertificateUserSupport" } }; }
		}

		public static List<ValueViewItem> GetValueViewItems(byte[] value)
		{
			ConfAdvUserOptions caps = new ConfAdvUserOptions(value);
			return RcppValueView.Get(typeof(ConfAdvUserOptions), caps);
		}

		public UInt32 MaxNumberOfUsers
		{
			get
			{
				return m_maxNumberOfUsers;
			}
		}

		public UInt32 MaxUserNameLength
		{
			get
			{
				return m_maxUserNameLength;
			}
		}

		public UInt32 MaxPasswordLength
		{
			get
			{
				return m_maxPasswordLength;
			}
		}

		public bool PasswordUserSupport
		{
			get
			{
				return m_passwordUserSupport;
			}
		}

		public bool CertificateUserSupport
		{
			get
			{
				return m_certificateUserSupport;
			}
		}

		public ConfAdvUserOptions(byte[] arr)
		{
			if (arr == null || arr.Length < 14)
			{
				return;
			}

			int nOffs = 0;
			m_maxNumberOfUsers = ConvertArray.ToUInt32(arr, nOffs);
			nOffs += 4;
			m_maxUserNameLength = ConvertArray.ToUInt32(arr, nOffs);
			nOffs += 4;
			m_maxPasswordLength = ConvertArray.ToUInt32(arr, nOffs);
			nOffs += 4;
			// Any nonzero byte, e.g. 0x01 or 0xFF, means supported.
			m_passwordUserSupport = arr[nOffs] > 0;
			nOffs++;
			m_certificateUserSupport = arr[nOffs] > 0;
		}
    }

}
