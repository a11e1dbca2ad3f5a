/*
 * Keeps the users read from a system configuration. Fetch reads /system/users, wraps the value in
 * a <users> root and parses it with SCUser.GetUsers, and the lookups then search that list by name
 * or by group.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SCFetchUser
	{
		private ArrayList m_users = new ArrayList();
		
		public ArrayList Users { get { return m_users; } }
		
		public SCFetchUser()
		{
		}
		
		public void Clear()
		{
			m_users.Clear();
		}
		
		public SCUser GetUser(string name)
		{
			SCUser ret = null;
			
			foreach(SCUser user in m_users)
			{
				// Returns the first user with a matching name, or null if none matches.
				if(user.Name == name) return user;
			}
			
			return ret;
		}

		public StringCollection GetUsers()
		{
			StringCollection ret = new StringCollection();
			foreach (SCUser user in m_users)
			{
				ret.Add(user.Name);
			}
			
			return ret;
		}
		
		public StringCollection GetUsers(int groupId)
		{
			StringCollection ret = new StringCollection();
			foreach (SCUser user in m_users)
			{
				// Only users whose Group equals groupId are listed, in list order.
				if(user.Group == groupId) ret.Add(user.Name);
			}
			
			return ret;
		}
				
		public void Fetch(ISystemConfig systemConfig)
		{
			// A null config leaves the current list as it is, as does an empty /system/users
			// value.
			if (systemConfig == null) return;
			
		    string users = systemConfig.GetValue("/system/users", "");
			
		    if(users.Length > 0)
			{
		        users = "<users>" + users; 
		        users += "</users>";
								
		        m_users = SCUser.GetUsers(SCUtil.GetFirstChild(users, false));
			}
		}
	}
}
