/*
 * Writes and removes iSCSI storage settings in a system configuration, addressing each value by an
 * XPath built from the device IP, target ID and LUN ID. Every write and delete goes through
 * DatabaseIO, which looks up the configuration by its ID and does nothing when none is found.
 * IscsiUtil handles the device element, TargetUtil removes its targets, and LunUtil stores LUN
 * types under the iscsi/target/lun path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Ixdalin.StoreManagerUI.Storage
{
	public class VrmDb
	{
		internal static class DatabaseIO
		{
			/// <summary>
			/// An unknown systemConfigID drops the write without any signal to the caller; Remove
			/// behaves the same way.
			/// </summary>
			public static void Write(string xpath, string value, string systemConfigID)
			{
				ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);
				
				if (systemConfig != null)
				{
					systemConfig.SetValue(xpath, value);
				}
			}

			public static void Remove(string xpath, string systemConfigID)
			{
				ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);

				if (systemConfig != null)
				{
					systemConfig.RemoveValue(xpath);
				}
			}
		}

		public struct LunDbInfo
		{
			public string id;
			public string type;
		}

		public static class IscsiUtil
		{
			// Used to avoid having snmp settings as indivdual parameters in the methods below
			public class SnmpSettings
			{
				public bool snmpversion2;
				public string snmpIP;

				public SnmpSettings(
					string ip,
					bool v2
					)
				{
					snmpIP = ip;
					snmpversion2 = v2;
				}
			}

			/// <summary>
			/// Builds the device's settings as one string of XML elements and writes it as the
			/// value of the device element keyed by IP, then sets the pool attribute if the config
			/// supports pools. A null nodeData writes nothing.
			/// </summary>
			public static void WriteItem(IscsiNodeData nodeData, SnmpSettings snmpSettings, int poolID, string systemConfigID)
			{
				if (nodeData == null)
				{
					return;
				}

				XmlDocument xmlDocument = new System.Xml.XmlDocument();
				XmlNode systemNode = xmlDocument.AppendChild(xmlDocument.CreateNode(XmlNodeType.Element, "system", ""));

				// The type element comes first, taken from the DbType of the device type.
				System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Format("<type>{0}</type>", TypeCollection.get(nodeData.IscsiDbInfo.deviceType).DbType));

				if (!string.IsNullOrEmpty(nodeData.IscsiDbInfo.user))
				{
					sb.Append(string.Format("<user>{0}</user>", nodeData.IscsiDbInfo.user));
				}
				
				if(nodeData.IscsiDbInfo.securePassword.Length > 0)
				{
					// The password is passed through SecurityElement.Escape, so characters such as
					// < and & become XML entities.
					sb.Append(string.Format("<password>{0}</password>", System.Security.SecurityElement.Escape(nodeData.IscsiDbInfo.securePassword.GetString())));
				}

				if (snmpSettings == null)
				{
					// Null settings write snmpenabled 0; otherwise no snmpenabled element is
					// written, and only the IP and the v2 flag can appear.
					sb.Append("<snmpenabled>0</snmpenabled>");
				}
				else
				{
					if (!string.IsNullOrEmpty(snmpSettings.snmpIP) && snmpSettings.snmpIP != "0.0.0.0")
					{
						sb.Append(string.Format("<snmp>{0}</snmp>", snmpSettings.snmpIP));
					}

					if (snmpSettings.snmpversion2)
					{
						sb.Append("<snmpversion2>1</snmpversion2>");
					}
				}

				// Only the first two management IPs are stored; any further entries are ignored.
				if (nodeData.IscsiDbInfo.mgmtips.Count > 0)
				{
					sb.Append(string.Format("<managementip>{0}</managementip>", nodeData.IscsiDbInfo.mgmtips[0]));
				}

				if (nodeData.IscsiDbInfo.mgmtips.Count > 1)
				{
					sb.Append(string.Format("<managementip2>{0}</managementip2>", nodeData.IscsiDbInfo.mgmtips[1]));
				}

				TypeInfo typeInfo = TypeCollection.get(nodeData.IscsiDbInfo.deviceType);
				if (typeInfo == null)
				{
					// If deviceType is not supported by VRM, default limits to Other
					typeInfo = TypeCollection.get(ISCSIDeviceType.Other);
				}

				// All four limit elements are always written, using the Other limits when the
				// device type has no entry.
				sb.Append(string.Format("<performanceHardlimit>{0}</performanceHardlimit>", typeInfo.PerformanceHardlimit));
				sb.Append(string.Format("<connectionsHardlimit>{0}</connectionsHardlimit>", typeInfo.ConnectionsHardlimit));
				sb.Append(string.Format("<performanceSoftlimit>{0}</performanceSoftlimit>", typeInfo.PerformanceHardlimit));
				sb.Append(string.Format("<connectionsSoftlimit>{0}</connectionsSoftlimit>", typeInfo.ConnectionsHardlimit));

				string childXpath = "/system/storage/iscsi[@id='" + nodeData.IscsiDbInfo.ip +"']";
				DatabaseIO.Write(childXpath, sb.ToString(), systemConfigID);

				ISystemConfig systemConfig = SystemConfigCollection.Get(systemConfigID);
				
				// The pool attribute is written as a separate step after the element value.
				if (systemConfig != null && systemConfig.SupportPools)
				{
					DatabaseIO.Write(childXpath + "/@pool", poolID.ToString(), systemConfigID);
				}
			}

			public static void SaveDeviceType(string ip, ISCSIDeviceType deviceType, string systemConfigID)
			{
				DatabaseIO.Write("/system/storage/iscsi[@id='" + ip + "']/type", TypeCollection.get(deviceType).DbType, systemConfigID);
			}


			public static void SaveUser(string ip, string user, string systemConfigID)
			{				
				DatabaseIO.Write("/system/storage/iscsi[@id='" + ip + "']/user", user, systemConfigID);
			}

			/// <summary>
			/// parameter is appended as the final path step, so SaveParam(ip, "user", v) writes the
			/// same node as SaveUser.
			/// </summary>
			public static void SaveParam(string iscsiIP, string parameter, string value, string systemConfigID)
			{
				DatabaseIO.Write("/system/storage/iscsi[@id='" + iscsiIP + "']/" + parameter, value, systemConfigID);
			}


			public static void DeleteIscsi(string iscsiIP, string systemConfigID)
			{
				// Addresses the whole device element, which is the parent of the target and LUN
				// paths used below.
				DatabaseIO.Remove("/system/storage/iscsi[@id='" + iscsiIP + "']", systemConfigID);
			}
		}

		public static class TargetUtil
		{
			public static void DeleteTargets(string iscsiIP, string systemConfigID)
			{
				// Addresses the target children of the device element.
				DatabaseIO.Remove("/system/storage/iscsi[@id='" + iscsiIP +"']/target", systemConfigID);
			}
		}

		public static class LunUtil
		{
			public static void SaveLunType(DiskNode node, string systemConfigID)
			{
				// Walks up the tree from DiskNode to TargetNode to IscsiNode; if the node is not
				// attached to that chain, nothing is written.
				TargetNode parent = node.Parent as TargetNode;
				IscsiNode grandparent = parent?.Parent as IscsiNode;

				if (grandparent != null && parent != null)
				{
					// The stored type is the numeric enum value from GetLunTypeString.
					DatabaseIO.Write("/system/storage/iscsi[@id='" + grandparent.IP + "']/target[@id='" + parent.NodeData.TargetId + "']/lun[@id='" + node.GetDiskID() +"']/type",
						node.GetLunTypeString(), systemConfigID);
				}
			}

			public static void SaveLunType(string iscsiIP, string targetID, string lunID, string lunType, string systemConfigID)
			{
				
				// Same path as the node overload, with the IDs and the type supplied directly as
				// strings.
				DatabaseIO.Write("/system/storage/iscsi[@id='" + iscsiIP + "']/target[@id='" + targetID + "']/lun[@id='" + lunID + "']/type", lunType, systemConfigID);
			}
		}
	}
}
