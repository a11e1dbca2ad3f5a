/*
 * Keeps remote device entries keyed by index, at most one per index, and finds them by index or by
 * URL. Add stamps the key into the entry's Index and replaces any entry already under that key.
 * Lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAddRemoteDeviceCollection
	{
		private Dictionary<ushort, ConfAddRemoteDevice> m_confAddRemoteDeviceByIndex = new Dictionary<ushort, ConfAddRemoteDevice>();

		public Dictionary<UInt16, ConfAddRemoteDevice> Items
		{
			get
			{
				return m_confAddRemoteDeviceByIndex;
			}
		}

		public void Add(ushort index, ConfAddRemoteDevice confAddRemoteDevice)
		{
			if (confAddRemoteDevice == null)
			{
				return;
			}
			// Writing the key into the entry keeps Index and the dictionary key in agreement.
			confAddRemoteDevice.Index = index;
			if (!m_confAddRemoteDeviceByIndex.ContainsKey(index))
			{
				m_confAddRemoteDeviceByIndex.Add(index, confAddRemoteDevice);
			}
			else
			{
				m_confAddRemoteDeviceByIndex[index] = confAddRemoteDevice;
			}
		}

        public void Remove(ushort index)
        {
            // Removing an index that isn't present does nothing.
            if (m_confAddRemoteDeviceByIndex.ContainsKey(index))
            {
                m_confAddRemoteDeviceByIndex.Remove(index);
            }
        }

		public ConfAddRemoteDevice GetByIndex(ushort index)
		{
			ConfAddRemoteDevice cmd = null;
			if (!m_confAddRemoteDeviceByIndex.TryGetValue(index, out cmd))
			{
				return null;
			}
			return cmd;
		}


		public ConfAddRemoteDevice GetByURL(string url)
		{
			foreach (KeyValuePair<ushort, ConfAddRemoteDevice> item in m_confAddRemoteDeviceByIndex)
			{
				// Returns the first exact match in dictionary order; an empty URL never matches,
				// even when searching for "".
				if (item.Value.URL.Length > 0 && item.Value.URL == url)
				{
					return item.Value;
				}
			}
			return null;
		}


		public void Clear()
		{
			m_confAddRemoteDeviceByIndex.Clear();
		}
	}
}
