/*
 * Holds the members of a cluster group, each an IP address, MAC address and flags value. A group
 * is parsed from a packed byte array of 16-byte records or copied from another instance.
 * SetClusterGroupSettings rebuilds the whole list when the item counts differ. Otherwise it
 * updates each existing entry field by field, so entry objects referenced elsewhere stay the same
 * instances. Items are kept untyped in an ArrayList and cast to ClusterGroupSettingsItem on each
 * read.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ClusterGroupSettingsItem
	{
		public string IpAddress		= "";
		public string MacAddress	= "";
		public UInt32 Flags = 0;

		public ClusterGroupSettingsItem()
		{
		}

		public ClusterGroupSettingsItem(string ipAddress, string macAddress, UInt32 flags)
		{
			IpAddress	= ipAddress;
			MacAddress	= macAddress;
			Flags = flags;
		}
	}

	public class ClusterGroupSettings
	{
		private ArrayList m_items = new ArrayList();

		public System.Collections.ArrayList Items
		{
			get
			{
				return m_items;
			}
		}

		public ClusterGroupSettings()
		{
		}

		public ClusterGroupSettings(byte[] arr)
		{
			// Each record is 16 bytes: a 4-byte IP, 4-byte flags, a 6-byte MAC and 2 reserved
			// bytes. For example, 48 bytes give three items, while 50 bytes fail the
			// multiple-of-16 check and leave the list empty.
			int nCount = arr.Length / 16;
			if (nCount * 16 != arr.Length)
			{
				return;
			}

			int nOffs = 0;

			for (int i=0; i<nCount; i++)
			{
				UInt32 ip	= ConvertArray.ToUInt32(arr, nOffs);
				nOffs += 4;

				UInt32 flags = ConvertArray.ToUInt32(arr, nOffs);
				nOffs += 4;

				// The MAC is read at the current offset before nOffs moves past its six bytes.
				m_items.Add(new ClusterGroupSettingsItem(NetUtil.GetIpAddressString(ip), NetUtil.GetMacAddressString(arr, nOffs), flags));

				nOffs += 6;

				nOffs += 2; // Reserved1[2]
			}
		}

		public ClusterGroupSettings(ClusterGroupSettings cgs)
		{
			if (cgs == null)
			{
				return;
			}
			
			// Each item is copied into a new object, so the two instances share no entries; null
			// entries are skipped.
			IEnumerator itEnum = cgs.Items.GetEnumerator();
			while (itEnum.MoveNext())
			{
				ClusterGroupSettingsItem ci = (ClusterGroupSettingsItem)itEnum.Current;
				if (ci == null)
				{
					continue;
				}
				m_items.Add(new ClusterGroupSettingsItem(ci.IpAddress, ci.MacAddress, ci.Flags));
			}
		}

		public void AddItem(string ipAddress)
		{
			m_items.Add(new ClusterGroupSettingsItem(ipAddress, "", 0));
		}

		public void AddItem(string ipAddress, string macAddress)
		{
			m_items.Add(new ClusterGroupSettingsItem(ipAddress, macAddress, 0));
		}

		public void SetMacAddress(int index, string macAddress)
		{
			// An out-of-range index is ignored without error.
			if (index < 0 || index >= m_items.Count)
			{
				return;
			}

			((ClusterGroupSettingsItem)m_items[index]).MacAddress = macAddress;
		}

		public void SetClusterGroupSettings(ClusterGroupSettings cgs)
		{
			if (cgs == null)
			{
				return;
			}

			if (m_items.Count != cgs.Items.Count)
			{
				m_items.Clear();
				IEnumerator itEnum = cgs.Items.GetEnumerator();
				while (itEnum.MoveNext())
				{
					ClusterGroupSettingsItem ci = (ClusterGroupSettingsItem)itEnum.Current;
					if (ci == null)
					{
						continue;
					}
					m_items.Add(new ClusterGroupSettingsItem(ci.IpAddress, ci.MacAddress, ci.Flags));
				}
				return;
			}

			// With equal counts the lists are matched by position, and a null on either side
			// leaves that position unchanged.
			for (int i=0; i<cgs.Items.Count; i++)
			{
				ClusterGroupSettingsItem ciThis = (ClusterGroupSettingsItem)m_items[i];
				if (ciThis == null)
				{
					continue;
				}
				ClusterGroupSettingsItem ciNew = (ClusterGroupSettingsItem)cgs.Items[i];
				if (ciNew == null)
				{
					continue;
				}
				if (ciThis.IpAddress != ciNew.IpAddress)
				{
					ciThis.IpAddress = ciNew.IpAddress;
				}
				if (ciThis.MacAddress != ciNew.MacAddress)
				{
					ciThis.MacAddress = ciNew.MacAddress;
				}
				if (ciThis.Flags != ciNew.Flags)
				{
					ciThis.Flags = ciNew.Flags;
				}
			}
		}
	}            
}
