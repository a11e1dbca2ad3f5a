/*
 * Drives a storage-target page for one or more devices: it reads each device's address, management
 * mode, media, storage list, span data and iSCSI credentials, merges them into per-recording
 * state, and shows or hides rows of target controls to match. LoadValues issues the reads and
 * counts pending replies in m_loadValues; when the count reaches zero with no error,
 * OnLoadValuesCompleted fills the RecData for each recording and lays out the rows. User edits
 * flow through OnModeChange, the add buttons, UpdateLayout and UpdateCheckbox. SaveValues writes
 * storage lists, credentials, the ANR flag and span data, counting them in m_written, and the last
 * successful write reloads everything. For a single device, a one-second timer keeps rereading the
 * storage list so UpdateStatus can refresh the status text.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// Holds one RecData per recording (one or two), each owning one TargetControlRow per Target.
	/// It also holds one DeviceStorageInfo per selected device, keyed by the device URL ID. Values
	/// from every device are merged into those rows, so the page edits several devices at once.
	/// </summary>
	public class StorageManager: DynControlManager<object>
	{
		private const string xmlISCSI = "ISCSI";
		private const string xmlLocal = "Local";
		
		/// <summary>
		/// Created on the first LoadValues and kept for the control's lifetime. It is concurrent
		/// because reply callbacks read it from outside the UI thread.
		/// </summary>
		internal ConcurrentDictionary<string, DeviceStorageInfo> m_storageInfo;
		/// <summary>
		/// Pending-reply counter for a load. It is changed only through Interlocked, and
		/// OnLoadValuesCompleted is queued when a decrement brings it to zero.
		/// </summary>
		private int m_loadValues;
		/// <summary>
		/// Pending-write counter for a save. It is set to -1 on the first failed write, so later
		/// successes never bring it back to zero.
		/// </summary>
		private int m_written;

		/// <summary>
		/// Reads span status for single storage descriptors. Its FsSpanReadDone event drives
		/// UpdateStatus.
		/// </summary>
		private FsSpanReader m_spanReader = new FsSpanReader(null);

		/// <summary>
		/// Last summary string of visible rows for each recording, indexed by RecData.Index. A
		/// later load compares against it to decide whether to send an audit event.
		/// </summary>
		private string[] m_storageMap = new string[2];

		public const int PrimaryID = 0;
		public const int SecondaryID = 1;

		private const string TargetMode_OFF = "0";
		private const string TargetMode_LOCAL = "1";
		private const string TargetMode_ISCSI = "2";
		private const string TargetMode_VRM = "3";

		private const Britetec.RcpPlus.OpCode OpIscsiAuthRead = (Britetec.RcpPlus.OpCode)0x0AB00C30;
		private const Britetec.RcpPlus.OpCode OpIscsiAuthWrite = (Britetec.RcpPlus.OpCode)0x0AB00C31;
		private const Britetec.RcpPlus.OpCode OpStorageListWrite = (Britetec.RcpPlus.OpCode)0x0A370C31;
		private const Britetec.RcpPlus.OpCode OpAnrWrite = (Britetec.RcpPlus.OpCode)0x0BCD0131;
		private const Britetec.RcpPlus.OpCode OpRecordingMgmtModeWrite = (Britetec.RcpPlus.OpCode)0x0A890131;
		private const Britetec.RcpPlus.OpCode OpRecordingManagerAddressWrite = (Britetec.RcpPlus.OpCode)0x0AEB0C31;

		private static ClassInfo m_classInfo = null;
		/// <summary>
		/// Starts empty so that Primary and Secondary return null until AttachControls sizes it.
		/// </summary>
		internal RecData[] Recordings = new RecData[0];

		internal IDynControl m_anrCheckbox;
		internal bool m_passwordModified;
		/// <summary>
		/// Set once the SD card status tab has been removed, so the removal is queued only once per
		/// control.
		/// </summary>
		private bool m_sdCardRemoved;

		/// <summary>
		/// Status put on the ANR checkbox by ActivateControls whenever the primary recording is not
		/// VRM-managed or the secondary recording has no local or iSCSI target.
		/// </summary>
		private static StatusInfo s_needsDual = new StatusInfo(Design.IxdalinStyle2018.ControlStatus.Locked, null, tr("Requires secondary recording"), IconEnum.Info);

		/// <summary>
		/// A null timer is what IsDisposed tests, so Dispose must null it after stopping it.
		/// </summary>
		private Timer m_statusUpdateTimer = new Timer();

		public StorageManager()
		{
			// Saving is driven only through SaveValues and its write counting.
			SupportAutoSave = false;
		}

		internal RecData Primary
		{
			// Returns null rather than throwing when Recordings is still the initial empty array.
			get
			{
				if (Recordings.Length < 1)
					return null;

				return Recordings[PrimaryID];
			}
		}
		internal RecData Secondary
		{
			// Null when only one recording exists, so callers must check it before use. For
			// example, a page with no "type2" key and no "Recording/2" control gets a length of 1.
			get
			{
				if (Recordings.Length < SecondaryID + 1)
					return null;

				return Recordings[SecondaryID];
			}
		}

		public static string tr(string text)
		{
			return Translator.Translate("StorageManagement:Main", text);
		}

		#region Targets

		/// <summary>
		/// Identifies one of five target slots by index: two local, two iSCSI and one VRM.
		/// Instances are only the five statics, and equality and hashing use Index alone, so a
		/// Target works as a dictionary key.
		/// </summary>
		public sealed class Target
		{
			public readonly static Target Local1 = new Target(Local1Index);
			public readonly static Target Local2 = new Target(Local2Index);
			public readonly static Target iSCSI1 = new Target(Iscsi1Index);
			public readonly static Target iSCSI2 = new Target(Iscsi2Index);
			public readonly static Target VRM = new Target(VrmIndex);

			public int Index;

			internal const int Local1Index = 0;
			internal const int Local2Index = 1;
			internal const int Iscsi1Index = 2;
			internal const int Iscsi2Index = 3;
			internal const int VrmIndex = 4;

			Target(int index)
			{
				Index = index;
			}

			/// <summary>
			/// Each target owns one bit: Local1 = 1, Local2 = 2, iSCSI1 = 4, iSCSI2 = 8, VRM = 16.
			/// Several targets can be OR'ed into a single RecordingTargetMode.
			/// </summary>
			internal RecordingTargetMode TargetMode { get { return (RecordingTargetMode)(1 << Index); } }
			internal StorageDescriptor.StorageType StrageType 
			{ 
				get 
				{
					// Gives the descriptor type used when SaveValues must create a new descriptor
					// for this slot. VRM has no descriptor type and falls to _UNKNOWN.
					switch (Index)
					{
						case Local1Index:
							return StorageDescriptor.StorageType.SD;
						case Local2Index:
							return StorageDescriptor.StorageType.SECOND_SD;
						case Iscsi1Index:
						case Iscsi2Index:
							return StorageDescriptor.StorageType.ISCSI;
						default:
							return StorageDescriptor.StorageType._UNKNOWN;
					}
				}
			}

			/// <summary>
			/// The range checks depend on the two iSCSI indices and the two local indices each
			/// being consecutive.
			/// </summary>
			public bool IsIscsi => Index >= iSCSI1.Index && Index <= iSCSI2.Index;
			public bool IsLocal => Index >= Local1.Index && Index <= Local2.Index;
			public bool IsVRM => Index == VRM.Index;

			public override string ToString()
			{
				switch (Index)
				{
					case Local1Index:
						return "First local target";
					case Local2Index:
						return "Second local target";
					case Iscsi1Index:
						return "First external target";
					case Iscsi2Index:
						return "Second external target";
					case VrmIndex:
						return "Storage manager";
					default:
						return base.ToString();
				}
			}

			public override bool Equals(object obj)
			{
				return obj is Target && (obj as Target).Index == Index;
			}

			public override int GetHashCode()
			{
				return Index;
			}

			/// <summary>
			/// Assigns descriptors to slots in the order they arrive for one device. A SECOND_SD
			/// descriptor always takes Local2, and any other local descriptor takes Local1, or
			/// Local2 if Local1 is already filled. Non-local descriptors take iSCSI1 first and then
			/// iSCSI2. For example, the list [SD, ISCSI, ISCSI] maps to Local1, iSCSI1 and iSCSI2.
			/// A third iSCSI descriptor would map to iSCSI2 again and overwrite the earlier entry.
			/// </summary>
			public static Target GetTarget(StorageDescriptor sd, StorageDescDict storageMap)
			{
				if (sd.IsLocal)
				{
					if (sd.type == StorageDescriptor.StorageType.SECOND_SD)
						return Local2;

					if (storageMap.ContainsKey(Local1))
						return Local2;

					return Local1;
				}
				else
				{
					if (storageMap.ContainsKey(iSCSI1))
						return iSCSI2;

					return iSCSI1;
				}
			}
		}
		#endregion

		#region Recording target mode

		/// <summary>
		/// Multiple and Unchanged are sentinels, not target sets. Their values contain every target
		/// bit, so HasFlag is true for all targets on them, which is why the RecData Is* properties
		/// exclude both explicitly.
		/// </summary>
		[Flags]
		internal enum RecordingTargetMode
		{
			Off = 0,
			Local1 = 1 << Target.Local1Index,
			Local2 = 1 << Target.Local2Index,
			iSCSI1 = 1 << Target.Iscsi1Index,
			iSCSI2 = 1 << Target.Iscsi2Index,
			VRM = 1 << Target.VrmIndex,
			Multiple = 255,
			Unchanged = 65535,
		}

		/// <summary>
		/// Per-recording state. activeTargetMode and availableModes hold the merged result across
		/// devices, while the tmp* fields are scratch values rebuilt for each device inside
		/// OnLoadValuesCompleted before being merged.
		/// </summary>
		internal class RecData
		{
			private int m_index;
			public Dictionary<Target, TargetControlRow> rows;
			public IDynControl infoControl;
			public IDynControl addButton;
			public IDynControl modeControl;

			public bool recordingActive;

			public RecordingTargetMode activeTargetMode;
			public RecordingTargetMode tmpTargetMode;

			public RecordingTargetMode availableModes;
			public RecordingTargetMode tmpAvailableModes;

			public int Index => m_index;
			public bool IsPrimary => m_index == PrimaryID;
			public bool IsSecondary => m_index == SecondaryID;
			public bool IsVrmManaged => activeTargetMode.HasFlag(RecordingTargetMode.VRM) && !IsMultiple && !IsUnchanged;
			public bool IsLocal => (activeTargetMode.HasFlag(RecordingTargetMode.Local1) || activeTargetMode.HasFlag(RecordingTargetMode.Local2)) && !IsMultiple && !IsUnchanged;
			public bool IsISCSI => (activeTargetMode.HasFlag(RecordingTargetMode.iSCSI1) || activeTargetMode.HasFlag(RecordingTargetMode.iSCSI2)) && !IsMultiple && !IsUnchanged;
			/// <summary>
			/// Maps each device to the media bits it reported, so the local-storage counts below
			/// can tell whether every device has an SD card.
			/// </summary>
			public readonly Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, StorageDescriptor.StorageMap> LocalStoragesPerDevice = new Dictionary<IDevice, StorageDescriptor.StorageMap>();
			public bool IsMultiple => activeTargetMode == RecordingTargetMode.Multiple;
			public bool IsUnchanged => activeTargetMode == RecordingTargetMode.Unchanged;

			public int LocalStorageCountInDevices
			{
				get
				{
					// Counts devices, not cards. For example, three devices where two report SD
					// give 2, so HasLocalStorageInAllDevices is false and
					// LocalStorageNotInAllDevices is true.
					return LocalStoragesPerDevice.Values.Count(x => (x & (StorageDescriptor.StorageMap.SD | StorageDescriptor.StorageMap.SECOND_SD)) != 0);
				}
			}

			public bool HasLocalStorageInAllDevices
			{
				get
				{
					var count = LocalStorageCountInDevices;
					return count > 0 && count == LocalStoragesPerDevice.Count;
				}
			}

			public bool LocalStorageNotInAllDevices
			{
				get
				{
					var count = LocalStorageCountInDevices;
					return count > 0 && count < LocalStoragesPerDevice.Count;
				}
			}

			public RecData(int index = 0)
			{
				m_index = index;
				rows = new Dictionary<Target, TargetControlRow>();
			}
		}
		#endregion

		/// <summary>
		/// Factory registered in GetClassInfo. The attributes are ignored.
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			return new StorageManager();
		}

		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}

		bool IsDisposed => m_statusUpdateTimer == null;

		/// <summary>
		/// Stops the timer before releasing it so that no further Tick callbacks start new reads.
		/// Nulling it marks the control as disposed for every asynchronous callback.
		/// </summary>
		public override void Dispose()
		{
			if (m_statusUpdateTimer != null)
			{
				m_statusUpdateTimer.Stop();
				m_statusUpdateTimer.Dispose();
				m_statusUpdateTimer = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Builds the shared class description once and registers the same factory for both the
		/// forms and web control delegates.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("storagemanager");

				m_classInfo.SetProperties(DCProperties.UserPrivileges);

				m_classInfo.createControl += new ClassInfo.CreateControlDelegate(StorageManager.CreateDynControl);
				m_classInfo.createWebControl += new ClassInfo.CreateControlDelegate(StorageManager.CreateDynControl);
			}

			return m_classInfo;
		}

		/// <summary>
		/// NonVRMTargets and AllTargets are built from the arrays above them. Static initializers
		/// run in source order, so moving them above their sources would make Concat receive null.
		/// The resulting order Local1, Local2, iSCSI1, iSCSI2, VRM is also the order in which rows
		/// are saved and summarised.
		/// </summary>
		public static Target[] IscsiTargets = { Target.iSCSI1, Target.iSCSI2 };
		public static Target[] LocalTargets = { Target.Local1, Target.Local2 };
		public static Target[] NonVRMTargets = LocalTargets.Concat(IscsiTargets).ToArray();
		public static Target[] AllTargets = NonVRMTargets.Concat(new[] { Target.VRM }).ToArray();

		public override bool IsValueChanged
		{
			get { return base.IsValueChanged; }
			// Clearing the changed flag also forgets a password edit, so a later save does not
			// rewrite credentials that were already written or discarded.
			set
			{
				base.IsValueChanged = value;
				if (!value)
					m_passwordModified = false;
			}
		}

		public override void SetAttribute(string key, string val)
		{
			base.SetAttribute(key, val);
		}

		internal IDynControl getButton(IDynControl dc)
		{
			return dc;
		}

		/// <summary>
		/// Creates the RecData array and wires the layout's registered controls to it by key. Then
		/// it creates one hidden TargetControlRow for every Target in every recording. Controls the
		/// layout does not supply are replaced by stand-alone text box and button objects, so later
		/// code can use modeControl and addButton without null checks.
		/// </summary>
		private void AttachControls()
		{
			// Two recordings are used when any registered control belongs to "Recording/2" or a
			// "type2" mode control exists; otherwise one. This must run before the switch below,
			// because Secondary is null with a single recording.
			int recordingCount = m_registeredControlsByKey.Values.Any(v => v.Info.AbsoluteCID.Contains("Recording/2")) || m_registeredControlsByKey.ContainsKey("type2") ? 2 : 1;
			Recordings = new RecData[recordingCount];
			for (int index = 0; index < recordingCount; ++index)
				Recordings[index] = new RecData(index);

			foreach (var controlCID in m_registeredControlsByKey)
			{
				switch (controlCID.Key)
				{
					case "InfoLine1":
						Primary.infoControl = controlCID.Value;
						controlCID.Value.valueChanged += OnInfoControlClick;
						break;
					case "InfoLine2":
						Secondary.infoControl = controlCID.Value;
						controlCID.Value.valueChanged += OnInfoControlClick;
						break;
					case "add1":
						Primary.addButton = controlCID.Value;
						controlCID.Value.valueChanged += m_addButton_click;
						break;
					case "add2":
						Secondary.addButton = controlCID.Value;
						controlCID.Value.valueChanged += m_addButton_click;
						break;
					case "type1":
						Primary.modeControl = controlCID.Value;
						controlCID.Value.valueChanged += OnModeChange;
						break;
					case "type2":
						recordingCount = 2;
						Secondary.modeControl = controlCID.Value;
						controlCID.Value.valueChanged += OnModeChange;
						break;
				}

				// Mode ("type") and address ("addr") controls are tied to the running state of
				// their own recording, chosen by whether the control's CID contains "Recording/2".
				if (controlCID.Key.Contains("type") || controlCID.Key.Contains("addr"))
				{
					if (controlCID.Value.Info.AbsoluteCID.Contains("Recording/2"))
						controlCID.Value.DisableCondition |= Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.DisableConditionEnum.HdRecordingActive2;
					else
						controlCID.Value.DisableCondition |= Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.DisableConditionEnum.HdRecordingActive1;
				}
			}

			m_anrCheckbox = Info.IDynParentControl.GetControlByCID(ParentControl.Info.ToAbsoluteCID("ANR"));

			// Every recording gets a row for every target, including VRM, so later code can index
			// rows[target] without checking keys. Rows start hidden until UpdateLayout decides
			// what to show.
			foreach (Target target in AllTargets)
			{
				foreach (RecData recording in Recordings)
				{
					TargetControlRow tcr = new TargetControlRow(this, m_registeredControlsByKey, m_registredAttibutesByKey, recording, target, m_storageInfo.Count);

					recording.rows.Add(target, tcr);

					tcr.Visible = false;
				}
			}

			foreach (RecData recording in Recordings)
			{
				if (recording.modeControl == null)
					recording.modeControl = new WebDynTextBox();
				if (recording.addButton == null)
					recording.addButton = new WebDynButton();
			}
		}

		/// <summary>
		/// Starts one load cycle. It is skipped while frozen, and it is called again after each
		/// successful save. The per-device storage info and control wiring are built only on the
		/// first call. Every call resets the registered non-group controls and reissues all reads,
		/// so results always come from a fresh round.
		/// </summary>
		public override void LoadValues()
		{
			if (State == ControlState.Freeze)
				return;

			SetState(ControlState.Loading);

			if (m_storageInfo == null)
			{
				m_storageInfo = new ConcurrentDictionary<string, DeviceStorageInfo>();
				// Each DeviceStorageInfo is handed the span read and write callbacks, so span
				// results for that device come back through OnRecSpanReadDone and
				// OnRecSpanWriteDone.
				foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
					m_storageInfo[device.URL.ID] = new DeviceStorageInfo(device, OnRecSpanReadDone, OnRecSpanWriteDone);
				m_spanReader.FsSpanReadDone += m_spanReader_FsSpanReadDone;

				AttachControls();
			}

			foreach (IDynControl cntrl in m_registeredControlsByKey.Values)
				if (!(cntrl is IDynControlGroup))
					cntrl.Reset();

			Reset();

			m_statusUpdateTimer.Stop();
			// Expected replies: six parameter reads per device, each answered once through
			// OnValueResponse, whether it brings a value or an error. One more is held while the
			// reads are issued and released at the end, so replies cannot take the counter to zero
			// before every read is counted. Two devices start the count at 12 + 1.
			m_loadValues = 6 * Info.IDynParentControl.IResourceView.Targets.Devices.Count() + 1;

			LoadValue("rcpp:007C1030n0", GetValueOptions(OnValueResponse, null));
			LoadValue("rcpp:0A890130n0", GetValueOptions(OnValueResponse, null));
			LoadValue("rcpp:09D40C30n0", GetValueOptions(OnValueResponse, null));
			LoadValue("rcpp:0A370C30n0", GetValueOptions(OnValueResponse, null));
			LoadValue("rcpp:0AEB0c30n1", GetValueOptions(OnValueResponse, null));
			LoadValue("rcpp:0AEB0c30n2", GetValueOptions(OnValueResponse, null));

			// Each span read adds one to the pending count because OnRecSpanReadDone reports back
			// through OnValueResponse. A device meeting both firmware checks adds three, so two
			// such devices give 12 + 1 + 6 = 19.
			foreach (var di in m_storageInfo.Values)
			{
				if (RcppUtil.IsDeviceFirmwareVersion(di.Device, ">=", 1024u))
				{
					System.Threading.Interlocked.Add(ref m_loadValues, 2);
					di.SpanMgr.ReadRecSpanData(1);
					di.SpanMgr.ReadRecSpanData(2);
				}

				if (RcppUtil.IsDeviceFirmwareVersion(di.Device, ">=", 1104u))
				{
					System.Threading.Interlocked.Increment(ref m_loadValues);
					di.Device.ReadDeviceValue(OpIscsiAuthRead, 0, GetValueOptions(OnValueResponse, null));
				}
			}

			// Releases the count held while the reads were issued.
			OnValueResponse("", null, null);
		}

		/// <summary>
		/// Raised by the span reader off the UI thread, so the status update is queued onto the
		/// parent's synchronisation object.
		/// </summary>
		private void m_spanReader_FsSpanReadDone(FsSpanReader sender, bool success, StorageList.StorageDescriptor desc)
		{
			Info.IDynParentControl.Sync.BeginInvoke(new Action<StorageList.StorageDescriptor>(UpdateStatus), new object[] { desc });
		}

		/// <summary>
		/// Re-enters itself on the UI thread when called from another thread, so the error state
		/// and group message are set there. The pending count is released only on the UI-thread
		/// pass.
		/// </summary>
		private void OnRecSpanReadDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] info, ushort rec, Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device)
		{
			if (Info.IDynParentControl.Sync.InvokeRequired)
			{
				Info.IDynParentControl.Sync.BeginInvoke(new Action(() => OnRecSpanReadDone(sender, success, info, rec, device)), null);
				return;
			}

			// A failed span read fails the load before it is counted, so the page does not show
			// the targets as off and a save does not write them over the device's span data.
			if (!success && !IsDisposed)
			{
				ReadWriteError = true;
				SetErrorMessageInGroup(ParentControl);
			}
			OnValueResponse("", null, null);
		}

		/// <summary>
		/// Single handler for every load reply, including the storage-list rereads started by the
		/// status timer. It stores the value into the matching DeviceStorageInfo by reply id,
		/// reports errors, and counts down m_loadValues. An error leaves ReadWriteError set, and
		/// then the load never completes, so the page is not filled from partial data.
		/// </summary>
		private void OnValueResponse(string id, object val, ValueOptions vo)
		{
			if (IsDisposed)
				return;

			if (val != null)
			{
				DeviceStorageInfo di;
				if (m_storageInfo.TryGetValue(vo.Device.URL.ID, out di))
				{
					switch (id)
					{
						case "rcpp:007C1030n0":
							di.LocalIpAddress = val.ToString();
							// Only a string of at least seven characters starting with a digit is
							// parsed as an address; anything else, such as an empty reply, falls
							// back to loopback.
							if (di.LocalIpAddress.Length >= 7 && di.LocalIpAddress[0] >= '0' && di.LocalIpAddress[0] <= '9')
							{
								di.DevIP = NetUtil.GetIpAddressInt(di.LocalIpAddress);
							}
							else
							{
								di.DevIP = 0x7F000001; // 127.0.0.1
							}
							break;
						case "rcpp:0A890130n0":
							di.RecMgnt = (StorageList.ManagementMode)val;
							break;
						case "rcpp:09D40C30n0":
							// Rebuilt from scratch on each reply. Each nonzero byte sets the bit
							// at that position, so the bytes {0, 3} give only bit 3, which is
							// value 8.
							di.MediumAvailable = 0;
							if (val is byte[] mediumArray)
							{
								foreach (byte medium in mediumArray)
								{
									if (medium != 0)
										di.MediumAvailable |= (StorageDescriptor.StorageMap)(1 << medium);
								}
							}
							// The medium and storage-list replies can arrive in either order.
							// Whichever comes second fills in missing local descriptors, and the
							// storage-list case always does so.
							if (di.StorageList != null)
								AddMissingLocalMedium(di);
							break;
						case "rcpp:0A370C30n0":
							if (di.StorageList == null)
								di.StorageList = new StorageList(di.Device);
							di.StorageList.ParseConfStorageList(val as byte[]);
							AddMissingLocalMedium(di);
							foreach (StorageList.StorageDescriptor storDesc in di.StorageList.Storage)
							{
								// Only descriptors that have an address and are not in an error
								// state get a span status read, which later feeds UpdateStatus.
								if (storDesc.ipAddress != 0 && storDesc.mgrStatus != StorageDescriptor.ManagerStatus.ERROR)
									m_spanReader.ReadSpan(vo.Device, storDesc);
							}
							break;
						case "rcpp:0AB00C30n0":
							di.Auth = new ConfIscsiAuth();
							di.Auth.Parse((byte[])val);
							break;
					}
				}
			}
			else if (vo != null && vo.Tag != m_statusUpdateTimer)
			{
				// Error occured during value fetching
				Action action = () =>
				{
					ReadWriteError = true;
					foreach (var rec in Recordings)
					{
						if (rec.modeControl != null)
							SetErrorMessageInGroup(rec.modeControl.ParentControl);
					}
				};

				Info.IDynParentControl.Sync.BeginInvoke(action, null);
			}

			if (System.Threading.Interlocked.Decrement(ref m_loadValues) == 0 && !ReadWriteError)
				Info.IDynParentControl.Sync.BeginInvoke(new Action(OnLoadValuesCompleted), null);
		}

		/// <summary>
		/// Adds a local descriptor for each medium the device reports that the storage list lacks.
		/// A type counts as present when MediumAvailable has bit 1 &lt;&lt; (its numeric value)
		/// set, the same shift used when the bits were built from the medium bytes. When no SD or
		/// second SD descriptor remains afterwards, the SD card status tab is removed once.
		/// </summary>
		private void AddMissingLocalMedium(DeviceStorageInfo dsi)
		{
			if ((dsi.MediumAvailable & (StorageDescriptor.StorageMap.USB | StorageDescriptor.StorageMap.IDE | StorageDescriptor.StorageMap.CF | StorageDescriptor.StorageMap.SD | StorageDescriptor.StorageMap.SPAN_FILES | StorageDescriptor.StorageMap.SECOND_SD | StorageDescriptor.StorageMap.SD_OVER_USD)) != 0)
			{
				foreach (StorageDescriptor.StorageType storType in Enum.GetValues(typeof(StorageDescriptor.StorageType)))
				{
					bool found = false;
					foreach (var sd in dsi.StorageList.Storage)
					if (sd.type == storType)
					{
						found = true;
						break;
					}
					if (found == false && ((int)dsi.MediumAvailable & (1 << (int)storType)) != 0)
					{
						dsi.StorageList.Add(StorageDescriptor.CreateLocal(storType));
					}
				}
			}

			bool any = dsi.StorageList.Storage.Any(x => x.type == Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageType.SD || x.type == Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.StorageType.SECOND_SD);
			if (!any && !m_sdCardRemoved)
			{
				m_sdCardRemoved = true;
				Info.IDynParentControl.Sync.BeginInvoke(new Action<string>(Info.IDynParentControl.DynTabControl.RemoveTabPage), new object[] { "/SDCardStatus" });
			}
		}

		/// <summary>
		/// Runs on the UI thread once every load reply is in. It resets each recording, then merges
		/// every device that has a storage list and a first recording into it. After that it sets
		/// the mode selectors and row layout, sends audit events for changed target summaries, and
		/// starts the status timer for a single device. Layout is suspended around the control
		/// updates so the panels redraw once.
		/// </summary>
		private void OnLoadValuesCompleted()
		{
			if (IsDisposed)
				return;

			// Starts with every bit set and is ANDed with each device's media, so it ends up
			// holding only the media that all devices share.
			StorageDescriptor.StorageMap commonStorageMap = StorageDescriptor.StorageMap.ALL;
			foreach (var rec in Recordings)
			{
				// Unchanged marks that no device has been merged yet. The first merged device then
				// copies its values in directly.
				rec.availableModes = RecordingTargetMode.Unchanged;
				rec.activeTargetMode = RecordingTargetMode.Unchanged;
				rec.recordingActive = false;
				rec.LocalStoragesPerDevice.Clear();
				SetInfoLineContent(rec.infoControl, "", "");
			}

			foreach (var dsi in m_storageInfo.Values)
			{
				if (dsi.StorageList != null && dsi.Device.RecordingManager.Recording[0] != null)
				{
					foreach (var rec in Recordings)
					{
						rec.tmpTargetMode = RecordingTargetMode.Off;
						rec.tmpAvailableModes = RecordingTargetMode.Off;
						rec.LocalStoragesPerDevice[dsi.Device] = dsi.MediumAvailable;
					}

					commonStorageMap &= dsi.MediumAvailable;

					// Slots are reassigned from the current list on every load, so a descriptor
					// removed on the device does not keep its old slot.
					dsi.StorageMap.Clear();
					foreach (StorageDescriptor sd in dsi.StorageList.Storage)
					{
						var target = Target.GetTarget(sd, dsi.StorageMap);
						// Local descriptors take the device's own address, which UpdateStatus
						// later uses to match status replies to rows.
						if (target.IsLocal)
							sd.ipAddress = dsi.DevIP;
						dsi.StorageMap[target] = sd;

						foreach (var rec in Recordings)
						{
							// A target counts as active for a recording only when that recording's
							// span data references the descriptor.
							var sdSpan = dsi.SpanMgr.GetRecSpanData((ushort)rec.Index, sd);
							if (sdSpan != null)
								rec.tmpTargetMode |= target.TargetMode;
						}

						// When the device has no span data for the first recording, is not in a
						// managed mode (value 0), and the descriptor was not just added locally,
						// every descriptor found counts as a primary target.
						if (dsi.SpanMgr.GetRecSpanData((ushort)0) == null
							&& sd.newlyAdd == false
							&& (byte)dsi.RecMgnt == 0)
						{
							Primary.tmpTargetMode |= target.TargetMode;
						}
					}

					foreach (var rec in Recordings)
						rec.recordingActive |= dsi.Device.RecordingManager.RecordingRunning(rec.Index);

					// With a single device, the rows point directly at that device's descriptors,
					// including empty slots, so UpdateStatus can match status replies. With
					// several devices the rows get no descriptor here; only the local blocks below
					// set one.
					if (m_storageInfo.Values.Count == 1)
					{
						foreach (var target in NonVRMTargets)
						{
							foreach (var rec in Recordings)
							{
								rec.rows[target].storageDescriptor = dsi.StorageMap[target];
							}
						}
					}

					// A span entry whose manager address differs from the device's own means
					// another manager handles the recording. If several entries differ, the last
					// one wins.
					uint altSpanMgr = 0;
					var spanRecData = dsi.SpanMgr.GetRecSpanData((ushort)0);
					if (spanRecData != null)
					{
						foreach (var rid in spanRecData)
						{
							if (rid.spanMgrIp != dsi.DevIP)
							{
								altSpanMgr = rid.spanMgrIp;
							}
						}
					}
					// VRM management replaces every other primary target and available mode, so
					// the primary shows a single read-only VRM row holding the manager address.
					if (altSpanMgr != 0 || dsi.RecMgnt == StorageList.ManagementMode.VRM || dsi.RecMgnt == StorageList.ManagementMode.VRM_ANR || dsi.RecMgnt == StorageList.ManagementMode.DUAL_VRM)
					{
						Primary.tmpTargetMode = RecordingTargetMode.VRM;
						Primary.tmpAvailableModes = RecordingTargetMode.VRM;

						string managingVRM = altSpanMgr != 0 ? NetUtil.GetIpAddressString(altSpanMgr) : dsi.Device.RecordingManager.Recording[0].ManagingVRM;

						Primary.rows[Target.VRM].Set(managingVRM, -1, "", "", false, false);

						// The secondary recording is shown as VRM-managed when the mode is
						// DUAL_VRM or the device names a manager for its second recording.
						if (dsi.Device.RecordingManager.Recording[1] != null)
						{
							var vrmName = dsi.Device.RecordingManager.Recording[1].ManagingVRM;
							if (dsi.RecMgnt == StorageList.ManagementMode.DUAL_VRM || vrmName != null)
							{
								if (Secondary != null)
								{
									Secondary.rows[Target.VRM].Set(vrmName, -1, "", "", false, false);
									Secondary.tmpTargetMode |= RecordingTargetMode.VRM;
									Secondary.tmpAvailableModes |= RecordingTargetMode.VRM;
								}
							}
						}
					}

					// A local mode becomes selectable only when the matching medium is in the
					// storage list. The row still gets the descriptor either way, so its status
					// can be shown.
					if (dsi.StorageMap.ContainsTarget(Target.Local1))
					{
						if (dsi.StorageList.HasStorage(StorageDescriptor.StorageMap.FIRST_LOCAL))
						{
							foreach (var rec in Recordings)
								rec.tmpAvailableModes |= RecordingTargetMode.Local1;
						}
						foreach (var rec in Recordings)
							rec.rows[Target.Local1].storageDescriptor = dsi.StorageMap[Target.Local1];
					}
					if (dsi.StorageMap.ContainsTarget(Target.Local2))
					{
						if (dsi.StorageList.HasStorage(StorageDescriptor.StorageMap.SECOND_SD))
						{
							foreach (var rec in Recordings)
								rec.tmpAvailableModes |= RecordingTargetMode.Local2;
						}
						foreach (var rec in Recordings)
							rec.rows[Target.Local2].storageDescriptor = dsi.StorageMap[Target.Local2];
					}

					// Both iSCSI targets are always offered, whatever the device reports.
					foreach (var rec in Recordings)
						rec.tmpAvailableModes |= RecordingTargetMode.iSCSI1 | RecordingTargetMode.iSCSI2;

					string pwd = "";
					if (dsi.Auth != null)
						pwd = dsi.Auth.Password;
					foreach (var rec in Recordings)
					{
						// if not VRM managed...
						if (rec.tmpTargetMode.HasFlag(RecordingTargetMode.VRM) == false)
						{
							// ...and it has targets...
							foreach (var target in NonVRMTargets)
							{
								StorageDescriptor current = dsi.StorageMap[target];
								if (current != null)
								{
									// Enable format&start checkboxes for SPAN FILE devices!
									bool fmt = current.spanManager == StorageDescriptor.SpanManager.FORMAT_AND_START;
									var dsRecData = dsi.SpanMgr.GetRecSpanData((ushort)rec.Index, current);
									string statusString = current.ToStatusString();
									if (this.Info.IDynParentControl.ConfigType == ConfigType.Forms)
									{
										statusString = current.ToSingleStatusString();
									}
									if (current.IsLocal || current.IsSecondSD)
									{
										// With more than one device, a local row's status would
										// differ per device, so one shared "multiple" text is
										// shown instead.
										if (DeviceCount > 1)
										{
											statusString = Translations.Multiple;
										}
									}
									rec.rows[target].Set(current.IpAddress, current.lun, statusString, pwd, fmt, dsRecData != null && dsRecData.priority > 0);
								}
								else
								{
									rec.rows[target].Set("", -1, "", "", false, false);
								}
							}
						}
					}

					// Merges this device into the recording. The first device sets
					// activeTargetMode; a later device whose mode differs turns it into Multiple.
					// For example, one device on Local1 (1) and another on iSCSI1 (4) give
					// Multiple. availableModes is simply overwritten, so the last merged device
					// decides it.
					foreach (var rec in Recordings)
					{
						rec.availableModes = rec.tmpAvailableModes;
						if (rec.activeTargetMode == RecordingTargetMode.Unchanged)
						{
							rec.activeTargetMode = rec.tmpTargetMode;
						}
						else if (rec.activeTargetMode != rec.tmpTargetMode)
						{
							rec.activeTargetMode = RecordingTargetMode.Multiple;
						}
					}
				}
			}

			foreach (var rec in Recordings)
				ActivateControls(rec, rec.recordingActive);

			// Only local media bits matter for the label. For example, two devices that both have
			// USB alone give "USB drive", and no shared local medium gives "Local".
			commonStorageMap &= (StorageDescriptor.StorageMap.USB | StorageDescriptor.StorageMap.IDE | StorageDescriptor.StorageMap.CF | StorageDescriptor.StorageMap.SD | StorageDescriptor.StorageMap.SPAN_FILES | StorageDescriptor.StorageMap.SECOND_SD | StorageDescriptor.StorageMap.SD_OVER_USD);
			string localMedium = null;
			// An SD card on any device takes priority. The " *" marks that not every device has
			// one.
			if (Recordings[0].LocalStorageCountInDevices > 0)
			{
				localMedium = tr("SD card");
				if (Recordings[0].LocalStorageNotInAllDevices)
					localMedium += " *";
			}
			else if (commonStorageMap == StorageDescriptor.StorageMap.USB)
				localMedium = tr("USB drive");
			else if (commonStorageMap == StorageDescriptor.StorageMap.CF)
				localMedium = tr("CF card");
			else
				localMedium = tr("Local");

			var layoutPanels = m_registeredControlsByKey.Values.Select(c => c.Info.TableLayoutPanel).Where(t => t != null).Distinct();
			if (Info.IDynParentControl.DynTabControl != null)
				Info.IDynParentControl.DynTabControl.LockWindowUpdate();

			foreach (IDynTableLayoutPanel dltp in layoutPanels)
				dltp.SuspendLayout();

			SetTargetModeToControl(Primary, localMedium);
			UpdateLayout(Primary, Primary.activeTargetMode);

			if (Secondary != null)
			{
				SetTargetModeToControl(Secondary, localMedium);
				UpdateLayout(Secondary, Secondary.activeTargetMode);
			}

			// Builds a comma-separated summary of the visible rows per recording. The first load
			// only records it, because the stored value is still null; a later load that sees a
			// different summary sends it as an audit event.
			foreach (var rec in Recordings)
			{
				StringBuilder sb = new StringBuilder();
				var rows = rec.rows;
				foreach (var target in NonVRMTargets)
				{
					var row = rows[target];
					// An edit button is usable only with one single address that is not empty and
					// while the recording is stopped.
					if (row.edit != null)
						row.edit.AlwaysDisabled = row.addr.MultipleValue || row.addr.ValueString == "" || rec.recordingActive;
				}

				rows.Values.Where(r => r.Visible).ToList().ForEach(r =>
				{
					if (sb.Length > 0)
						sb.Append(", ");
					sb.Append(r.ToString());
				});
				string newStorageValue = sb.ToString();

				if (m_storageMap[rec.Index] != null && !newStorageValue.Equals(m_storageMap[rec.Index]))
					((IDynControl)rows.FirstOrDefault().Value.Table).SendAuditEvent(newStorageValue, string.Empty, null, null);

				m_storageMap[rec.Index] = newStorageValue;

				if (rec.modeControl.MultipleValue)
				{
					SetInfoLineContent(rec.infoControl, tr("Multiple target types selected"), "information", true);
				}
			}

			foreach (IDynTableLayoutPanel dltp in layoutPanels)
				dltp.ResumeLayout();

			if (Info.IDynParentControl.DynTabControl != null)
				Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();

			// The status polling runs only for a single device, and only when there is no config
			// view or its device monitor is not suspended.
			if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 1)
			{
				bool lowLevelDialogDeactivated = Info.IDynParentControl.IResourceView.IConfigView == null || (Info.IDynParentControl.IResourceView.IConfigView.DevSysMonitorControl != null && !Info.IDynParentControl.IResourceView.IConfigView.DevSysMonitorControl.Suspend);

				if (lowLevelDialogDeactivated)
				{
					m_statusUpdateTimer.Interval = 1000;
					m_statusUpdateTimer.Start();
					// Removing the handler before adding it keeps repeated loads from stacking
					// several Tick subscriptions.
					m_statusUpdateTimer.Tick -= m_statusUpdateTimer_Tick;
					m_statusUpdateTimer.Tick += m_statusUpdateTimer_Tick;
				}
			}

			SetState(ControlState.Loaded);
		}

		/// <summary>
		/// Reacts to a user choice in a mode selector. Local or iSCSI shows the first target from
		/// GetTargets in the chosen order; Off hides the table and clears ANR. The VRM value has no
		/// case here, since that selector is disabled. The info line warns, when local is chosen,
		/// that some devices lack an SD card, and is cleared for any other choice.
		/// </summary>
		private void OnModeChange(IDynControl idc)
		{
			RecData recording = (Primary.modeControl == idc) ? Primary : Secondary;
			if (recording == null)
				return;

			switch (idc.ValueString)
			{
				case TargetMode_LOCAL:
				case TargetMode_ISCSI:
					var targets = GetTargets(recording);
					UpdateLayout(recording, targets.FirstOrDefault().TargetMode);
					break;
				case TargetMode_OFF:
					UpdateLayout(recording, RecordingTargetMode.Off);
					if (m_anrCheckbox != null)
						m_anrCheckbox.ValueString = "false";
					break;
			}

			if (idc.ValueString == TargetMode_LOCAL)
			{
				if (recording.LocalStorageNotInAllDevices)
					SetInfoLineContent(recording.infoControl, tr("SD card not found in all devices. Click here for more details."), "exclamation", true);
			}
			else
			{
				SetInfoLineContent(recording.infoControl, "", "");
			}
		}

		/// <summary>
		/// Opens a per-device overview for the clicked recording, chosen by whether the info
		/// control's ID ends in "1". The columns are: local, second local, first and second
		/// external in list order, then VRM. For example, a list [SD, ISCSI, ISCSI] fills columns
		/// 0, 2 and 3. A column shows a descriptor only when this recording's span data references
		/// it.
		/// </summary>
		private void OnInfoControlClick(IDynControl idc)
		{
			int index = idc.Info.ID.EndsWith("1") ? 1 : 2;
			string recordingName = (index == 1) ? tr("primary recording") : tr("secondary recording");

			RecData recording = (index == 1) ? Primary : Secondary;
			if (recording == null)
				return;

			TreeViewDialog tv = new TreeViewDialog(false);
			tv.Width = 1200;
			tv.Text = tr("Device overview, " + recordingName);

			tv.TreeListView.AddColumnHead("Device name", 22, false, true);
			tv.TreeListView.AddColumnHead("URL", 15, false, false);
			tv.TreeListView.AddColumnHead("Local target", 20, false, false);
			tv.TreeListView.AddColumnHead("Second local target", 20, false, false);
			tv.TreeListView.AddColumnHead("First external target", 20, false, false);
			tv.TreeListView.AddColumnHead("Second external target", 20, false, false);
			tv.TreeListView.AddColumnHead("VRM", 10, false, false);

			foreach (var di in m_storageInfo.Values)
			{
				var node = new DBControls.DBTreeListViewNode(di.Device.Name);
				node.AddCell(di.Device.URL.URL);

				string[] targets = new string[5] { "", "", "", "", "" };

				int insert = 0;
				int outer = 2;

				if (di.StorageList != null)
				foreach (StorageList.StorageDescriptor stor in di.StorageList.Storage)
				{
					var data = di.SpanMgr.GetRecSpanData((ushort)recording.Index, stor);

					if (stor.IsLocal)
					{
						insert = stor.IsSecondSD ? 1 : 0;
					}
					else
					{
						insert = outer;
						++outer;
					}

					if (data == null)
						targets[insert] = "";
					else
					{
						string lun = stor.type == StorageList.StorageDescriptor.StorageType.ISCSI ? "\\" + stor.lun.ToString() : "";

						targets[insert] = string.Format("{0}, {1}{2}, {3}",
							stor.type.ToString(),
							NetUtil.GetIpAddressString(stor.ipAddress),
							lun,
							stor.ToStatusString());
					}
				}

				uint altSpanMgr = 0;
				// The same alternate-manager test as in OnLoadValuesCompleted, but using the span
				// data and recording of the clicked line.
				var spanRecData = di.SpanMgr.GetRecSpanData((ushort)(index == 1 ? 0 : 1));
				if (spanRecData != null)
				{
					foreach (var rid in spanRecData)
					{
						if (rid.spanMgrIp != di.DevIP)
						{
							altSpanMgr = rid.spanMgrIp;
						}
					}
				}
				if (altSpanMgr != 0 || di.RecMgnt == StorageList.ManagementMode.VRM || di.RecMgnt == StorageList.ManagementMode.VRM_ANR || di.RecMgnt == StorageList.ManagementMode.DUAL_VRM)
				{
					string managingVRM = altSpanMgr != 0 ? NetUtil.GetIpAddressString(altSpanMgr) : di.Device.RecordingManager.Recording[(ushort)(index == 1 ? 0 : 1)].ManagingVRM;

					if (!string.IsNullOrEmpty(managingVRM))
						targets[4] = managingVRM;
				}

				foreach (var t in targets)
				{
					if (string.IsNullOrEmpty(t))
						node.AddCell("");
					else
						node.AddCell(t);
				}

				tv.TreeListView.AddNode(null, node, true, -1);
			}

			tv.ShowDialog();
			tv.Dispose();
		}

		/// <summary>
		/// Fills and sets the mode selector from the merged recording state. A VRM-managed
		/// recording gets a single disabled "Managed" entry, and the method returns before touching
		/// the add button. Otherwise the value map is built as Off, then local if offered, then
		/// iSCSI, for example "0=Off|1=SD card|2=iSCSI" before translation. Multiple devices with
		/// different modes show as a multiple value.
		/// </summary>
		private void SetTargetModeToControl(RecData recording, string localMedium)
		{
			IDynControl modeControl = recording.modeControl;

			if (recording.IsVrmManaged)
			{
				modeControl.SetAttribute("valuemap", string.Format("{0}={1}", TargetMode_VRM, tr("Managed")));
				if (recording.activeTargetMode == RecordingTargetMode.VRM)
					modeControl.ValueString = TargetMode_VRM;
				else
					modeControl.MultipleValue = true;
				modeControl.AlwaysDisabled = true;
				return;
			}

			recording.addButton.Visible = true;

			var listItems = new StringBuilder(string.Format("{0}={1}", TargetMode_OFF, tr("Off")));

			// Local is also offered when only some devices have an SD card, so the user can still
			// pick it for those devices.
			bool showLocal = (recording.availableModes & (RecordingTargetMode.Local1 | RecordingTargetMode.Local2)) != 0 || recording.LocalStorageNotInAllDevices;
			if (showLocal)
				listItems.Append(string.Format("|{0}={1}", TargetMode_LOCAL, localMedium));
			else if (recording.IsLocal)
				modeControl.SetAttribute("displaymap", string.Format("{0}={1} ({2})", TargetMode_LOCAL, localMedium, tr("Not available")));
			listItems.Append(string.Format("|{0}={1}", TargetMode_ISCSI, tr("iSCSI")));
			modeControl.SetAttribute("valuemap", listItems.ToString());

			if (recording.IsLocal)
			{
				modeControl.ValueString = TargetMode_LOCAL;
				modeControl.AlwaysDisabled = false;
			}
			else if (recording.IsISCSI)
			{
				modeControl.ValueString = TargetMode_ISCSI;
				modeControl.AlwaysDisabled = false;
			}
			else if (recording.activeTargetMode == RecordingTargetMode.Multiple)
				modeControl.MultipleValue = true;
			else
				modeControl.ValueString = TargetMode_OFF;
		}

		/// <summary>
		/// Empty text hides the line. A clickable line gets a distinct text color and a hand
		/// cursor; colors are set only when there is text.
		/// </summary>
		private void SetInfoLineContent(IDynControl idc, string text, string icon, bool sendeventonclick = false)
		{
			idc.SetAttribute("icon", icon);
			idc.Visible = !string.IsNullOrEmpty(text);
			idc.ValueString = text;

			idc.SetAttribute("sendeventonclick", sendeventonclick.ToString());
			if (!string.IsNullOrEmpty(text))
			{
				idc.SetAttribute("textforecolor", sendeventonclick ? "FF0000FF" : "FF000000");
				idc.SetAttribute("cursor", sendeventonclick ? "hand" : "default");
			}
		}

		internal void UpdateLayout(int recording, RecordingTargetMode mode)
		{
			if (Recordings.Length > recording)
				UpdateLayout(Recordings[recording], mode);
		}

		internal void UpdateLayout()
		{
			foreach (var rec in Recordings)
				UpdateLayout(rec, RecordingTargetMode.Unchanged);
		}

		/// <summary>
		/// Applies a mode to a recording's rows and then recomputes the dependent controls.
		/// Unchanged keeps the current row visibility and only refreshes the add button, the shared
		/// flags, the ANR, LUN and password states, and the checkboxes. Any other mode first shows
		/// or hides the rows: VRM hides every other row, and otherwise each row follows its target
		/// bit.
		/// </summary>
		internal void UpdateLayout(RecData recording, RecordingTargetMode mode)
		{
			if (recording == null)
				return;

			var rows = recording.rows;

			// The iSCSI1 row's table stands for the whole recording's layout. Without it there is
			// nothing to arrange.
			var layout = rows[Target.iSCSI1].Table;
			if (layout == null)
				return;

			layout.Info.Label = tr(string.Format("Recording {0} targets", recording.Index + 1));

			bool hdrecording = false;
			// Tracks whether this recording is running on any selected device. A running recording
			// blocks adding targets and editing iSCSI fields.
			foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
			{
				if (device.RecordingManager.RecordingCount > recording.Index && device.RecordingManager.Recording[recording.Index].RecordingRunning())
					hdrecording = true;
			}

			if (mode != RecordingTargetMode.Unchanged)
			{
				if (layout != null)
					layout.Visible = (mode != RecordingTargetMode.Off);
				IDynControl control = recording.rows[Target.iSCSI1].lun;
				if (control != null)
					if (layout != null)
						layout.SetColumnVisible(mode.HasFlag(RecordingTargetMode.iSCSI1) || mode.HasFlag(RecordingTargetMode.iSCSI2), control);

				bool vrm = mode.HasFlag(RecordingTargetMode.VRM);
				rows[Target.VRM].Visible = vrm;
				if (vrm)
				{
					rows[Target.VRM].addr.AlwaysDisabled = true;
					mode = RecordingTargetMode.VRM;
					foreach (var t in NonVRMTargets)
						rows[t].Visible = false;
				}
				else
				{
					foreach (var t in NonVRMTargets)
					{
						bool visible = mode.HasFlag(t.TargetMode);
						rows[t].Visible = visible;
						rows[t].PasswordEnabled = t.IsIscsi && visible;
					}
				}
			}

			// Retention time controls are hidden for VRM management. For the second recording they
			// are also hidden while ANR is on. The ANR value may be numeric or boolean text, so
			// "1" becomes True and "0" becomes False before the comparison.
			if (m_registredAttibutesByKey.TryGetValue(string.Format("RetentionTimeVisibleRec{0}", recording.Index + 1), out List<AttributeInfo> list))
			{
				foreach (var item in list)
				{
					bool visible = !mode.HasFlag(RecordingTargetMode.VRM);
					if (recording.Index == 1 && m_anrCheckbox != null)
					{
						var anr = m_anrCheckbox.ValueString;
						int tmp;
						if (int.TryParse(anr, out tmp))
							anr = (tmp != 0).ToString();

						bool anrOn = 0 == string.Compare(bool.TrueString, anr, true);
						visible = visible && !anrOn;
					}

					if (item.TargetIDynControl != null)
						item.TargetIDynControl.Visible = visible;
				}
			}

			bool showAddButton = false;
			if (!hdrecording)
			{
				var layoutTargets = GetTargets(recording);
				// The add button is offered only when no iSCSI row is waiting for an address and
				// at least one target could still be shown.
				if (layoutTargets.All(target => !IsEditMode(recording, target)) && layoutTargets.Any(target => CanAddTarget(recording, target)))
					showAddButton = true;
			}
			recording.addButton.Visible = showAddButton;

			bool addCheckbox = false;
			// For the secondary recording: a target visible in both recordings is marked shared.
			// ANR becomes usable only when the secondary has a target the primary lacks, and the
			// primary has a VRM row or a target the secondary lacks, and nothing is recording.
			if (recording == Secondary)
			{
				bool vrmVisible = Primary.rows[Target.VRM].Visible;
				bool addrFound = false;

				foreach (var target in NonVRMTargets)
				{
					bool p = Primary.rows[target].Visible;
					bool s = recording.rows[target].Visible;

					rows[target].IsShared = p && s;

					if (s && !p) addrFound = true;
					if (p && !s) vrmVisible = true;
					if (p && target.StrageType == StorageDescriptor.StorageType.ISCSI) addCheckbox = true;
				}

				if (m_anrCheckbox != null)
					m_anrCheckbox.AlwaysDisabled = !(vrmVisible && addrFound) || hdrecording;
			}
			// The primary's LUN and edit controls stay locked until an address is entered, and
			// while the recording runs.
			if (recording == Primary)
			{
				foreach (var target in IscsiTargets)
				{
					bool lun_edit = (rows[target].addr.ValueString == "" || hdrecording);
					if (rows[target].lun != null)
						rows[target].lun.AlwaysDisabled = lun_edit;
					if (rows[target].edit != null)
						rows[target].edit.AlwaysDisabled = lun_edit;
				}
			}
			// pwd
			foreach (var target in IscsiTargets)
			{
				// Only the first visible iSCSI password field can be enabled; each one after it is
				// locked. On the secondary every field is locked once the primary shows any iSCSI
				// row, so a device keeps one iSCSI password.
				if (rows[target].Visible)
				{
					if (rows[target].pwd != null)
					{
						rows[target].pwd.AlwaysDisabled = addCheckbox || hdrecording;
						addCheckbox = true;
					}
				}
			}

			// the checkboxes have to be updated at the end
			UpdateCheckbox(recording);

			var check = recording.rows[Target.iSCSI1].info;
			if (check != null)
			{
				bool visible = NonVRMTargets.Any(t => recording.rows[t].Visible == true);
				if (layout != null)
					layout.SetColumnVisible(visible, check);
			}
		}

		/// <summary>
		/// The per-row checkboxes make sense only with at least two visible non-VRM rows that are
		/// not waiting for an address. Below that they are hidden, and when the user caused the
		/// change they are also cleared, with the page marked changed.
		/// </summary>
		internal void UpdateCheckbox(RecData recording, bool userAction = false)
		{
			int visibleNonVRMNonEdit = NonVRMTargets.Count(t => recording.rows[t].Visible && !IsEditMode(recording, t));
			var visHelper = recording.rows[Target.Local1].Table;
			var localCB = recording.rows[Target.Local2].checkBox;
			if (localCB != null)
				if (visHelper != null)
					visHelper.SetColumnVisible(visibleNonVRMNonEdit >= 2, localCB);

			foreach (var target in NonVRMTargets)
			{
				if (recording.rows[target].checkBox != null)
				{
					recording.rows[target].checkBox.Visible = recording.rows[target].Visible && visibleNonVRMNonEdit >= 2;

					if (userAction && visibleNonVRMNonEdit < 2)
					{
						recording.rows[target].checkBox.ValueString = false.ToString();
						IsValueChanged = true;
					}
				}
			}

			// With only a VRM row visible, the password column is hidden as well.
			if (localCB != null && recording.rows[Target.VRM].Visible && NonVRMTargets.Count(t => recording.rows[t].Visible == true) == 0)
			{
				if (visHelper != null)
					visHelper.SetColumnVisible(false, recording.rows[Target.iSCSI1].pwd);
			}
		}

		/// <summary>
		/// An iSCSI row that is shown but has no address yet has just been added and is waiting for
		/// input.
		/// </summary>
		private bool IsEditMode(RecData recording, Target target)
		{
			return target.IsIscsi && recording.rows[target].Visible && string.IsNullOrEmpty(recording.rows[target].addr.ValueString);
		}

		/// <summary>
		/// A target can be added when the merged available modes include it and its row is still
		/// hidden.
		/// </summary>
		private bool CanAddTarget(RecData recording, Target target)
		{
			return recording.availableModes.HasFlag(target.TargetMode) && !recording.rows[target].Visible;
		}

		private void m_addButton_click(IDynControl idc)
		{
			m_addButton_click(idc == Primary.addButton ? Primary : Secondary);
		}

		/// <summary>
		/// Appends the candidates the recording supports, in order. For the secondary, when the
		/// primary uses the first candidate but neither recording uses the second, the two swap
		/// places, so the secondary starts on the target the primary leaves free.
		/// </summary>
		private void AddSupportedTargets(RecData recording, List<Target> targets, Target[] possibile)
		{
			Target[] supported = possibile.Where(t => recording.availableModes.HasFlag(t.TargetMode)).ToArray();

			if (supported.Length > 1 && recording.IsSecondary && Primary.rows[supported[0]].Visible && !Primary.rows[supported[1]].Visible && !recording.rows[supported[1]].Visible)
			{
				// Swap start target for secondary "Second external target" -> "First external target"
				Target tmp = supported[0];
				supported[0] = supported[1];
				supported[1] = tmp;
			}

			foreach (var t in supported)
				targets.Add(t);
		}

		/// <summary>
		/// Lists targets in preference order for the current selector value: the chosen kind first,
		/// then the other kind. Off or VRM gives an empty list.
		/// </summary>
		private IEnumerable<Target> GetTargets(RecData recording)
		{
			bool local = recording.modeControl.ValueString == TargetMode_LOCAL;
			bool iscsi = recording.modeControl.ValueString == TargetMode_ISCSI;

			List<Target> targets = new List<Target>();

			if (local)
			{
				AddSupportedTargets(recording, targets, LocalTargets);
				AddSupportedTargets(recording, targets, IscsiTargets);
			}
			else if (iscsi)
			{
				AddSupportedTargets(recording, targets, IscsiTargets);
				AddSupportedTargets(recording, targets, LocalTargets);
			}
			return targets;
		}

		/// <summary>
		/// Prefers a row already waiting for an address over showing a new one, so repeated clicks
		/// do not open further empty rows. Null when nothing fits.
		/// </summary>
		private Target GetFirstAvailableTarget(RecData recording)
		{
			Target fat = null;
			foreach (Target t in GetTargets(recording))
			{
				if (IsEditMode(recording, t))
				{
					fat = t;
					break;
				}
				else if (CanAddTarget(recording, t))
				{
					fat = t;
					break;
				}
			}
			return fat;
		}

		/// <summary>
		/// Shows the chosen row and reruns layout without a mode change, which can hide the add
		/// button again.
		/// </summary>
		private void m_addButton_click(RecData recording)
		{
			if (recording == null)
				return;

			Target target = GetFirstAvailableTarget(recording);
			if (target == null)
				return;

			if (recording.rows.ContainsKey(target))
			{
				recording.rows[target].Visible = true;
				UpdateLayout(recording, RecordingTargetMode.Unchanged);
			}
		}

		/// <summary>
		/// Each tick stops the timer after starting a storage-list reread. The reread's span reads
		/// lead to UpdateStatus, which starts the timer again, so polling runs one round at a time.
		/// </summary>
		private void m_statusUpdateTimer_Tick(object sender, EventArgs e)
		{
			if (Info == null || Info.IDynParentControl == null || Info.IDynParentControl.IResourceView == null || Info.IDynParentControl.IResourceView.Targets == null)
				return;

			LoadValue("rcpp:0A370C30n0", GetValueOptions(OnValueResponse, sender));
			(sender as Timer).Stop();
		}

		private int DeviceCount
		{
			get
			{
				if (Info == null || Info.IDynParentControl == null || Info.IDynParentControl.IResourceView == null || Info.IDynParentControl.IResourceView.Targets == null)
					return 0;

				return Info.IDynParentControl.IResourceView.Targets.Devices.Count();
			}
		}

		/// <summary>
		/// Copies a fresh status into every non-shared row whose descriptor matches by address,
		/// target index, LUN and second-SD flag. When a format-and-start target reports 100 percent
		/// progress, the row's descriptor is set to ON so the view reflects it. It then restarts
		/// the timer to continue polling.
		/// </summary>
		private void UpdateStatus(StorageList.StorageDescriptor sd)
		{
			if (IsDisposed) return;
			foreach (var recording in Recordings)
			{
				foreach (var row in recording.rows.Values)
				{
					StorageList.StorageDescriptor cur = row.storageDescriptor;
					if (row.info == null || row.IsShared || cur == null)
						continue;
					if (cur.ipAddress == sd.ipAddress && cur.targetIdx == sd.targetIdx && cur.lun == sd.lun && sd.IsSecondSD == cur.IsSecondSD)
					{
						string statusString = sd.ToSingleStatusString();
						if (sd.IsLocal || sd.IsSecondSD)
						{
							if (DeviceCount > 1)
							{
								statusString = Translations.Multiple;
							}
						}
						if (statusString != row.info.ValueString)
						{
							row.info.ValueString = statusString;
						}

						if ((cur.spanManager == StorageDescriptor.SpanManager.FORMAT_AND_START) && (sd.fmtProgress == 100))
							cur.spanManager = StorageDescriptor.SpanManager.ON; // read-only ui update
					}
				}
			}
			m_statusUpdateTimer.Start();
		}

		/// <summary>
		/// iSCSI targets are limited to one device; any visible iSCSI row in any recording with
		/// several devices fails validation.
		/// </summary>
		public override bool IsValidData()
		{
			foreach (RecData recording in Recordings)
			{
				if (recording.rows[Target.iSCSI1].Visible || recording.rows[Target.iSCSI2].Visible)
					if (m_storageInfo.Count > 1)
					{
						AddErrorMessage(tr("Configuring multiple devices is not supported for iSCSI."));
						return false;
					}
			}

			return base.IsValidData();
		}

		/// <summary>
		/// Writes the edited configuration to every device in two passes. The first pass updates
		/// each device's storage list, its iSCSI credentials and the ANR flag. The second writes
		/// per-recording span data built from the visible rows. Each request increments m_written,
		/// and OnRecSpanWriteDone reloads after the last one succeeds.
		/// </summary>
		public override void SaveValues()
		{
			m_statusUpdateTimer.Stop();
			m_written = 0;

			bool changed = false;

			foreach (var di in m_storageInfo.Values)
			{
				string password = null;
				foreach (var target in NonVRMTargets)
				{
					bool exists = false;
					foreach (var recording in Recordings)
					{
						var row = recording.rows[target];

						// A local row is written for a device only if that device reported the
						// matching medium, so one device without an SD card does not get an SD
						// target.
						bool deviceConfigChecked = true;

						if (row.storageDescriptor != null && recording.LocalStoragesPerDevice.TryGetValue(di.Device, out StorageDescriptor.StorageMap localStoragesPerDevice))
						{
							switch (row.storageDescriptor.type)
							{
								case StorageDescriptor.StorageType.SD:
									if (!localStoragesPerDevice.HasFlag(StorageDescriptor.StorageMap.SD))
										deviceConfigChecked = false;
									break;
								case StorageDescriptor.StorageType.SECOND_SD:
									if (!localStoragesPerDevice.HasFlag(StorageDescriptor.StorageMap.SECOND_SD))
										deviceConfigChecked = false;
									break;
							}
						}

						if (row.Visible && deviceConfigChecked)
						{
							exists = true;

							// A visible row without a descriptor gets a new one of the slot's
							// type, added to both the slot map and the list that is serialised.
							if (di.StorageMap[target] == null)
							{
								di.StorageMap[target] = new StorageDescriptor(target.StrageType);
								di.StorageList.Add(di.StorageMap[target]);
							}

							StorageDescriptor sd = di.StorageMap[target];

							if (sd != null)
							{
								if (target.IsIscsi)
								{
									uint prevIp = sd.ipAddress;
									byte prevLun = sd.lun;

									sd.IpAddress = string.IsNullOrEmpty(row.addr.ValueString) ? "0.0.0.0" : row.addr.ValueString;
									sd.lun = (byte)DynLayoutTools.ToInt(row.lun.ValueString);

									if (prevLun != sd.lun || sd.ipAddress != prevIp)
										changed = true;
								}
								else if (sd.newlyAdd) // local sd
									changed = true;

								var prevSpanMgr = sd.spanManager;

								// The format flag on a row is consumed here: a flagged iSCSI
								// target is written once with FORMAT_AND_START, and every other
								// target with ON.
								sd.spanManager =
									(target.IsIscsi && row.formatISCSI) ?
										StorageDescriptor.SpanManager.FORMAT_AND_START : StorageDescriptor.SpanManager.ON;
								row.formatISCSI = false;

								if (sd.spanManager != prevSpanMgr)
									changed = true;
							}

							// The password sent is taken from the last row that sets it, in target
							// and recording order.
							if (target.IsIscsi || sd.IsLocal)
								password = row.pwd.ValueString;
						}
					}

					// remove the target in case is no more used in any recording
					if (di.StorageMap[target] != null && !exists && target.IsIscsi)
					{
						di.StorageList.Remove(di.StorageMap[target]);
						di.StorageMap[target] = null;
						changed = true;
					}
				}

				if (changed)
				{
					// The whole serialised storage list is written in one request.
					di.Device.WriteDeviceValue(OpStorageListWrite, 0, di.StorageList.ToByteArray(), GetValueOptions(OnWritten, null));
					m_written++;
				}

				if (m_passwordModified && password != null)
				{
					// Credentials go out as a single default entry built from a fixed user name
					// and the password text.
					byte[] buf = ConfIscsiAuth.CreateDefaultEntry("user", password);
					di.Device.WriteDeviceValue(OpIscsiAuthWrite, 0, buf, GetValueOptions(OnWritten, null));
					m_written++;
				}

				// ANR is switched off on the device when its checkbox is locked, holds a single
				// value, and is not on as either "1" or True text.
				if (m_anrCheckbox != null && m_anrCheckbox.AlwaysDisabled && !m_anrCheckbox.MultipleValue && m_anrCheckbox.ValueString != "1" && 0 != string.Compare(bool.TrueString, m_anrCheckbox.ValueString, true))
				{
					di.Device.WriteDeviceValue(OpAnrWrite, 1, 0, GetValueOptions(OnWritten, null));
					m_written++;
				}
			}

			foreach (var recording in Recordings)
			{
				// Span data is addressed by recording number, which is one higher than the RecData
				// index.
				ushort rec = (ushort)(recording.Index + 1);
				var rows = recording.rows;

				string externalTargetMode = recording.modeControl.ValueString;
				// VRM-managed recordings get no span data from this page.
				if (externalTargetMode == TargetMode_VRM)
					continue;

				int numberEntries = 0;
				foreach (var cntrl in NonVRMTargets)
					if (rows[cntrl].Visible)
						numberEntries++;

				foreach (var di in m_storageInfo.Values)
				{
					bool localTargetModeFound = true;
					bool secondSdAvailable = false;

					// In local mode, a device with neither SD kind gets no span data for this
					// recording.
					if (externalTargetMode == TargetMode_LOCAL && recording.LocalStoragesPerDevice.TryGetValue(di.Device, out StorageDescriptor.StorageMap storMap))
					{
						if (!storMap.HasFlag(StorageDescriptor.StorageMap.SD) && !storMap.HasFlag(StorageDescriptor.StorageMap.SECOND_SD))
							localTargetModeFound = false;
						secondSdAvailable = storMap.HasFlag(StorageDescriptor.StorageMap.SECOND_SD);
					}

					if (localTargetModeFound)
					{
						// local case: replace the original sd with secondary one
						Dictionary<Target, Target> tgtMap = new Dictionary<Target, Target>();
						// With several devices, the secondary recording showing only the first
						// local target is redirected to the second SD slot on devices that have
						// one. For example, with Local1 visible and Local2 hidden, the span entry
						// uses Local2's descriptor.
						if (m_storageInfo.Values.Count > 1 && recording.Index == SecondaryID && secondSdAvailable)
						{
							Target fsd = null, ssd = null;
							Dictionary<int, Target> tgtNr = new Dictionary<int, Target>();
							int tgtCnt = 0;
							foreach (var t in NonVRMTargets)
							{
								if (t.StrageType == StorageDescriptor.StorageType.SD)
								{
									fsd = t;
									if (rows[t].Visible)
									{
										tgtNr.Add(tgtCnt, t);
										++tgtCnt;
									}
								}
								else if (t.StrageType == StorageDescriptor.StorageType.SECOND_SD)
								{
									ssd = t;
									if (rows[t].Visible)
									{
										tgtNr.Add(tgtCnt, t);
										++tgtCnt;
									}
								}
							}
							if (tgtNr.Count == 1)
							{
								var valuePair = tgtNr.FirstOrDefault();
								if (valuePair.Value.StrageType == StorageDescriptor.StorageType.SD)
								{
									if (ssd != null)
										tgtMap.Add(valuePair.Value, ssd);
								}
							}
						}

						// The array is sized from the visible rows counted above, and one entry is
						// filled per visible row in the same target order.
						var spanData = new RecSpanManager.RecSpanMgrData[numberEntries];
						int cnt = 0;
						foreach (var target in NonVRMTargets)
						{
							if (rows[target].Visible)
							{
								if (target.IsIscsi)
								{
									di.StorageMap[target].lun = (byte)DynLayoutTools.ToInt(rows[target].lun.ValueString);
								}
								if (target.IsIscsi)
								{
									di.StorageMap[target].IpAddress = rows[target].addr.ValueString;
								}
								bool shared = false;
								if (rows[target].checkBox != null)
									shared = DynLayoutTools.ToBool(rows[target].checkBox.ValueString);

								if (tgtMap.ContainsKey(target))
								{
									spanData[cnt++] = RecSpanManager.RecSpanMgrData.CreateFromStorageDescriptor(di.StorageMap[tgtMap[target]], rec, di.DevIP, shared);
								}
								else
								{
									spanData[cnt++] = RecSpanManager.RecSpanMgrData.CreateFromStorageDescriptor(di.StorageMap[target], rec, di.DevIP, shared);
								}
							}
						}

						di.SpanMgr.WriteRecSpanData(this, rec, spanData);
						m_written++;
					}
				}
			}
		}

		/// <summary>
		/// Turns a plain write reply into the same completion path as span writes, succeeding when
		/// the reply carries no error.
		/// </summary>
		private void OnWritten(string id, object val, ValueOptions vo)
		{
			OnRecSpanWriteDone(null, !vo.Error, null, vo.Device);
		}

		/// <summary>
		/// Counts completed writes on the UI thread. The first failure sets the error state and
		/// parks the counter at -1, so no reload follows. The last success reports the save,
		/// resets, and starts a full reload. Replies that arrive while frozen are ignored.
		/// </summary>
		private void OnRecSpanWriteDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] info, IDevice device)
		{
			if (Info.IDynParentControl.Sync.InvokeRequired)
			{
				Action action = () =>
				{
					OnRecSpanWriteDone(sender, success, info, device);
				};
				Info.IDynParentControl.Sync.BeginInvoke(action, null);
				return;
			}

			if (State == ControlState.Freeze)
				return;

			if (!success)
			{
				ReadWriteError = true;
				m_written = -1;
				SetErrorMessageInGroup(ParentControl);
				return;
			}

			if (--m_written == 0)
			{
				SendEventValueSaved();
				Reset();

				LoadValues();
			}
		}

		/// <summary>
		/// Device recording-status events are followed only while not frozen. Freezing also stops
		/// the polling timer; the null-conditional call covers a control that is already disposed.
		/// </summary>
		public override void Freeze(bool on)
		{
			base.Freeze(on);

			if (on)
			{
				m_statusUpdateTimer?.Stop();

				foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
				{
					device.RecordingManager.statusChanged -= RecordingManager_statusChanged;
				}
			}
			else
			{
				foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
				{
					device.RecordingManager.statusChanged += RecordingManager_statusChanged;
				}
			}
		}

		/// <summary>
		/// Ignores events for recording indices this page does not have, for example recording 1
		/// when only one recording exists.
		/// </summary>
		void RecordingManager_statusChanged(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, int line, int recording, bool running)
		{
			if (State == ControlState.Freeze || Recordings == null || Recordings.Length <= recording)
				return;
			ActivateControls(Recordings[recording], running);
		}

		/// <summary>
		/// Marks a recording running or stopped. The mode selector shows a recording status when
		/// either recording runs. ANR shows a running status only when the primary is VRM-managed
		/// and the secondary uses local or iSCSI storage; otherwise it shows the needs-secondary
		/// status. A running recording hides the add button and skips layout; a stopped one
		/// recalculates it.
		/// </summary>
		private void ActivateControls(RecData recording, bool on)
		{
			if (State == ControlState.Freeze)
				return;

			if (recording.rows == null)
				return;

			recording.recordingActive = on;
			foreach (var row in recording.rows.Values)
				row.IsRecording = on;

			var isAnyRecording = Recordings.Length > 0 && Recordings[0].recordingActive || Recordings.Length > 1 && Recordings[1].recordingActive;
			recording.modeControl.SetStatus(StatusInfo.Recording, isAnyRecording);

			if (m_anrCheckbox != null)
			{
				bool anr = Recordings.Length > 1 && Recordings[0].IsVrmManaged && (Recordings[1].IsLocal || Recordings[1].IsISCSI);
				m_anrCheckbox.SetStatus(StatusInfo.Recording, anr && isAnyRecording);
				m_anrCheckbox.SetStatus(s_needsDual, !anr);
			}

			if (on)
			{
				recording.addButton.Visible = false;
				return;
			}

			UpdateLayout(recording, RecordingTargetMode.Unchanged);
		}

		/// <summary>
		/// After confirmation, clears VRM management for one recording on every device. The
		/// management mode written is 4 when detaching the primary and 1 when detaching the
		/// secondary if the other recording still names a manager; otherwise it is 0. The manager
		/// address is then overwritten with 80 zero bytes for that recording number, and the parent
		/// reloads everything.
		/// </summary>
		internal void detachFromVRM(IDynControl idc, RecData recording)
		{
			DialogResult res = TopMostMessageBox.Show(tr("Ensure that the device is no more attached to a VRM before disconnecting.\n Do you want to continue?"), tr("Error"), MessageBoxButtons.OKCancel, MessageBoxIcon.Hand, null);
			if (res == DialogResult.OK)
			{
				foreach (var di in m_storageInfo.Values)
				{
					int recMgmnt = 0;
					int course = 1 - recording.Index;
					if (di.Device.RecordingManager.Recording[course] != null && di.Device.RecordingManager.Recording[course].ManagingVRM != null)
					{
						recMgmnt = recording.Index == PrimaryID ? 4 : 1;
					}
					di.Device.WriteDeviceValue(OpRecordingMgmtModeWrite, 0, (byte)recMgmnt, new ValueOptions(idc, null));

					byte[] vrmAddr = new byte[80];
					di.Device.WriteDeviceValue(OpRecordingManagerAddressWrite, (ushort)(recording.Index + 1), vrmAddr, new ValueOptions(idc, null));
				}

				idc.SendAuditEvent(tr("Deatached from VRM"), null, null, null);
				Info.IDynParentControl.LoadValues(null);
			}
		}
	}
}
