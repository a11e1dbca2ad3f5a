/*
 * Reads account settings from every targeted device and publishes, as a value-map string, the
 * account names configured across those devices. LoadValues starts one forwarder load task per
 * device, all sharing the same request table. Each completion callback checks that device's reply
 * for receive errors, then reparses the settings of every device and raises a value-received
 * event. Get builds "key=name" pairs joined by "|" from the parsed settings. While State is
 * Freeze, neither loading nor parsing happens.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class SASharedValues
	{
		public IEnumerable<IDevice> Devices = new List<IDevice>();
	}

	public class StorageAccountsContainer : DynControlManager<Object>
	{
		private ArrayList m_devices = new ArrayList();

		/// <summary>
		/// Per device, maps account index 1 to 4 to its parsed settings. It is cleared and rebuilt
		/// on each successful read callback.
		/// </summary>
		private Dictionary<IDevice, Dictionary<UInt16, ConfAccountSettings>> m_confAccountSettings
			= new Dictionary<IDevice, Dictionary<UInt16, ConfAccountSettings>>();

		public enum ValueMapTypeEn
		{
			KeyNameValName = 0,
			KeyIdValName = 1
		}

		//
		// Class info
		//
		private static ClassInfo m_classInfo;

		public override ClassInfo ClassInfo
		{
			get
			{
				return StorageAccountsContainer.GetClassInfo();
			}
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new StorageAccountsContainer();
		}


		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("storageaccountscontainer");
				m_classInfo.createControl =
					m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
			}

			return m_classInfo;
		}

		public override void LoadValues()
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
			{
				return;
			}

			Reset();
			m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();

			Hashtable valuesTable = new Hashtable();
			// This one table instance is handed to every device's load task.
			valuesTable.Add(RcpPlusValue.GetRcppTagCode(RcppOpCodes.CONF_ACCOUNT_SETTINGS_r), new ForwarderValue(RcppOpCodes.CONF_ACCOUNT_SETTINGS_r, 1, 4u, 5000, 0));

			foreach (IDevice device in m_devices)
			{
				new ValueForwarderLoadTask(this, device, valuesTable,
					new ValueForwarderDoneEvent(ValueForwarderDoneRead));
			}
		}

		/// <summary>
		/// Called once per device as its load finishes. A successful reply triggers a reparse of
		/// all devices, including ones that have not answered yet.
		/// </summary>
		private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			Boolean readError = false;

			foreach (KeyValuePair<UInt16, ForwarderValue> current in args.Values)
			{
				if (current.Value.RcpPlusValueStatus.ReceiveError > 0)
				{
					// On error the old parsed settings stay in place and no event is raised.
					ReadWriteError = true;
					readError = true;
				}
			}
			if (readError == true)
			{
				return;
			}
			ParseReceivedValues();
			SendEventValueReceived();
		}

		public void ValueForwarderDoneWrite(IDevice device)
		{
		}

		public override object Get(string key)
		{
			if (key.Length == 0)
			{
				return null;
			}

			// No map is offered while the multiple-value flag is set.
			if (m_multipleValue == true)
			{
				return null;
			}

			switch (key)
			{
				case "valuemap_key_name_val_name":
					return GetValueMap(ValueMapTypeEn.KeyNameValName);
				case "valuemap_key_id_val_name":
					return GetValueMap(ValueMapTypeEn.KeyIdValName);
				default:
					break;
			}

			return null;
		}

		private static string tr(string text)
		{
			return Translator.Translate("StorageAccountsContainer", text);
		}

		private void ParseReceivedValues()
		{
			m_confAccountSettings.Clear();
			foreach (IDevice device in m_devices)
			{
				Dictionary<UInt16, ConfAccountSettings> deviceSettings = new Dictionary<ushort, ConfAccountSettings>();
				// Each of indices 1 to 4 is read from the same device value. When GetDeviceValue
				// returns null, the device gets an empty inner dictionary.
				for (UInt16 i = 1; i < 5; i++)
				{
					RcpPlusValue value = device.GetDeviceValue(0xB5E);
					if (value != null)
					{
						ConfAccountSettings confAccountSettings = new ConfAccountSettings(value.GetByteArray(i), i);
						deviceSettings.Add(i, confAccountSettings);
					}
				}
				m_confAccountSettings.Add(device, deviceSettings);
			}
		}

		private object GetValueMap(ValueMapTypeEn valueMapType)
		{
			String valueMap = "";

			Dictionary<string, GenericContainer2<int, int>> accountsInUse = new Dictionary<string, GenericContainer2<int, int>>();
			foreach (var deviceItem in m_confAccountSettings)
			{
				foreach (var accountSettings in deviceItem.Value)
				{
					// Only accounts that have a name and a Type of at most 2 are counted.
					if (accountSettings.Value.Name.Length > 0 && accountSettings.Value.Type <= 2)
					{
						GenericContainer2<int, int> accountInUse = null;
						// The first occurrence of a name stores its index and a count of 1. Later
						// occurrences only raise the count, so the index always comes from the
						// first device enumerated.
						if (!accountsInUse.TryGetValue(accountSettings.Value.Name, out accountInUse))
						{
							accountInUse = new GenericContainer2<int, int>();
							accountInUse.Value1 = accountSettings.Value.Index;
							accountInUse.Value2 = 1;
							accountsInUse.Add(accountSettings.Value.Name, accountInUse);
						}
						else
						{
							accountsInUse[accountSettings.Value.Name].Value2++;
						}
					}
				}
			}

			foreach (var accountInUse in accountsInUse)
			{
				// A name is listed only when its count equals the device count. With 3 devices, a
				// name counted 3 times is included and one counted 2 times is dropped. A name
				// repeated in two slots of one device also adds to the count.
				if (accountInUse.Value.Value2 == m_devices.Count)
				{
					if (valueMap.Length > 0)
					{
						valueMap += "|";
					}

					switch (valueMapType)
					{
						case ValueMapTypeEn.KeyNameValName:
							valueMap += accountInUse.Key + "=" + accountInUse.Key;
							break;
						case ValueMapTypeEn.KeyIdValName:
							// With accounts "arch" at index 2 and "backup" at index 1, this mode
							// yields "2=arch|1=backup". KeyNameValName would yield
							// "arch=arch|backup=backup".
							valueMap += accountInUse.Value.Value1.ToString() + "=" + accountInUse.Key;
							break;
						default:
							break;
					}
				}
			}

			return valueMap;
		}
	}
}
