/*
 * Turns the server child elements of an XML node into SCServer records, each with an ID, URL, user
 * name and password kept as strings. GetServers needs each server's id attribute and skips the
 * element with a log entry when it can't be read. The url, user and password values are copied
 * from child elements as raw text.
 */
using System;
using System.Collections;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SCServer
	{
		private string m_id = "";
		private string m_url = "";
		private string m_user = "";
		private string m_password = "";
		
		public string ID { get { return m_id; } set{ m_id = value; } }
		public string Url { get { return m_url; } set{ m_url = value; } }
		public string User { get { return m_user; } set{ m_user = value; } }
		public string Password { get { return m_password; } set{ m_password = value; } }
		
		public SCServer()
		{
		}
		
        public SCServer(string id, string url, string user, string password)
		{
			m_id = id;
			m_url = url;
			m_user = user;
			m_password = password;
		}
		
		public static ArrayList GetServers(XmlNode root)
		{
			ArrayList ret = new ArrayList();
			// A null root gives an empty list.
			if(root == null) return ret;
			
			SCServer server = null;
			
			if(root.HasChildNodes)
			{
				for(int i=0; i<root.ChildNodes.Count; i++)
				{
					if(root.ChildNodes[i].Name == "server")
			        {
			            server = new SCServer();
						// A missing id attribute makes GetNamedItem return null and the .Value
						// access throw; the server is logged and left out.
						try{server.ID = root.ChildNodes[i].Attributes.GetNamedItem("id").Value;}
			            catch(Exception ex)
						{
							CmLog.Log(LoggingType.MajorError, 
			                    "SCServer.GetServers: (server id): " + ex.Message);
							continue;
						}
						// The server is added before its children are read; missing url, user or
						// password children leave those fields as empty strings.
						ret.Add(server);
			            
			            XmlNodeList nl = root.ChildNodes[i].ChildNodes;
						foreach(XmlNode node in nl)
			            {
			                // Children with other names are skipped, and a repeated child
			                // overwrites the earlier one; e.g. two url elements keep the last.
			                if(node != null)
			                {
			                    //start parsing 
			                    if(node.Name == "url")
			                    {
			                        server.Url = node.InnerText;
			                    }
			                    
			                    else if(node.Name == "user")
			                    {
			                        server.User = node.InnerText;
			                    }
			                    
			                    else if(node.Name == "password")
			                    {
			                        server.Password = node.InnerText;
			                    }
			                }
			            }
			        }
				}
			}
			return ret;
		}
	}
}
