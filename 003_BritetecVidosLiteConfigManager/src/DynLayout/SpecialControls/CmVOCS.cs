/*
 * Edits the per-line SubSampling, Scale and, for V2 configs, EncodingPreference settings of a set
 * of video compositor devices through one control. LoadValues picks a config version from the
 * devices' software versions, locks the control when the set is mixed, and sends read requests.
 * OnValuesLoaded then parses the replies into a VocsConfig per device and fills slave controls
 * keyed "L<line>.<name>". OnValueChanged records edits in ChangedControls, and SaveValues copies
 * them into every device's VocsConfig and writes it back. m_requestCount counts requests so
 * CheckSaveStatus can tell when every write has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using static Britetec.VidosLite.ConfigManager.RcppTools.VocsConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
	public class CmVOCS : DynControlManager<object> {
		/// <summary>
		/// Cached class description shared by all instances, built on first use by GetClassInfo.
		/// </summary>
		static ClassInfo m_classInfo = null;
		/// <summary>
		/// Shared per-run state: the chosen config version, the number of displayed lines, the
		/// recorded edits and a value collection per device.
		/// </summary>
		private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
		/// <summary>
		/// Snapshot of the target devices taken in LoadValues and reused by ProcessReceivedValues,
		/// InitGUI and SaveValues.
		/// </summary>
		private List<IDevice> m_devices;
		public class CIDs {
			public const string Label = "Label";
			public const string SubSampling = "SubSampling";
			public const string Scale = "Scale";
			public const string EncodingPreference = "EncodingPreference";
		}

		

		protected override void OnValueChanged(IDynControl iDynControl) {
			base.OnValueChanged(iDynControl);
			SetValueChanged();

			int line = 0;
			string cName = "";
			// The key is expected in the "L<digit>.<name>" form that SplitCid parses. If it is
			// shorter than four characters, line stays 0.
			var key = GetKey(iDynControl);
			SplitCid(key, out line, out cName);
			m_deviceValueCollection.ChangedControls.Add(0, key, iDynControl.ValueString);

			if (m_deviceValueCollection.ConfigVersion == ConfigVersionEn.V1NDx) {
				//for V1NDx we need to disable SubSampling and Scale edit if other lines are selected due to clock limitation of the device....
				for (int i = 1; i < 5; i++) {
					GetSlave(AssemblyCID(i, CIDs.SubSampling)).AlwaysDisabled = !(line == i);
					GetSlave(AssemblyCID(i, CIDs.Scale)).AlwaysDisabled = !(line == i);
				}
			}
		}

		

		public CmVOCS() {
			m_control = new object();
		}

		public override ClassInfo ClassInfo {
			get {
				return GetClassInfo();
			}
		}

		public static IDynControl CreateDynControl(Attributes a) {
			return new CmVOCS();
		}

		public static IDynControl CreateDynControlParams() {
			return new CmVOCS();
		}

		/// <summary>
		/// Built lazily once. Both the desktop and the web creation delegates point at
		/// CreateDynControl.
		/// </summary>
		public static ClassInfo GetClassInfo() {
			if (null == m_classInfo) {
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CmVOCS");
				m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
				ClassInfo.CreateControlDelegate createControl = CreateDynControl;
				m_classInfo.createControl = createControl;
				ClassInfo.CreateControlDelegate createWebControl = CreateDynControl;
				m_classInfo.createWebControl = createWebControl;
			}
			return m_classInfo;
		}

		private static string tr(string text) {
			return Translator.Translate("CmVOCS", text);
		}

		public override void LoadValues() {
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null) {
				return;
			}
			// Clears earlier device data before recounting, so the version and line count start
			// again from 2 and V1NDx.
			Reset();
			m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
			Int32ValueContainer maxLines = new Int32ValueContainer();
			int cameraCount = 0;
			int encoderCount = 0; 
			int encoderV2Count = 0;
			
			foreach (var device in m_devices) {
				switch (device.TypeInfo.DeviceType) {
					// A device type not listed here leaves maxLines untouched.
					case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ModuleVideoCompositor8: maxLines.Value = 2; break;
					case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ModuleVideoCompositor16:
					case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.ModuleVideoCompositor32: maxLines.Value = 4; break;
				}

				// Versions of 0x1100 and above count as encoderV2, 0x1060 to 0x10FF as encoder,
				// and anything lower as camera. For example, 0x1080 increments encoderCount.
				if (device.SWVersionInt >= 17 * 0x100) { //0x1100 or greater
					encoderV2Count++;
				} else if (device.SWVersionInt >= 0x1060) { //0x1060 or greater
					encoderCount++;
				} else {
					cameraCount++;
				}
			}
			// When the container reports multiple values, the display falls back to two lines.
			if (maxLines.MultipleValue) {
				m_deviceValueCollection.DisplayCount = 2;
			} else {
				m_deviceValueCollection.DisplayCount = maxLines.Value;
			}

			//Check if we have mixed device config...
			int variantCount = 0;
			if(cameraCount > 0) variantCount++;
			if (encoderCount > 0) variantCount++;
			if (encoderV2Count > 0) variantCount++;
			// Returning here skips BeginLoad, so a mixed set sends no read requests.
			if (variantCount > 1) {
				// Mixed device configuration -> We cannot handle this -> Lock Control
				this.LockControl(""); 
				return;
			} else {
				//All devices are OK
				if (cameraCount > 0) {
					m_deviceValueCollection.ConfigVersion = ConfigVersionEn.V1NDx;
				} else if(encoderCount > 0) {
					m_deviceValueCollection.ConfigVersion = ConfigVersionEn.V1ND0;
				} else if (encoderV2Count > 0) {
					m_deviceValueCollection.ConfigVersion = ConfigVersionEn.V2;
				}
			}

			BeginLoad(0);

			foreach (var device in m_devices) {
				var valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);

				switch (m_deviceValueCollection.ConfigVersion) {
					case ConfigVersionEn.V1NDx: //OpCode module-video-compositor-timing_VocsCfgV1
						// V1NDx reads each line separately with the line number as index, so two
						// lines cost two requests per device. The other versions read the whole
						// config once at index 0.
						for (ushort line = 1; line <= m_deviceValueCollection.DisplayCount; line++) {
							// Each request is counted before it is sent so the count matches the
							// replies the base class waits for.
							m_requestCount++;
							device.ReadDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV1Read, line, new ValueOptions(this));
						}
						break;
					case ConfigVersionEn.V1ND0:
						m_requestCount++;
						device.ReadDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV1Read, 0, new ValueOptions(this));
						break;
					case ConfigVersionEn.V2:
						m_requestCount++;
						device.ReadDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV2Read, 0, new ValueOptions(this));
						break;
				}
			}

			EndLoad();
		}

		public override void SaveValues() {
			if (State != ControlState.Saving) SetState(ControlState.Saving);
			BeginSave();

			// Line numbers touched by any edit. V1NDx writes only these lines.
			HashSet<int> lines = new HashSet<int>();

			//Evaluate which lines have changed....
			foreach (var item in m_deviceValueCollection.ChangedControls) {
				int line;
				string cName;
				if (SplitCid(item.Value.ControlId, out line, out cName)) {
					lines.Add(line);
					// The same edited value is applied to that line's item on every device that
					// has a config.
					foreach (var device in m_devices) {
						var valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);

						if (valueCollection.VocsConfig != null) {

							var vocsItem = valueCollection.VocsConfig.GetItem(line);
							if (vocsItem != null) {
								switch (cName) {
									case CIDs.SubSampling:
										vocsItem.SubSampling = GuardedConvert.ToInt16(item.Value.Value);
										break;
									case CIDs.Scale:
										vocsItem.Scale = GuardedConvert.ToInt16(item.Value.Value);
										break;
									case CIDs.EncodingPreference:
										vocsItem.Flags = GuardedConvert.ToUInt16(item.Value.Value, 0x000A);
										break;
								}

							}
						}
					}
				}
			}

			// For V1ND0 and V2, the whole config is written at index 0 for every device that has
			// one, even when no edit touched it.
			foreach (var device in m_devices) {
				var valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);	
				if (valueCollection.VocsConfig != null) {
					switch (m_deviceValueCollection.ConfigVersion) {
						case ConfigVersionEn.V1NDx: //OpCode module-video-compositor-timing_VocsCfgV1
							foreach (KeyValuePair<ushort, VocsItem> item in valueCollection.VocsConfig.Items) {
								if (lines.Contains(item.Key)) {
									m_requestCount++;
									device.WriteDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV1Write, item.Key, item.Value.GetByteArr(), this.GetValueOptions());
								}

							}
							break;
						case ConfigVersionEn.V1ND0:
							m_requestCount++;
							device.WriteDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV1Write, 0, valueCollection.VocsConfig.GetByteArr(), this.GetValueOptions());
							break;
						case ConfigVersionEn.V2:
							m_requestCount++;
							device.WriteDeviceValue(OpCode.ModuleVideoCompositorVocsCfgV2Write, 0, valueCollection.VocsConfig.GetByteArr(), this.GetValueOptions());
							break;
					}
				}
			}
			EndSave();
		}

		/// <summary>
		/// For example, AssemblyCID(2, "Scale") returns "L2.Scale".
		/// </summary>
		private string AssemblyCID(int line, string cid) {
			return "L" + line.ToString() + "." + cid;
		}

		private bool SplitCid(string cid, out int line, out string cName) {
			line = 0;
			cName = "";
			if (string.IsNullOrEmpty(cid) || cid.Length < 4) return false;

			line = GuardedConvert.ToInt32(cid.Substring(1, 1));
			cName = cid.Substring(3);
			return true;
		}

		protected override void CheckSaveStatus() {
			// Returns until every counted write has been answered.
			if (SavedCount != RequestCount) {
				return;
			}

			if (State != ControlState.Error) {
				// Once all writes are answered and none failed, the devices are reset.
				DeviceTools.ResetDevices(Info.IDynParentControl.IResourceView, 0);
			}
		}

		public override void Reset() {
			base.Reset();
			m_deviceValueCollection.Clear();
		}

		protected override void OnValuesLoaded() {
			// A frozen control ignores arriving values.
			if (State == ControlState.Freeze) return;
			ProcessReceivedValues();
		}

		/// <summary>
		/// Clear restores the same defaults the properties start with, so each load starts from two
		/// lines and V1NDx.
		/// </summary>
		public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection> {
			/// <summary>
			/// How many lines we can display (depends on max. possible lines from device)
			/// </summary>
			public int DisplayCount { get; set; } = 2;
			/// <summary>
			/// ConfigVersion of the module
			/// </summary>
			public ConfigVersionEn ConfigVersion { get; set; } = ConfigVersionEn.V1NDx;

			/// <summary>
			/// clear all data for a fresh start
			/// </summary>
			public override void Clear() {
				base.Clear();
				DisplayCount = 2;
				ConfigVersion = ConfigVersionEn.V1NDx;
			}
		}

		public class ValueCollection : ValueCollectionBase {
			public VocsConfig VocsConfig { get; set; }
		}

		private void ProcessReceivedValues() {

			foreach (var device in m_devices) {
				var valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);

				RcpPlusValue vocsRcp = null;
				switch (m_deviceValueCollection.ConfigVersion) {
					case ConfigVersionEn.V1NDx:
					case ConfigVersionEn.V1ND0:
						vocsRcp = device.GetDeviceValue(OpCodes.OpCodeModuleVideoCompositorVocsCfgV1);
						break;
					case ConfigVersionEn.V2:
						vocsRcp = device.GetDeviceValue(OpCodes.OpCodeModuleVideoCompositorVocsCfgV2);
						break;
				}

				if (vocsRcp != null) {
					// ix tracks each value's position even when a value is null and skipped, so it
					// always equals the index the value was requested with.
					int ix = -1;
					foreach (var value in vocsRcp.Values) {
						ix++;
						if (value == null) {
							continue;
						}
						byte[] vocsBytes = vocsRcp.GetByteArray((ushort)ix);
						if (vocsBytes != null) {
							// Index 0 holds the whole config, as read for V1ND0 and V2. Higher
							// indexes are single lines from V1NDx reads and are added to a config
							// created on demand.
							if (ix == 0) {
								valueCollection.VocsConfig = new VocsConfig(m_deviceValueCollection.ConfigVersion, vocsBytes);
							} else {
								if (valueCollection.VocsConfig == null) {
									valueCollection.VocsConfig = new VocsConfig(m_deviceValueCollection.ConfigVersion);
								}
								valueCollection.VocsConfig.AddItem(vocsBytes, ix);
							}
						}
					}
				}
			}
			InitGUI();
		}

		private void InitGUI() {

			SuspendLayout(); //Suspend layout -> create or delete lines -> then layout is performed

			//Visible of EncodingPreference control
			for (int i = 1; i < 5; i++) {
				// EncodingPreference is shown on all four lines only for V2 configs.
				SetControlVisibleByKey(new string[] { AssemblyCID(i, CIDs.EncodingPreference) } , m_deviceValueCollection.ConfigVersion == ConfigVersionEn.V2);
			}

			//Add the Values...
			foreach (var device in m_devices) {
				var valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
				// Each device adds its own value to the same slave, so several devices feed one
				// control per setting.
				if (valueCollection.VocsConfig != null) {
					foreach (var item in valueCollection.VocsConfig.Items) {
						GetSlave(AssemblyCID(item.Key, CIDs.Label)).AddValue(null, "", null);
						GetSlave(AssemblyCID(item.Key, CIDs.SubSampling)).AddValue(null, item.Value.SubSampling.ToString(), null);
						GetSlave(AssemblyCID(item.Key, CIDs.Scale)).AddValue(null, item.Value.Scale.ToString(), null);
						if (m_deviceValueCollection.ConfigVersion == ConfigVersionEn.V2) {
							GetSlave(AssemblyCID(item.Key, CIDs.EncodingPreference)).AddValue(null, item.Value.Flags.ToString(), null);
						}

					}
				}
			}

			for (int line = 1; line < 5; line++) {
				//hide disabled lines
				IDynControl ctrl = GetSlave(AssemblyCID(line, CIDs.SubSampling));
				// A line's Label, SubSampling and Scale controls are shown only when its
				// SubSampling control has left the Loading state.
				SetControlVisibleByKey(new string[] { AssemblyCID(line, CIDs.Label), AssemblyCID(line, CIDs.SubSampling), AssemblyCID(line, CIDs.Scale)},  ctrl.State != ControlState.Loading);
			}
			ResumeLayout(); //Resume layout -> layout is performed -> but not force a control refresh yet
		}
	}
}
