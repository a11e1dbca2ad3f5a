/*
 * Manager for an audio analytics group with a single Enabled key. LoadValues takes the device list
 * and SaveValues sets the Saving state, but both only open and close the load or save without
 * sending any device request. When values are loaded and the manager is not frozen, InitGUI reads
 * a fixed JSON text into the nested AaiGunshot, DataGS and DataGunshot types, changes the
 * threshold and serializes the result again.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	using System.Linq;
	using System.Collections.Generic;

	using System.Text.Json;
	using System.Text.Json.Serialization;

	using Britetec;

	using Britetec.RcpPlus;

	using Britetec.VidosLite.ConfigManager.Resources.Devices;

	using Britetec.VidosLite.ConfigManager.RcppTools;
	using Britetec.VidosLite.ConfigManager.Utility;

	using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;


	public class CmAudioAnalytics : DynControlManager<object>
	{
		public class CIDs
		{
			public const string Enabled = "Enabled";
		}


		public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
		{
		}

		public class ValueCollection : ValueCollectionBase
		{
		}

		private static ClassInfo m_classInfo;

		private List<IDevice> m_devices;
		private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

		public CmAudioAnalytics()
		{
			this.m_control = new object();
		}

		protected override void OnValueChanged(IDynControl iDynControl)
		{
			// Only marks the manager changed; there is no dependent slave to rebuild.
			base.OnValueChanged(iDynControl);

			SetValueChanged();
		}

		public override ClassInfo ClassInfo
		{
			get { return GetClassInfo(); }
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmAudioAnalytics();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmAudioAnalytics();
		}

		/// <summary>
		/// Lazily builds one shared ClassInfo; the desktop and web factories both use
		/// CreateDynControl.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			// actually for slave control there is no ClassInfo instance needed it's just for completion
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CmAudioAnalytics");
				m_classInfo.SetProperties(DCProperties.CoverGroupOnError);

				// set method to make dynamic control element
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CmAudioAnalytics.CreateDynControl);
				m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CmAudioAnalytics.CreateDynControl);

			}
			return m_classInfo;
		}

		public override void LoadValues()
		{
			if (this.Info.IDynParentControl.IResourceView.Targets.Devices == null)
				return;

			Reset();

			// The copied list is not read by any code in this class.
			m_devices = this.Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
			BeginLoad(0);
			EndLoad();

		}

		public override void SaveValues()
		{
			if (State != ControlState.Saving)
				SetState(ControlState.Saving);

			BeginSave();
			EndSave();
		}

		public override void Reset()
		{
			base.Reset();
			m_deviceValueCollection.Clear();

		}

		protected override void OnValuesLoaded()
		{

			if (State == ControlState.Freeze)
				return;

			ProcessReceivedValues();
		}

		private void ProcessReceivedValues()
		{
			InitGUI();

		}


		private void InitGUI()
		{
			// The text holds one gunshot entry with threshold 100, sensitivity 5 and mode
			// "outdoor".
			string jsonContent = "{\r\n\t\"AAI_GUNSHOT\": {\r\n\t\t\"data\": {\r\n\t\t\t\"threshold\": 100,\r\n\t\t\t\"sensitivity\": 5,\r\n\t\t\t\"mode\": \"outdoor\"\r\n\t\t}\r\n\t}\r\n}";

			// The JSON keys match the property names exactly, and default matching is
			// case-sensitive. Renaming a property leaves it null, and the next line then throws.
			AaiGunshot jsonStruct = JsonSerializer.Deserialize<AaiGunshot>(jsonContent);
			// Only the threshold changes, from 100 to 80; sensitivity and mode are kept.
			jsonStruct.AAI_GUNSHOT.data.threshold = 80;

			// With default options the output has no indentation.
			string serializedJsonStruct = JsonSerializer.Serialize(jsonStruct);

		}

		private static string tr(string text)
		{
			return Translator.Translate("CmAudioAnalytics", text);
		}

		public class AaiGunshot
		{
			public DataGS AAI_GUNSHOT
			{
				get;
				set;
			}
		}


		public class DataGS
		{
			public DataGunshot data
			{
				get; 
				set;
			}
		}


		public class DataGunshot
		{
			public int threshold
			{
				get;
				set;
			}

			public int sensitivity
			{
				get;
				set;
			}

			public string mode
			{
				get;
				set;
			}
		}
	}
}
