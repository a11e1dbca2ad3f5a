/*
 * Holds a device's users as a list of ConfAdvUserSettings, parsed from consecutive user records in
 * one byte array. The list is written back by concatenating each user's GetArray output. Users are
 * matched by exact, case-sensitive user name for lookup and replacement. GetValueViewItems builds
 * a two-level view with one indexed node per user.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAdvUserSettingsList : IValueView, IReflectionAware
	{
		/// <summary>
		/// Empty; the per-user view is built explicitly in GetValueViewItems.
		/// </summary>
		public string[,] VVItems
		{
			get { return new string[0, 0]; }
		}

		public static List<ValueViewItem> GetValueViewItems (byte[] value)
		{             
			return GetValueViewItems (new ConfAdvUserSettingsList (value));
		}

		public static List<ValueViewItem> GetValueViewItems (ConfAdvUserSettingsList settings)
		{
			List<ValueViewItem> view = new List<ValueViewItem> ();
			int index = 0;
			// Nodes are labeled " [0]", " [1]" and so on in list order, each expanded with the
			// user's five fields as children.
			foreach (ConfAdvUserSettings item in settings.ConfAdvUserSettingsL)
			{
				ValueViewItem user = new ValueViewItem (string.Format(" [{0}]", index), "");
				user.Expand = true;
				user.Nodes = new List<ValueViewItem> ();
				user.Nodes.Add (new ValueViewItem ("User Name", item.UserName));
				user.Nodes.Add (new ValueViewItem ("User Type", item.UserType));
				user.Nodes.Add (new ValueViewItem ("User Group", item.UserGroup));
				user.Nodes.Add (new ValueViewItem ("User Password", item.UserPassword));
                user.Nodes.Add(new ValueViewItem("User Expires", item.Expires));

                view.Add(user);
				index++;
			}
			
			return view;
		}

		private List<ConfAdvUserSettings> m_confAdvUserSettings = new List<ConfAdvUserSettings> ();
		public List<ConfAdvUserSettings> ConfAdvUserSettingsL
		{
			get { return m_confAdvUserSettings; }
		}

		public ConfAdvUserSettingsList ()
		{
		}

		public ConfAdvUserSettingsList (byte[] arr)
		{
			Set (arr);
		}
		
		/// <summary>
		/// Appends to any users already held; arrays shorter than one 4-byte header are ignored.
		/// Each Create call advances start by at least 4 bytes, so the loop ends, stopping where
		/// fewer than 4 bytes remain.
		/// </summary>
		public void Set (byte[] arr)
		{
			if (arr == null || arr.Length < 4)
			{
				return;
			}

			int start = 0;
			while (start < arr.Length)
			{
				ConfAdvUserSettings confAudioSettings = ConfAdvUserSettings.Create (arr, ref start); 
				if (confAudioSettings == null)
				{
					break;
				}

				m_confAdvUserSettings.Add (confAudioSettings);
			}
		}

        /// <summary>
        /// Replaces the first user with the same name in place, keeping its position, or appends at
        /// the end; names compare with ordinal, case-sensitive string equality.
        /// </summary>
        public void AddOrUpdate(ConfAdvUserSettings settings)
        {
            int oldItemIndex = -1;
            for (int i = 0; i < m_confAdvUserSettings.Count; i++)
            {
                if (m_confAdvUserSettings[i].UserName == settings.UserName)
                {
                    oldItemIndex = i;
                    break;
                }
            }

            if (oldItemIndex != -1)
            {
                m_confAdvUserSettings[oldItemIndex] = settings;
            }
            else
            {
                m_confAdvUserSettings.Add(settings);
            }
        }

        public ConfAdvUserSettings GetConfAdvUserSettings(string userName)
        {
            foreach (var user in m_confAdvUserSettings)
            {
                if(user.UserName == userName)
                {
                    return user;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no users.
        /// </summary>
        public byte[] GetArray ()
		{
			byte[] arr = null;
			foreach (ConfAdvUserSettings item in m_confAdvUserSettings)
			{
				if (arr == null)
				{ 
					arr = item.GetArray ();
				}
				else
				{
					arr = ConvertArray.Concat (arr, item.GetArray ()); 
				}
			}
			return arr;
		}
    }
	
}
