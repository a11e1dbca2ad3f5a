/*
 * Holds the servers read from a configuration. Fetch reads the /system/servers value and parses it
 * through SCServer.GetServers, and GetServer and GetServersID then search that list, skipping null
 * entries.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System.Collections;
using System.Collections.Specialized;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SCFetchServer
	{
		private ArrayList m_servers = new ArrayList();
		
		public ArrayList Servers { get { return m_servers; } }
		
		public SCFetchServer()
		{
		}

		public void Clear()
		{
			m_servers.Clear();
		}
		
		public SCServer GetServer(string id)
		{
			SCServer ret = null;
			
			foreach(SCServer server in m_servers)
			{
				// The first match wins if several servers share an ID, and null is returned when
				// none does.
				if(server != null && server.ID == id) return server;
			}
			return ret;
		}
		
		public StringCollection GetServersID()
		{
			StringCollection ret = new StringCollection();
			
			foreach(SCServer server in Servers)
			{
				if(server != null)
				{
					ret.Add(server.ID);
				}
			}
			return ret;
		}
		
		public void Fetch(Config.ConfigFile cf)
		{
			string servers = Config.GetValue(cf, "/system/servers", "");
		
			// An empty value leaves m_servers untouched, so the previous list survives.
			if(servers.Length > 0)
			{
				servers = "<servers>" + servers; 
				servers += "</servers>";
				
				// A new list is assigned instead of filling the old one, so a list taken earlier
				// from Servers keeps the old entries.
				m_servers = SCServer.GetServers(SCUtil.GetFirstChild(servers, false));
			}
		}
	}
}
