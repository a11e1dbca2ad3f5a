/*
 * Models one user account and converts it both ways between a byte record and typed properties.
 * The byte constructor walks a record made of 4-byte headers, each a two-byte length that counts
 * the header plus a two-byte tag. The first header, tagged UserEntry, wraps the whole entry, and
 * GetArray writes the same layout back. Create guards the constructor so a list reader can step
 * from record to record through a shared ref index. Display helpers turn the type and group into
 * translated names. The SyncNeeded, Creating and IsNewUser flags are kept only in memory and are
 * never read from or written to the byte record.
 */
using System;
using System.Security;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAdvUserSettings : IValueView, IReflectionAware
	{
        /// <summary>
        /// Values are the numbers stored in the UserType field; GetArray writes only their low
        /// byte.
        /// </summary>
        public enum UserTypeEn
        {
            Deleted = 0,
            Password = 1,
            Certificate = 2,
            TemporaryWithPassword = 3,
            Cloud = 4,
            Multiple = -1
        }

        private static string tr(string text)
        {
            return Translator.Translate("ConfAdvUserManagement", text);
        }

        /// <summary>
        /// Deleted has no entry, so indexing this dictionary with it throws KeyNotFoundException; a
        /// lookup for a possibly deleted user must use TryGetValue.
        /// </summary>
        public static Dictionary<UserTypeEn, string> Icon = new Dictionary<UserTypeEn, string>()
        {
            { UserTypeEn.Certificate, "cert_" },
            { UserTypeEn.Password, "pass_" },
            { UserTypeEn.Cloud, "cloud_" },
            { UserTypeEn.TemporaryWithPassword, "pass_" },
            { UserTypeEn.Multiple, "pass_" }
        };

        /// <summary>
        /// Translated once when the class is first initialized, so these strings keep the text
        /// returned at that moment.
        /// </summary>
        private static string TypeNamePassword = tr("Password");
        private static string TypeNameCertificate = tr("Certificate");

        public enum UserGroupsEn
        {
            Live = 1,
            User = 2,
            Service = 3,
            VCA = 6

        }

        /// <summary>
        /// Labels are translated once at type initialization; numbers 4 and 5 have no member and no
        /// label here.
        /// </summary>
        private static Dictionary<UserGroupsEn, string> GroupNames = new Dictionary<UserGroupsEn, string>()
        {
            { UserGroupsEn.Live, tr("Live") },
            { UserGroupsEn.User, tr("User") },
            { UserGroupsEn.Service, tr("Service") },
            { UserGroupsEn.VCA, tr("IVA Configuration") }
        };

        /// <summary>
        /// Tag numbers of the 4-byte item headers; UserEntry marks the header that wraps a whole
        /// user record, and GetArray never writes None.
        /// </summary>
        public enum ConfAdvUserSettingsTagEn : UInt16
        {
            UserEntry = 0x0000,
            UserName = 0x0001,
            UserType = 0x0002,
            UserGroup = 0x0003,
            UserPassword = 0x0004,
            Expires = 0x0005,
            None = 0xFF

        }

        /// <summary>
        /// Each row pairs a display label with the name of the property of this class that supplies
        /// its value.
        /// </summary>
        public string[,] VVItems
		{
			get { return new string[,] { { "User Name", "UserName" }, { "User Type", "UserType" }, { "User Group", "UserGroup" }
					, { "User Password", "UserPassword" }, { "Expires", "Expires" } };
			}
		}

        /// <summary>
        /// Parses a single user record starting at offset 0 and hands it, with this type, to
        /// RcppValueView.Get.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems  (byte[] value)
		{
			int index = 0;
			ConfAdvUserSettings settings = new ConfAdvUserSettings  (value, ref index);
            return RcppValueView.Get(typeof(ConfAdvUserSettings), settings);
		}

        // UserName

        private String m_userName = "";
        public String UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        // UserType

        private UserTypeEn m_userType = UserTypeEn.Password;
        public UserTypeEn UserType
        {
            get { return m_userType; }
            set { m_userType = value; }
        }

        /// <summary>
        /// Any type other than Password, including Cloud and TemporaryWithPassword, gets the
        /// certificate label.
        /// </summary>
        public String UserTypeName
        {
            get { return (m_userType == UserTypeEn.Password) ? TypeNamePassword : TypeNameCertificate; }

        }	// UserTypeName

        // User Groups

        private UserGroupsEn m_userGroup = UserGroupsEn.User;
        public UserGroupsEn UserGroup
        {
            get { return m_userGroup; }
            set { m_userGroup = value; }
        }

        /// <summary>
        /// Falls back to the enum member's name when no label is mapped; for an undefined number
        /// such as 4, Enum.GetName returns null.
        /// </summary>
        public String UserGroupName
        {
            get 
            {
                string name;
                if (GroupNames.TryGetValue(m_userGroup, out name))
                {
                    return name;
                }
                else
                {
                    return Enum.GetName(typeof(ConfAdvUserSettings.UserGroupsEn), m_userGroup);
                }
            }

        }	// UserGroupName	

        /// <summary>
        /// GetArray turns this into a temporary UTF-8 byte array and overwrites that array after
        /// appending it.
        /// </summary>
        private SecureString m_userPassword = new SecureString();
        public SecureString UserPassword
        {
            get { return m_userPassword; }
            set { m_userPassword = value; }

        }	// UserPassword

        private UInt32 m_expires = 0;
        public UInt32 Expires
        {
            get { return m_expires; }
            set { m_expires = value; }
        }

        /// <summary>
        /// These three flags are set only by the field constructor or by callers and are never part
        /// of the byte record.
        /// </summary>
        private bool m_synchronizationNeeded = false;
        public bool SyncNeeded
        {
            get { return m_synchronizationNeeded; }
            set { m_synchronizationNeeded = value; }
        }

        private bool m_creating = false;
        public bool Creating
        {
            get { return m_creating; }
            set { m_creating = value; }
        }

        private bool m_isNewUser = false;
        public bool IsNewUser
        {
            get { return m_isNewUser; }
            set { m_isNewUser = value; }
        }

        public ConfAdvUserSettings()
        {
        }

        /// <summary>
        /// Builds a user that exists only locally: it is marked as new and as needing
        /// synchronization. A null password is replaced by an empty SecureString so GetArray always
        /// has one to encode.
        /// </summary>
        public ConfAdvUserSettings(
            ConfAdvUserSettings.UserTypeEn userType,
            string userName,
            ConfAdvUserSettings.UserGroupsEn userGroup,
            System.Security.SecureString password = null,
            uint expires = 0,
            bool creating = false)
        {
            m_userName = userName;
            m_userType = userType;
            m_userGroup = userGroup;
            if (password == null)
            {
                password = new System.Security.SecureString();
            }
            m_userPassword = password;
            m_expires = expires;
            m_synchronizationNeeded = true;
            m_creating = creating;
            m_isNewUser = true;
        }
        /// <summary>
        /// Reads one user record starting at index and normally leaves index at the record's end.
        /// The first header is the UserEntry wrapper, whose length covers the whole record, so the
        /// loop steps into it without skipping a payload and then reads each field header and
        /// payload in turn. Parsing stops at a zero length, at a field whose length is under 4 or
        /// runs past the array, when the record length is reached, or when fewer than 4 bytes
        /// remain for another header. Unknown tags are skipped by their length.
        /// </summary>
        public ConfAdvUserSettings (byte[] arr, ref int index)
		{
            int start = index;
            int length = ConvertArray.ToInt16(arr, index);
            int tagLen = ConvertArray.ToInt16(arr, 0);
            index += 2;

            ConfAdvUserSettingsTagEn tag = (ConfAdvUserSettingsTagEn)ConvertArray.ToInt16(arr, index);
            index += 2;
            while (true)
            {
                // A zero length ends the record.
                if (tagLen == 0)
                {
                    break;
                }

                // The UserEntry wrapper is exempt because its length is the whole record, not a
                // payload that follows here. Lengths count the 4 header bytes, so the payload size
                // is tagLen - 4; for example, tagLen 9 means a 5-byte name.
                if (tag != ConfAdvUserSettingsTagEn.UserEntry && (tagLen < 4 || index + tagLen - 4 > arr.Length))
                {
                    break;
                }

                switch (tag)
                {
                    case ConfAdvUserSettingsTagEn.UserName:
                        m_userName = ConvertArray.ToStringFromUTF8(arr, index, tagLen - 4);
                        break;
                    case ConfAdvUserSettingsTagEn.UserType:
                        // UserType, UserGroup and Expires payloads are read as 32-bit values at
                        // the payload start.
                        m_userType = (UserTypeEn)ConvertArray.ToUInt32(arr, index);
                        break;
                    case ConfAdvUserSettingsTagEn.UserGroup:
                        m_userGroup = (UserGroupsEn)ConvertArray.ToUInt32(arr, index);
                        break;
                    case ConfAdvUserSettingsTagEn.UserPassword:
                        m_userPassword = SecureStringTools.SecureString(ConvertArray.ToStringFromUTF8(arr, index, tagLen - 4), false);
                        break;
                    case ConfAdvUserSettingsTagEn.Expires:
                        m_expires = ConvertArray.ToUInt32(arr, index);
                        break;
                    default:
                        break;
                }

                // Only field payloads are skipped; after the wrapper header, index already points
                // at the first field header.
                if (tag != ConfAdvUserSettingsTagEn.UserEntry)
                {
                    index += tagLen - 4;
                }

                // Example: a record of length 32 starting at 100 stops once index reaches 132,
                // which is where the next record in a list begins.
                if (index - start >= length)
                {
                    break;
                }
                // Prevents reading the next 4-byte header past the end of the array.
                if (index + 4 > arr.Length)
                {
                    break;
                }
                // next tag
                tagLen = ConvertArray.ToInt16(arr, index);
                index += 2;
                tag = (ConfAdvUserSettingsTagEn)ConvertArray.ToInt16(arr, index);
                index += 2;

            }
		}

		/// <summary>
		/// Returns null when the array is null, start is negative or fewer than 4 bytes remain,
		/// which is how list readers detect the end. Otherwise parsing always advances start by at
		/// least those 4 header bytes.
		/// </summary>
		public static ConfAdvUserSettings Create (byte[] arr, ref int start)
		{
			if (arr == null || start < 0 || arr.Length < start + 4)
			{
				return null;
			}

			return new ConfAdvUserSettings (arr, ref start);
		}

		/// <summary>
		/// Serializes the user as the wrapper header followed by name, type, group, password and,
		/// for TemporaryWithPassword only, expires. Each length is written as a zero high byte then
		/// the low byte and counts its own 4-byte header. Example: name "ab" and password "xy" give
		/// 4 + 6 + 8 + 8 + 6 = 32 bytes, and 32 is stored in the wrapper's length.
		/// </summary>
		public byte[] GetArray ()
		{
			List<byte> arr = new List<byte> ();
			byte[] stArr = null;
			int stLen;

            // length
			arr.Add (0);
			arr.Add (0);
            // tag UserEntry
			arr.Add (0);
			arr.Add (0);

            // UserName
            stArr = ConvertArray.FromStringUTF8 (m_userName);
            if (stArr != null)
			{
				stLen = stArr.Length;
			}
			else
			{
				stLen = 0;
			}
			arr.Add (0); 
			arr.Add ((byte)(stLen + 4)); 
            arr.Add(0);
            arr.Add((byte)ConfAdvUserSettingsTagEn.UserName);
			arr.AddRange(stArr);

            // UserType
            arr.Add (0);
			// Fixed 8-byte item: the 4-byte header plus a 4-byte value written as three zero bytes
			// followed by the enum's low byte.
			arr.Add (8); 
			arr.Add (0); 
            arr.Add((byte)ConfAdvUserSettingsTagEn.UserType);
            arr.Add (0); 
			arr.Add (0); 
			arr.Add (0); 
			arr.Add ((byte)m_userType);

			// UserGroup
			arr.Add (0);
			arr.Add (8); 
			arr.Add (0); 
            arr.Add((byte)ConfAdvUserSettingsTagEn.UserGroup);
            arr.Add (0); 
			arr.Add (0); 
			arr.Add (0); 
			arr.Add ((byte)m_userGroup);

			// UserPassword
			stArr = SecureStringTools.GetUTF8Array(m_userPassword); 
			if (stArr != null)
			{
				stLen = stArr.Length;
			}
			else
			{
				stLen = 0;

			}
			arr.Add (0); 
			arr.Add ((byte)(stLen + 4)); 
			arr.Add (0); 
            arr.Add((byte)ConfAdvUserSettingsTagEn.UserPassword);
            arr.AddRange (stArr);
            // Overwrites the temporary UTF-8 copy of the password once it has been appended; the
            // bytes already copied into arr remain.
            System.Array.Clear(stArr, 0, stLen);

            // userExpires
            if (m_userType == UserTypeEn.TemporaryWithPassword)
            {
                // Expires is written only for TemporaryWithPassword users, as an 8-byte item, so
                // an Expires value parsed for another type is dropped on write.
                stArr = ConvertArray.FromUInt32(m_expires);
                arr.Add(0);
                arr.Add(8);
                arr.Add(0);
                arr.Add((byte)ConfAdvUserSettingsTagEn.Expires);
                arr.AddRange(stArr);
            }




            // total length
            arr[1] = (byte)arr.Count;

            return arr.ToArray();
		}

        /// <summary>
        /// Same mapping as UserTypeName, for a type value not held by an instance.
        /// </summary>
        public static string TypeName(ConfAdvUserSettings.UserTypeEn type)
        {
            return (type == UserTypeEn.Password) ? TypeNamePassword : TypeNameCertificate;

        }	// TypeName
    }
}
