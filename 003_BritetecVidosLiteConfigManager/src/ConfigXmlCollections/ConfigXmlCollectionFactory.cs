/*
 * Keeps one lazily created instance that holds the loaded configuration collections in an array
 * indexed by the integer value of CollectionType. LoadAll builds the Devices and Preferences
 * collections and then runs every callback queued while they were missing, passing whether slots 0
 * and 1 are both filled. Load, when its slot is still empty, only queues the callback, and it
 * drains the queue at once only if both slots are already there. When the slot is filled, Load
 * rebuilds it if debug is set and then calls the callback directly.
 */
using System;
using System.Collections.Concurrent;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
	public class ConfigXmlCollectionFactory
	{
		private ConfigXmlCollection[] m_configXmlCollection = new ConfigXmlCollection[3];

		private ConcurrentQueue<Action<bool>> m_waitingForConfig = new ConcurrentQueue<Action<bool>>();

		private static ConfigXmlCollectionFactory m_instance;

		public static ConfigXmlCollection ConfigXmlCollection => Instance.m_configXmlCollection[0];

		public static ConfigXmlCollection ConfigXmlCollectionPreferences => Instance.m_configXmlCollection[1];

		/// <summary>
		/// True only when slots 0 and 1 are both filled; slot 2 plays no part in it.
		/// </summary>
		public static bool Loaded => ConfigXmlCollection != null && ConfigXmlCollectionPreferences != null;

		public static ConfigXmlCollectionFactory Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = new ConfigXmlCollectionFactory();
				}
				return m_instance;
			}
		}

		private ConfigXmlCollectionFactory()
		{
		}

		public void Load(CollectionType collectionType, bool debug, Action<bool> onConfigLoaded = null)
		{
			if (m_configXmlCollection[(int)collectionType] == null)
			{
				if (onConfigLoaded != null)
				{
					m_waitingForConfig.Enqueue(onConfigLoaded);
					Action<bool> action;
					// Loaded is checked again before each dequeue, so while slot 0 or 1 is empty
					// the callback stays queued until LoadAll drains it.
					while (Loaded && m_waitingForConfig.TryDequeue(out action))
					{
						action(Loaded);
					}
				}
				return;
			}
			// With debug false a filled slot is kept as is; with debug true it is rebuilt, and
			// debug is passed as both the rebuild flag and the debug flag.
			bool rebuild = debug;
			if (rebuild || m_configXmlCollection[(int)collectionType] == null)
			{
				m_configXmlCollection[(int)collectionType] = ConfigXmlCollection.Create(collectionType, rebuild, debug);
			}
			if (onConfigLoaded != null)
			{
				onConfigLoaded(Loaded);
			}
		}

		public void LoadAll()
		{
			DoLoad(CollectionType.Devices);
			DoLoad(CollectionType.Preferences);
            Action<bool> action = null;
			while (m_waitingForConfig.TryDequeue(out action))
			{
				action(Loaded);
			}
		}

		private void DoLoad(CollectionType collectionType)
		{
			// Always rebuilds with the rebuild flag set and debug off, replacing any collection
			// already in the slot.
			m_configXmlCollection[(int)collectionType] = ConfigXmlCollection.Create(collectionType, true, false);
		}
	}
}
