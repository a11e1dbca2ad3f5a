/*
 * Builds group records from the group child elements of an XML node; each record has an ID,
 * priority, name and uint permission bits. GetGroups reads a group's id attribute first and drops
 * the group if that fails. It then fills priority, name and permissions from child elements,
 * logging any value that can't be converted and leaving that field unset.
 */
using System;
using System.Collections;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SCGroup
	{
		private int m_id = 0;
		private int m_priority = 0;
		private string m_name = "";
		private uint m_permissions = 0;
		
		public int ID { get { return m_id; } set{ m_id = value; } }
		public int Priority { get { return m_priority; } set { m_priority = value;} }
		public string Name { get { return m_name;} set	{ m_name = value;} }
		public uint Permissions { get { return m_permissions;} set	{ m_permissions = value;} }
		
		public SCGroup()
		{
		}
		
		public SCGroup(int id, int priority, string name, uint permissions)
		{
			m_id = id;
			m_priority = priority;
			m_name = name;
			m_permissions = permissions;
		}
		
		public static ArrayList GetGroups(XmlNode root)
		{
			ArrayList ret = new ArrayList();
			// A null root gives an empty list rather than an error.
			if(root == null) return ret;
			
			SCGroup Group = null;
			
			if(root.HasChildNodes)
			{
				for(int i=0; i<root.ChildNodes.Count; i++)
				{
					if(root.ChildNodes[i].Name == "group")
			        {
			            Group = new SCGroup();
						// A missing id attribute, where GetNamedItem returns null, or a
						// non-numeric one throws here; the group is logged and skipped, so every
						// returned group has a parsed ID.
						try{Group.ID = Convert.ToInt32(root.ChildNodes[i].Attributes.GetNamedItem("id").Value);}
			            catch(Exception ex)
						{
							CmLog.Log(LoggingType.MajorError, 
							          "SCGroup.GetGroups (group id): "+ex.Message);
							continue;
						}
						// The group is added before its children are read, so a bad priority or
						// permissions value only leaves that field at 0; e.g. <group
						// id="3"><priority>x</priority><name>Ops</name></group> gives ID 3,
						// priority 0, name Ops, permissions 0 and one log entry.
						ret.Add(Group);
			            
			            XmlNodeList nl = root.ChildNodes[i].ChildNodes;
						foreach(XmlNode node in nl)
			            {
			                // Children with other names are ignored, and a repeated child
			                // overwrites the value set by the earlier one.
			                if(node != null)
			                {
			                    //start parsing 
			                    if(node.Name == "priority")
			                    {
			                        try{Group.Priority = Convert.ToInt32(node.InnerText);}
			                        catch(Exception ex)
									{
			                        	CmLog.Log(LoggingType.MajorError, 
			                        	         "SCGroup.GetGroups (group priority): " + ex.Message);
			                        }
			                    }
			                    
			                    else if(node.Name == "name")
			                    {
			                        Group.Name = node.InnerText;
			                    }
			                    
			                    else if(node.Name == "permissions")
			                    {
			                        // Convert.ToUInt32 rejects negatives and text; e.g. "-1"
			                        // throws OverflowException and the field stays 0.
			                        try{Group.Permissions = Convert.ToUInt32(node.InnerText);}
			                        catch(Exception ex)
									{
			                        	CmLog.Log(LoggingType.MajorError, 
			                        	         "SCGroup.GetGroups (group permissions): " + ex.Message);
			                        }
			                    }
			                }
			            }//inner foreach
			        }
				}
			}
			return ret;
		}		
	}
}
