/*
 * Keeps the scheduler state shared by a set of devices and turns the schedules stored on those
 * devices into flat byte arrays for recording, VCA and scene modes, one day or one week at a time.
 * When data is missing or inconsistent, those methods return copies of all-zero templates. The
 * properties build profile-name lists for display from the per-camera VCA modes, the tagged
 * configs and each device's recording profiles. GetHolidaysPeriods merges recording and VCA
 * holiday spans into one list of periods. User-facing notices are raised through the showMessage
 * event. The scene mode dictionaries must be filled before WeekScene, which builds
 * SceneModeSchedule from them on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class SharedSettingsRS
	{
		#region members

		/// <summary>
		/// number of supported recording profiles
		/// </summary>
		internal const int ProfileCount = 10;

		public int VideoInputCount;

		/// <summary>
		/// how many partitions are supported
		/// </summary>
		public uint HDMaxNumberOfPartitions;

		/// <summary>
		/// [0] is for recording running on HD (partition 0); [1] is for partition 1, false --> recording is not running
		/// </summary>
		public bool[] RecordingRunning;

		public bool IsVipXFamilyV400;

		public bool IsVRMProxy;

		/// <summary>
		/// Indexed per device by SetValueForwarder; it is not created in this class, so it must be
		/// assigned before that method runs.
		/// </summary>
		public ValueForwarderSaveTasks Tasks;

		/// <summary>
		/// Set to true by SetValueForwarder and never reset here.
		/// </summary>
		public bool ValueForwarderSet;

		/// <summary>
		/// video content analysis is supported (being true)
		/// </summary>
		private bool m_isVCASupported = true;

		/// <summary>
		/// Scene mode is supported (being true)
		/// </summary>
		private bool m_isSceneModeSupported = true;

		private ArrayList m_devices = new ArrayList();

		public List<uint> NumberOfViprocConfigs = new List<uint>();
		/// <summary>
		/// One entry per target device, rebuilt by CreateSceneModeSchedule from EventScriptByDevice
		/// and SceneModeByDevice.
		/// </summary>
		public Dictionary<IDevice, SceneModeSchedule> SceneModeSchedule = new Dictionary<IDevice, SceneModeSchedule>();
		/// <summary>
		/// Keyed by config ID; VcaProfiles reads each config's 0x0A40 item as its display name.
		/// </summary>
		public Dictionary<uint, ViprocTaggedConfig> ViprocTaggedConfig = new Dictionary<uint, ViprocTaggedConfig>();
		/// <summary>
		/// VCA mode byte per camera. 254 means the schedule is read from the device. 253 is shown
		/// as Off. Any value above 15 marks the VCA schedule as disabled.
		/// </summary>
		public Dictionary<Camera, byte> ViprocModeByVideoLine = new Dictionary<Camera, byte>();
		public Dictionary<IDevice, ushort> SceneModeByDevice = new Dictionary<IDevice, ushort>();
		/// <summary>
		/// Store event script per device
		/// </summary>
		public Dictionary<IDevice, string> EventScriptByDevice = new Dictionary<IDevice, string>();
		public Int32ValueContainer SceneModesCount = new Int32ValueContainer();
		/// <summary>
		/// SceneModesList turns these into names; an entry with MultipleValue set gets the default
		/// profile name instead of its string.
		/// </summary>
		public Dictionary<int, ObjectValueContainer> SceneModesById = new Dictionary<int, ObjectValueContainer>();

		/// <summary>
		/// Raised only through SendMessage, which does nothing when there are no subscribers.
		/// </summary>
		public event Action<string> showMessage;
		#endregion

		#region properties

		/// <summary>
		/// Zero templates sized BytesCount * 2 per day and seven times that per week; callers get
		/// clones, so the shared arrays are never modified.
		/// </summary>
		private static readonly byte[] s_emptyScheduleWeek = Enumerable.Repeat((byte)0, HDRecordScheduleItem.BytesCount * 7 * 2).ToArray();
		private static readonly byte[] s_emptyScheduleDay = Enumerable.Repeat((byte)0, HDRecordScheduleItem.BytesCount * 2).ToArray();
		/// <summary>
		/// The notice is sent only when the value actually changes to false; setting false again
		/// stays silent.
		/// </summary>
		public bool IsVCASupported
		{
			get => m_isVCASupported;
			set
			{
				if (value != m_isVCASupported)
				{
					m_isVCASupported = value;

					if (!value)
					{
						SendMessage(tr("VCA scheduling is not supported."));
					}
				}
			}
		}

		public bool IsSceneModeSupported
		{
			get => m_isSceneModeSupported;
			set
			{
				if (value != m_isSceneModeSupported)
				{
					m_isSceneModeSupported = value;

					if (!value)
					{
						SendMessage(tr("Scene mode scheduling is not supported."));
					}
				}
			}
		}

		private static string tr(string text)
		{
			// Every label here is translated under the "Scheduler" context.
			return Translator.Translate("Scheduler", text);
		}

		private IIoTarget m_target;

		/// <summary>
		/// If no target was passed to the constructor, the first read creates an empty IoTarget.
		/// </summary>
		public IIoTarget Target
		{
			get
			{
				if (m_target == null)
				{
					m_target = new IoTarget();
				}

				return m_target;
			}
		}

		public ArrayList Devices
		{
			get => m_devices;
			// The setter keeps the target in step: it creates the target if none exists, otherwise
			// it resets the target's devices with TargetMode.Unknown. It then stores its own copy
			// of the list.
			set
			{
				if (m_target == null)
				{
					m_target = new IoTarget(value.Cast<IDevice>().ToList());
				}
				else
				{
					m_target.Set(value.Cast<IDevice>(), null, TargetMode.Unknown);
				}

				m_devices = new ArrayList(value);
			}
		}

		public bool IsRecordingsRunning
		{
			// True when either partition is recording; the setter writes both slots, which the
			// constructor always allocates.
			get => RecordingRunning[0] || RecordingRunning[1];
			set
			{
				RecordingRunning[0] = value;

				RecordingRunning[1] = value;
			}
		}

		public string VCAOff => tr("Off");

		/// <summary>
		/// Shows "Fire" instead of "Silent" when FireDetection reports true for the current devices
		/// and target.
		/// </summary>
		public string VCASilent => DynLayoutTools.FireDetection(Devices, Target) ? tr("Fire") : tr("Silent");

		public Dictionary<int, string> SceneModesList
		{
			get
			{
				Dictionary<int, string> list = new Dictionary<int, string>();

				foreach (KeyValuePair<int, ObjectValueContainer> item in SceneModesById)
				{
					list.Add(item.Key, item.Value.MultipleValue ? RecordingProfiles3.GetProfileName(item.Key, true) : item.Value.String);
				}

				return list;
			}
		}
		/// <summary>
		/// Collects the names of the first ProfileCount recording profiles across all cameras. A
		/// camera is skipped when it has no profile entry for its ID, when its partition size is 0,
		/// or when its profile array is null or shorter than ProfileCount. Profile index i goes
		/// under key i + 1, so key 0 is left for Off. A key whose container has MultipleValue set
		/// shows the default name, and empty names are dropped. The SortedDictionary returns the
		/// keys in ascending order.
		/// </summary>
		public SortedDictionary<int, string> RecordingProfiles
		{
			get
			{
				Dictionary<int, StringValueContainer> profiles = new Dictionary<int, StringValueContainer>();

				IEnumerable<ISubDevice> validCameras = from camera in Target.Cameras
					where camera.Device.HDRecordProfiles != null
					select camera;

				foreach (Camera camera in validCameras)
				{
					ushort id = Convert.ToUInt16(camera.ID);

					if (!camera.Device.HDRecordProfiles.ContainsKey(id))
					{
						continue;
					}

					if (camera.Device.RecordingSettingsDump != null && camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(id) && ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[id]).Size == 0)
					{
						continue;
					}

					HDRecordProfiles recProfiles = camera.Device.HDRecordProfiles[id] as HDRecordProfiles;

					if (recProfiles == null || recProfiles.Profile == null)
					{
						continue;
					}

					if (ProfileCount <= recProfiles.Profile.Length)
					{
						for (int i = 0; i < ProfileCount; i++)
						{
							if (recProfiles.Profile[i] != null)
							{
								string name = recProfiles.Profile[i].ProfileName.TrimEnd();
								// Example: Profile[0] becomes key 1 and Profile[9] becomes key 10.
								int key = i + 1;

								if (!profiles.ContainsKey(key))
								{
									profiles.Add(key, new StringValueContainer());
								}

								profiles[key].Value = name;
							}
						}
					}
				}

				SortedDictionary<int, string> resultProfiles = new SortedDictionary<int, string>();

				// Off is offered only when fire detection is not reported.
				if (!DynLayoutTools.FireDetection(Devices, Target))
				{
					resultProfiles.Add(0, VCAOff);
				}

				// here we add also profiles which are new to the list of default profile names
				foreach (var profile in profiles)
				{
					if (profile.Value.MultipleValue)
					{
						resultProfiles.Add(profile.Key, RecordingProfiles3.GetProfileName(profile.Key, true));
					}
					else if (profile.Value.Value != string.Empty)
					{
						resultProfiles.Add(profile.Key, profile.Value.Value);
					}
				}

				return resultProfiles;
			}
		}
		/// <summary>
		/// Builds the VCA mode names offered for selection. The dome and non-dome paths differ, and
		/// a new dictionary is built on each read.
		/// </summary>
		public Dictionary<int, string> VcaProfiles
		{
			get
			{
				Dictionary<int, string> avca = new Dictionary<int, string>();

				if (IsDome)
				{
					if (ViprocModeByVideoLine.Count > 0)
					{
						byte val = ViprocModeByVideoLine.Values.First();
						// Takes the first camera's mode and checks whether every camera shares it.
						bool sameConfig = ViprocModeByVideoLine.Values.All(b => b == val);
						string name = string.Empty;

						if (sameConfig)
						{
							ViprocTaggedConfig config = null;
							// VCA config
							if (ViprocTaggedConfig.TryGetValue(val, out config))
							{
								if (config == null)
								{
									name = RecordingProfiles3.GetProfileName(val, false);
								}
								else
								{
									ViprocTaggedConfigItem item = config.GetItem(0x0A40);

									if (item == null)
									{
										name = RecordingProfiles3.GetProfileName(val, false);
									}
									else
									{
										name = ConvertArray.ToStringFromUnicode(item.Payload);
									}
								}
							}

							// A mode of 0 is labelled Silent. Because 0 is not 253, the check
							// below still runs, so with two or more devices Silent is replaced by
							// the default name.
							if (val == 0)
							{
								name = VCASilent;
							}

							if (val == 253)
							{
								name = VCAOff;
							}
							else
							{
								// A tagged name is dropped in favour of the default when several
								// devices are targeted, or when the name is empty or starts with a
								// NUL character.
								if (Target.Devices.Count() > 1 || string.IsNullOrEmpty(name) || name.StartsWith("\0"))
								{
									name = RecordingProfiles3.GetProfileName(val, false);
								}
							}

							avca.Add(val, name);
						}
						else
						{
							// When the cameras use different modes, one entry under key 0 is
							// added. It carries the first camera's mode with the multiple-values
							// form of the name.
							avca.Add(0, RecordingProfiles3.GetProfileName(val, true));
						}
					}
				}
				else
				{
					// On the non-dome path, "Event triggered" (0xFF) and Off (0xFD) are listed
					// only when some camera is set to them, while Silent (0) is always listed.
					if (ViprocModeByVideoLine.Values.Any(vca => vca == 0xFF))
					{
						avca.Add(0xFF, tr("Event triggered"));
					}

					if (ViprocModeByVideoLine.Values.Any(vca => vca == 0xFD))
					{
						avca.Add(0xFD, VCAOff);
					}

					avca.Add(0, VCASilent);

					string name = "";
					// With more than one device, every tagged name is replaced by its default
					// profile name.
					bool showProfileName = (Target.Devices.Count() > 1);

					foreach (var tagged in ViprocTaggedConfig)
					{
						ViprocTaggedConfigItem item = tagged.Value.GetItem(0x0A40);

						if (item != null)
						{
							name = ConvertArray.ToStringFromUnicode(item.Payload);

							// Tagged names come from item 0x0A40 as Unicode text. They are
							// replaced by default names in the same cases as the dome branch.
							if (showProfileName || name.Length == 0 || name.StartsWith("\0"))
							{
								name = RecordingProfiles3.GetProfileName((int)tagged.Value.ConfigID, false);
							}

							avca.Add((int)tagged.Value.ConfigID, name);
						}
					}
				}

				return avca;
			}
		}
		#endregion

		#region methods

		/// <summary>
		/// Chains to the parameterless constructor for RecordingRunning, then copies the target's
		/// devices directly, without going through the Devices setter.
		/// </summary>
		public SharedSettingsRS(IIoTarget target)
			: this()
		{
			m_target = target;
			m_devices = m_target.Devices.ToArrayList();
		}

		public SharedSettingsRS()
		{
			// One slot per partition; IsRecordingsRunning reads and writes both.
			RecordingRunning = new bool[2];
			RecordingRunning[0] = false;
			RecordingRunning[1] = false;
		}

		/// <summary>
		/// Updates the RCP+ value cached on the device, creating it when absent, and then queues a
		/// save task for that opcode and control in the device's Tasks entry.
		/// </summary>
		internal void SetValueForwarder(IDynControl ctrl, IDevice device, OpCode opcode, ushort numDesc, byte[] values)
		{
			ValueForwarderSet = true;

			RcpPlusValue rcppValue = device.GetDeviceValue(opcode);

			if (rcppValue == null)
			{
				rcppValue = device.RcppDeviceClass.AddRcppValue(opcode, numDesc, values, null, false);
			}
			else
			{
				rcppValue.SetValue(numDesc, values);
			}

			Tasks[device].Add(1, opcode, numDesc, ctrl);
		}

		internal int ScheduleCount(IDevice device)
		{
			// For AutoDomeDRXIP the count is the number of recording schedule entries; for every
			// other device type it is the number of cameras.
			if (device.Type == DeviceType.AutoDomeDRXIP)
			{
				return device.HDRecordSchedule.Count;
			}
			else
			{
				return device.Camera.Count();
			}
		}

		public void SendMessage(string message)
		{
			if (showMessage != null)
			{
				showMessage(message);
			}
		}

		/// <summary>
		/// True if any target device has the PTZ feature flag or reports itself as a PTZ camera. It
		/// is false when there are no devices.
		/// </summary>
		public bool IsDome
		{
			get
			{
				bool dome = false;

				foreach (IDevice device in Target.Devices)
				{
					if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) || device.IsPTZCamera)
					{
						dome = true;
					}
				}

				return dome;
			}
		}

		/// <summary>
		/// A camera without a stored mode, or with mode 254, is not fixed; any other stored value
		/// is fixed.
		/// </summary>
		public bool IsFixedVCA(Camera camera)
		{
			byte vcaConfig = 0;

			if (ViprocModeByVideoLine.TryGetValue(camera, out vcaConfig))
			{
				return vcaConfig != 254;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the recording bytes for one weekday, mapped through DayMapRcpp. The result stays
		/// all zeros when the camera's partition size is 0, or when the primary and secondary
		/// schedules are missing or differ from each other.
		/// </summary>
		internal byte[] RecByDay(Camera camera, int weekDay, byte defaultProfile)
		{
			var schedule = (byte[])s_emptyScheduleDay.Clone();

			ushort cameraID = Convert.ToUInt16(camera.ID);

			if (camera.Device.RecordingSettingsDump != null && camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(cameraID) && ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[cameraID]).Size == 0)
			{
				return schedule;
			}

			var primary = camera.Device.HDRecordSchedule != null ? camera.Device.HDRecordSchedule[cameraID] as HDRecordSchedule : null;
			var secondary = camera.Device.HDRecordScheduleSecondary != null ? camera.Device.HDRecordScheduleSecondary[cameraID] as HDRecordSchedule : null;
			if (primary != null && secondary != null && primary.Get().SequenceEqual(secondary.Get()))
			{
				schedule =primary.Schedule[HDRecordSchedule.DayMapRcpp[weekDay]].GetOneByteRepresentation();
			}

			return schedule;
		}

		/// <summary>
		/// A fixed mode fills the whole day with that mode byte. For example, mode 20 gives a day
		/// of 20s with disabled set to true, while mode 5 gives a day of 5s that stays enabled.
		/// Otherwise the day is read from the device's ViprocVarData value for this camera ID, and
		/// stays zero if that value is absent.
		/// </summary>
		internal byte[] VCAByDay(Camera camera, int weekDay,out bool disabled)
		{
			disabled = false;
			var schedule = (byte[])s_emptyScheduleDay.Clone();

			byte vcaConfigValue = 0;

			if (ViprocModeByVideoLine.TryGetValue(camera, out vcaConfigValue))
			{
				if (vcaConfigValue != 254)
				{
					if (vcaConfigValue > 15)
					{
						disabled = true;
					}

					schedule = Enumerable.Repeat(vcaConfigValue, HDRecordScheduleItem.BytesCount * 2).ToArray();

					return schedule;
				}
			}

			RcpPlusValue rcpValue = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.ViprocVarData));

			ushort cameraID = Convert.ToUInt16(camera.ID);
			var vcaSchedule = rcpValue != null ? new HDRecordSchedule(rcpValue.GetByteArray(cameraID)) : null;

			if (vcaSchedule != null)
			{
				schedule = vcaSchedule.Schedule[HDRecordSchedule.DayMapRcpp[weekDay]].GetOneByteRepresentation();
			}

			return schedule;
		}

		/// <summary>
		/// Loads the recording and VCA holidays, using empty ones when they are missing. It
		/// resolves a span conflict through the callback, then makes both span lists contain each
		/// other's spans. For every period it returns schedules that start from copies of the
		/// defaults and are overridden by matching holiday items. It returns false, with an empty
		/// list, only when a conflict exists and the callback declines the reset.
		/// </summary>
		public bool GetHolidaysPeriods(Camera camera, byte[] defaultRecording, byte[] defaultVCA, Func<bool> resetVCAonSpanConflict, Action<byte, byte> checkAddProfile, out List<HolidaysPeriod> holidayPeriods, StringCollection problemList = null)
		{
			holidayPeriods = new List<HolidaysPeriod>();

			var camID = Convert.ToUInt16(camera.ID);
			HDRecordHolidays holidays = null;

			if (camera.Device.HDRecordHolidays != null)
			{
				holidays = camera.Device.HDRecordHolidays[camID] as HDRecordHolidays;
			}

			if (holidays == null)
			{
				holidays = new HDRecordHolidays();
			}

			HDRecordHolidays vcaHolidays = null;

			var vcaPlusValue = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.ViprocVarHolidayData));
			if (vcaPlusValue != null)
			{
				vcaHolidays = new HDRecordHolidays(vcaPlusValue.GetByteArray(camID));
			}

			if (vcaHolidays == null)
			{
				vcaHolidays = new HDRecordHolidays();
			}


			//get spans from recording and vca schedule

			var recordingSpans = holidays.Get().All(b => b == 0) ?
				new List<HolidaysPeriod>() :
				holidays.HolidaySchedule.Select(holiday => new HolidaysPeriod(holiday)).ToList();
			// Holiday data made up entirely of zero bytes yields no spans.
			var vcaSpans = vcaHolidays.Get().All(b => b == 0) ?
				new List<HolidaysPeriod>() :
				vcaHolidays.HolidaySchedule.Select(holiday => new HolidaysPeriod(holiday)).ToList();
			// Replaces both captured locals, so the per-period lookups below find no VCA holidays
			// and use defaultVCA.
			Action resetVCA = () => { vcaHolidays = new HDRecordHolidays(); vcaSpans = new List<HolidaysPeriod>(); };

			if (HolidaysPeriod.SpansConflicted(recordingSpans, vcaSpans))
			{
				if (resetVCAonSpanConflict())
				{
					resetVCA();
				}
				else
				{
					return false;
				}
			}

			//spans which are only in recording, will be added to VCA with default value
			if (!recordingSpans.All(recSpan => vcaSpans.Any(vcaSpan => vcaSpan.Equals(recSpan))))
			{
				// The warning is skipped for fixed-VCA cameras and AutoDome DRXIP devices, but the
				// spans are copied in every case.
				if (!IsFixedVCA(camera) && camera.Device.Type != DeviceType.AutoDomeDRXIP)
				{
					if (problemList != null)
					{
						problemList.Add(string.Format (tr("VCA Scheduler settings missing for some of Recording Scheduler settings of device {0}, default values will be used"), camera.Device.URL.ID));
					}
				}

				foreach (HolidaysPeriod vcaSpan in (from recSpan in recordingSpans
					where !vcaSpans.Any(vcaSpan => vcaSpan.Equals(recSpan))
					select recSpan))
				{
					vcaSpans.Add(new HolidaysPeriod(vcaSpan));
				}
			}

			//spans which are only in VCA, will be added to recording with default value
			if (!vcaSpans.All(vcaSpan => recordingSpans.Any(recSpan => recSpan.Equals(vcaSpan))))
			{
				if (camera.Device.Type != DeviceType.AutoDomeDRXIP)
				{
					if (problemList != null)
					{
						problemList.Add(string.Format( tr("Recording Scheduler settings missing for some of VCA Scheduler settings of device {0}, default values will be used"), camera.Device.URL.ID));
					}
				}

				foreach (HolidaysPeriod recSpan in (from vcaSpan in vcaSpans
					where !recordingSpans.Any(recSpan => recSpan.Equals(vcaSpan))
					select vcaSpan))
				{
					recordingSpans.Add(new HolidaysPeriod(recSpan));
				}
			}

			// The cap is applied after merging, and only to recordingSpans, which decides which
			// periods are output.
			if (recordingSpans.Count > HDRecordHolidays.MaxEntries)
			{
				if (problemList != null)
				{
					problemList.Add(tr("Holidays entries list reduced to 25"));
				}

				recordingSpans = recordingSpans.Take(HDRecordHolidays.MaxEntries).ToList();
			}

			foreach (var period in recordingSpans)
			{
				// DefaultIfEmpty(null).First() gives the first holiday with the same time range,
				// or null when there is none.
				HDRecordHoliday vcaHoliday = vcaHolidays.HolidaySchedule.Where(vca => vca.TimeRangeEquals(period)).DefaultIfEmpty(null).First();
				HDRecordHoliday hdHoliday = holidays.HolidaySchedule.Where(rec => rec.TimeRangeEquals(period)).DefaultIfEmpty(null).First();
				// The defaults are copied so that the caller's arrays are never changed through
				// the returned periods.
				var vcaSchedule = new byte[defaultVCA.Length];
				var hdSchedule = new byte[defaultRecording.Length];
				Array.Copy(defaultRecording, hdSchedule, defaultRecording.Length);
				Array.Copy(defaultVCA, vcaSchedule, defaultVCA.Length);

				if (vcaHoliday != null && vcaHoliday.HDRecordScheduleItem != null)
				{
					// A fixed VCA mode keeps the default VCA bytes even if the device has a VCA
					// holiday item.
					if (!IsFixedVCA(camera))
					{
						vcaSchedule = vcaHoliday.HDRecordScheduleItem.GetOneByteRepresentation();
					}
				}

				if (hdHoliday != null && hdHoliday.HDRecordScheduleItem != null)
				{
					hdSchedule = hdHoliday.HDRecordScheduleItem.GetOneByteRepresentation();
				}

				holidayPeriods.Add(new HolidaysPeriod(period, hdSchedule, vcaSchedule));

				//try to add default profile names if new profile names in schedule appear
				if (vcaSchedule.Length == hdSchedule.Length)
				{
					for (int i = 0; i < hdSchedule.Length; i++)
					{
						checkAddProfile(hdSchedule[i], vcaSchedule[i]);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Replaces the dictionary with one entry per target device. A device without a stored
		/// script gets an empty string, and one without a scene number gets 0.
		/// </summary>
		internal void CreateSceneModeSchedule()
		{
			SceneModeSchedule = new Dictionary<IDevice, SceneModeSchedule>();

			foreach (IDevice device in Target.Devices)
			{
				string script = string.Empty;
				ushort sceneNumber = 0;

				if (EventScriptByDevice.ContainsKey(device))
				{
					script = EventScriptByDevice[device];
				}

				if (SceneModeByDevice.ContainsKey(device))
				{
					sceneNumber = SceneModeByDevice[device];
				}

				SceneModeSchedule.Add(device, new SceneModeSchedule(script, sceneNumber));
			}
		}

		/// <summary>
		/// Week version of RecByDay, with the same checks for partition size and for matching
		/// primary and secondary schedules.
		/// </summary>
		internal byte[] WeekRec(Camera camera)
		{
			var schedule = (byte[])s_emptyScheduleWeek.Clone();
			ushort cameraID = Convert.ToUInt16(camera.ID);

			if (camera.Device.RecordingSettingsDump != null && camera.Device.RecordingSettingsDump.HDPartitionProp.ContainsKey(cameraID) && ((HDPartitionProp)camera.Device.RecordingSettingsDump.HDPartitionProp[cameraID]).Size == 0)
			{
				return schedule;
			}

			var primary = camera.Device.HDRecordSchedule != null ? camera.Device.HDRecordSchedule[cameraID] as HDRecordSchedule : null;
			var secondary = camera.Device.HDRecordScheduleSecondary != null ? camera.Device.HDRecordScheduleSecondary[cameraID] as HDRecordSchedule : null;
			if (primary != null && secondary != null && primary.Get().SequenceEqual(secondary.Get()))
			{
				schedule = primary.GetOneBytePerValueRepresentation();
			}

			return schedule;
		}

		/// <summary>
		/// Same as the camera overload, but without the partition-size check.
		/// </summary>
		internal byte[] WeekRec(ushort id, IDevice device)
		{
			var schedule = (byte[])s_emptyScheduleWeek.Clone();

			var primary = device.HDRecordSchedule != null ? device.HDRecordSchedule[id] as HDRecordSchedule : null;
			var secondary = device.HDRecordScheduleSecondary != null ? device.HDRecordScheduleSecondary[id] as HDRecordSchedule : null;
			if (primary != null && secondary != null && primary.Get().SequenceEqual(secondary.Get()))
			{
				schedule = primary.GetOneBytePerValueRepresentation();
			}

			return schedule;
		}

		public byte[] WeekScene(Camera camera)
		{
			var schedule = (byte[])s_emptyScheduleWeek.Clone();

			if (!IsSceneModeSupported)
			{
				return schedule;
			}

			// Rebuilds only when the entry count differs from the device count. After Clear the
			// dictionary is empty, so the next call rebuilds it, as long as there are devices.
			if (SceneModeSchedule == null || SceneModeSchedule.Count != Target.Devices.Count())
			{
				CreateSceneModeSchedule();
			}

			if (!SceneModeSchedule.TryGetValue(camera.Device, out var dynSceneModeSchedule))
			{
				return schedule;
			}

			if (dynSceneModeSchedule == null)
			{
				return schedule;
			}
			return dynSceneModeSchedule.GetOneBytePerValueRepresentation();
		}

		/// <summary>
		/// disabled starts as the inverse of IsVCASupported. A fixed mode above 15 also sets it and
		/// sends a notice naming the mode: the VcaProfiles name if one exists, Off for 253,
		/// otherwise the default name. The fixed byte fills the whole week.
		/// </summary>
		internal byte[] WeekVCA(Camera camera, out bool disabled)
		{
			disabled = !IsVCASupported;
			var schedule = (byte[])s_emptyScheduleWeek.Clone();

			if (!IsVCASupported)
			{
				return schedule;
			}

			ushort cameraID = Convert.ToUInt16(camera.ID);
			byte vcaConfigValue = 0;

			if (ViprocModeByVideoLine.TryGetValue(camera, out vcaConfigValue))
			{
				if (vcaConfigValue != 254)
				{
					if (vcaConfigValue > 15)
					{
						disabled = true;

						string profile = RecordingProfiles3.GetProfileName(vcaConfigValue, false);

						if (VcaProfiles.ContainsKey(vcaConfigValue))
						{
							profile = VcaProfiles[vcaConfigValue];
						}

						if (vcaConfigValue == 253)
						{
							profile = VCAOff;
						}

						SendMessage(string.Format(tr("VCA scheduling can not be configured if VCA operating mode is set to {0}."), profile));
					}

					schedule = Enumerable.Repeat(vcaConfigValue, HDRecordScheduleItem.BytesCount * 7 * 2).ToArray();

					return schedule;
				}
			}

			var vcaPlusValue = camera.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.ViprocVarData));

			if (vcaPlusValue != null)
			{
				var vcaSchedule = new HDRecordSchedule(vcaPlusValue.GetByteArray(cameraID));

				if (vcaSchedule != null)
				{
					schedule = vcaSchedule.GetOneBytePerValueRepresentation();
				}
			}

			return schedule;
		}

		/// <summary>
		/// Empties the VCA config and scene mode collections. ViprocModeByVideoLine, the devices
		/// and the recording flags are left as they are.
		/// </summary>
		public void Clear()
		{
			NumberOfViprocConfigs.Clear();
			ViprocTaggedConfig.Clear();
			SceneModesCount.Reset();
			SceneModesById.Clear();
			SceneModeByDevice.Clear();
			EventScriptByDevice.Clear();
			SceneModeSchedule.Clear();
		}
		#endregion
	}
}
