/*
 * Edits the audio settings of all target devices at once through a group of slave controls keyed
 * by CIDs. LoadValues requests generic values for each registered control that has a command, plus
 * gain and maximum registers chosen from each device's audio capabilities. OnValuesLoaded then
 * runs InitGUI, which fills the slaves, builds the Source choice list and sets labels and maxima.
 * A change to Source rebuilds the InputLevel slave. SaveValues writes only the slaves flagged as
 * changed, to every device. InputLevel is written only when all devices agree on one source.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  using System;
  using System.Linq;
  using System.Collections.Generic;

	using Britetec;

	using Britetec.RcpPlus;

  using Britetec.VidosLite.ConfigManager.Resources.Devices;

	using Britetec.VidosLite.ConfigManager.RcppTools;
	using Britetec.VidosLite.ConfigManager.Utility;

	using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;


	public class CmAudio : DynControlManager<object>
	{
		/// <summary>
		/// Keys of the slave controls this manager drives, matched through SlaveExists, GetSlave
		/// and ControlManagerTools.GetTarget.
		/// </summary>
		public class CIDs
		{
			public const string Enabled = "Enabled";
			public const string Source = "Source";
			public const string InputLevel = "InputLevel";
			public const string OutputLevel = "OutputLevel";
			public const string RecordingFormat = "RecordingFormat";
		}

		/// <summary>
		/// Used only inside InitGUIInputLevel, which maps the Source strings "0", "1", "3" and "4"
		/// to these members explicitly. The ordinals here (MicrophoneInternal is 2) do not match
		/// those strings, so never cast between the two.
		/// </summary>
		public enum InputTypeEn
		{
			LineIn = 0,
			Microphone,
			MicrophoneInternal,
			MicrophoneExternal,
			None
		}

		/// <summary>
		/// Result of combining the output hardware of all devices in InitGUI; only LineOut and
		/// Loudspeaker change the OutputLevel label.
		/// </summary>
		public enum LineOutTypeEn
		{
			LineOut = 0,
			Loudspeaker,
			None,
			Multiple
		}

		public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
		{
		}

		public class ValueCollection : ValueCollectionBase
		{
		}

		// register tags
		private const ushort TagAudioIn1Hw = 0x000A;
		private const ushort TagAudioOutGain = 0x09B7;
		private const ushort TagAudioIn1HwMax = 0x09BA;
		private const ushort TagAudioOutGainMax = 0x09BB;
		private const ushort TagAudioMic1Gain = 0x09BC;
		private const ushort TagAudioMicGainMax = 0x09BD;
		private const ushort TagAudioInInternalGain = 0x0D32;
		private const ushort TagAudioInExternalGain = 0x0D33;
		private const ushort TagAudioInInternalGainMax = 0x0D34;
		private const ushort TagAudioInExternalGainMax = 0x0D35;

		// register op codes (read / write)
		private const uint OpCodeAudioInType = 0x09B80830;
		/// <summary>
		/// Each opcode's upper 16 bits equal the matching Tag constant above. LoadValues sends
		/// these opcodes, and InitGUI and InitGUIInputLevel look the results up by those tags.
		/// </summary>
		private const OpCode ReadAudioIn1Hw = (OpCode)0x000A0830;
		private const OpCode WriteAudioIn1Hw = (OpCode)0x000A0831;
		private const OpCode ReadAudioOutGain = (OpCode)0x09B70830;
		private const OpCode WriteAudioOutGain = (OpCode)0x09B70831;
		private const OpCode ReadAudioIn1HwMax = (OpCode)0x09BA0830;
		private const OpCode ReadAudioOutGainMax = (OpCode)0x09BB0830;
		private const OpCode ReadAudioMic1Gain = (OpCode)0x09BC0830;
		private const OpCode WriteAudioMic1Gain = (OpCode)0x09BC0831;
		private const OpCode ReadAudioMicGainMax = (OpCode)0x09BD0830;
		private const OpCode ReadAudioInInternalGain = (OpCode)0x0D320830;
		private const OpCode WriteAudioInInternalGain = (OpCode)0x0D320831;
		private const OpCode ReadAudioInExternalGain = (OpCode)0x0D330830;
		private const OpCode WriteAudioInExternalGain = (OpCode)0x0D330831;
		private const OpCode ReadAudioInInternalGainMax = (OpCode)0x0D340830;
		private const OpCode ReadAudioInExternalGainMax = (OpCode)0x0D350830;

		/// <summary>
		/// Shared by all instances and built lazily on the first GetClassInfo call.
		/// </summary>
		private static ClassInfo m_classInfo;

		/// <summary>
		/// Device list captured by LoadValues and reused by InitGUI, InitGUIInputLevel and
		/// SaveValues.
		/// </summary>
		private List<IDevice> m_devices;
		private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

		public CmAudio()
		{
			this.m_control = new object();
		}

		/// <summary>
		/// Besides marking the manager changed, a new Source value means another gain register and
		/// maximum apply, so the InputLevel slave is rebuilt.
		/// </summary>
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			base.OnValueChanged(iDynControl);

			SetValueChanged();


			string key = GetKey(iDynControl);
			if (key == CIDs.Source)
			{
				InitGUIInputLevel();
			}

		}


		public override ClassInfo ClassInfo
		{
			get { return GetClassInfo(); }
		}

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmAudio();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmAudio();
		}

		/// <summary>
		/// Both the desktop and the web factory point to CreateDynControl, which ignores its
		/// attributes.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			// actually for slave control there is no ClassInfo instance needed it's just for completion
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("CmAudio");
				m_classInfo.SetProperties(DCProperties.CoverGroupOnError);

				// set method to make dynamic control element
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CmAudio.CreateDynControl);
				m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CmAudio.CreateDynControl);

			}
			return m_classInfo;
		}

		public override void LoadValues()
		{
			// Without a device list nothing is reset or requested.
			if (this.Info.IDynParentControl.IResourceView.Targets.Devices == null)
				return;

			Reset();

			// The device list is copied, so later changes to the target list do not affect this
			// load.
			m_devices = this.Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
			BeginLoad(0);
			foreach (var device in m_devices)
			{


				// One generic read per device and per registered control that has a command. Every
				// read sent increments m_requestCount between BeginLoad and EndLoad.
				foreach (var control in m_registeredControlsByKey.Values)
				{
					if (!string.IsNullOrEmpty(control.CmCMD))
					{
						m_requestCount++;
						device.ReadDeviceValue(control.CmCMD, new ValueOptions(this, null));
					}
				}

				ConfDeviceCapabilities cap;
				// Registers are read only for hardware the device reports. For example, a device
				// with only a microphone gets just Mic1Gain and MicGainMax, two requests.
				if (device.Capabilities.TryGetRcpp(out cap))
				{
					if (cap.AudioOptions.LineIn)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioIn1HwMax, 1, new ValueOptions(this, null));
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioIn1Hw, 1, new ValueOptions(this, null));
					}

					if (cap.AudioOptions.LineOut)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioOutGainMax, 1, new ValueOptions(this, null));
					}

					// A loudspeaker shares the output gain register, but its maximum is read only
					// for line out. So a loudspeaker-only device gives no maxval.
					if (cap.AudioOptions.LineOut || cap.AudioOptions.Loudspeaker)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioOutGain, 1, new ValueOptions(this, null));
					}

					if (cap.AudioOptions.Microphone)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioMic1Gain, 1, new ValueOptions(this, null));
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioMicGainMax, 1, new ValueOptions(this, null));
					}

					if (cap.AudioOptions.MicrophoneInternal)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioInInternalGain, 1, new ValueOptions(this, null));
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioInInternalGainMax, 1, new ValueOptions(this, null));
					}

					if (cap.AudioOptions.MicrophoneExternal)
					{
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioInExternalGain, 1, new ValueOptions(this, null));
						m_requestCount++;
						device.ReadDeviceValue(ReadAudioInExternalGainMax, 1, new ValueOptions(this, null));
					}
				}


			}
			EndLoad();

		}

		public override void SaveValues()
		{
			if (State != ControlState.Saving)
				SetState(ControlState.Saving);

			BeginSave();

			int inputType = -1;
			// inputType stays -1 when there is no Source slave or the devices disagree, and the
			// InputLevel write below is then skipped.
			if (SlaveExists(CIDs.Source) && !GetSlave(CIDs.Source).MultipleValue)
				inputType = GuardedConvert.ToInt32(GetSlave(CIDs.Source).ValueString);
		
			foreach (var device in m_devices)
			{

				foreach (var control in m_registeredControlsByKey.Values)
				{

					var controlID = control.Info.ID;
					// Maps the control ID to the slave key, so only controls with an existing
					// slave are saved.
					var target = ControlManagerTools.GetTarget(controlID);

					if (SlaveExists(target))
					{
						var slave = GetSlave(target);

						if (slave.IsValueChanged)
						{
							// Controls without a command are level controls whose register depends
							// on the source or output, so the opcode is chosen here.
							if (string.IsNullOrEmpty(control.CmCMD))
							{
								switch (target)
								{
									case CIDs.InputLevel:
										{
											if (inputType < 0)
												break;

											uint value = GuardedConvert.ToUInt32(slave.ValueString, 10);
											// The Source codes pick the register: "3" writes the
											// value, parsed as base 10, through
											// WriteAudioInInternalGain. Any code not listed, such
											// as 2, writes nothing.
											switch (inputType)
											{
												case 0:
													{
														m_requestCount++;
														device.WriteDeviceValue(WriteAudioIn1Hw, 1, value, GetValueOptions());
													}
													break;

												case 1:
													{
														m_requestCount++;
														device.WriteDeviceValue(WriteAudioMic1Gain, 1, value, GetValueOptions());
													}
													break;

												case 3:
													{
														m_requestCount++;
														device.WriteDeviceValue(WriteAudioInInternalGain, 1, value, GetValueOptions());
													}
													break;

												case 4:
													{
														m_requestCount++;
														device.WriteDeviceValue(WriteAudioInExternalGain, 1, value, GetValueOptions());
													}
													break;
											}
										}
										break;

									case CIDs.OutputLevel:
										{
											m_requestCount++;
											device.WriteDeviceValue(WriteAudioOutGain, 1, GuardedConvert.ToUInt32(slave.ValueString, 10), GetValueOptions());
										}
										break;
								}
							}
							else
							{
								m_requestCount++;
								// The generic write sends the control's command with every "0n"
								// replaced by "1n", and the slave's text as the value.
								device.WriteDeviceValue(control.CmCMD.Replace("0n", "1n"), slave.ValueString, GetValueOptions());
							}
						}

					}

				}
			}
			EndSave();


		}

		public override void Reset()
		{
			base.Reset();
			m_deviceValueCollection.Clear();

		}

		protected override void OnValuesLoaded()
		{

			// A frozen manager ignores incoming values and leaves the slaves as they are.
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
			foreach (var device in m_devices)
			{

				foreach (var control in m_registeredControlsByKey.Values)
				{
					// Source is left out here because its value list and per-device remapping are
					// built below.
					if (!string.IsNullOrEmpty(control.CmCMD) && !control.Info.ID.EndsWith("Source"))
					{
						var valueRcpp = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(control.CmCMD));
						if (valueRcpp != null)
						{
							GetSlave(ControlManagerTools.GetTarget(control.Info.ID)).AddValue(null, valueRcpp.GetString(RcpPlusValue.GetRcppNumDescr(control.CmCMD)));
						}
					}
				}

			}

			if(SlaveExists(CIDs.Source))
			{
				IDynControl slave = GetSlave(CIDs.Source);
				// The number descriptor of the Source command is also used to read the audio input
				// type value.
				ushort rcppNum = RcpPlusValue.GetRcppNumDescr(slave.CmCMD);
				

				var valMapCreator = new ValueMapCreator();

				foreach (var device in m_devices)
				{
					string currentInputType = string.Empty; // between "0" ... Line in, "1" ... Microphone, "3" ... Microphone (internal), "4" ... Microphone (extern)

					var valueAudioInMode = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCodeAudioInType));
					if (valueAudioInMode != null)
						currentInputType = valueAudioInMode.GetString(rcppNum);

					ConfDeviceCapabilities cap;
					if (device.Capabilities.TryGetRcpp(out cap))
					{
						if (cap.AudioOptions.LineIn)
							valMapCreator.Add(tr("Line In"), "0");

						if (cap.AudioOptions.MicrophoneInternal)
							valMapCreator.Add(tr("Microphone (internal)"), "3");

						if (cap.AudioOptions.MicrophoneExternal)
							valMapCreator.Add(tr("Microphone (external)"), "4");

						// The generic "Microphone" entry is offered only when the device has
						// neither an internal nor an external microphone.
						if (cap.AudioOptions.Microphone && !cap.AudioOptions.MicrophoneInternal && !cap.AudioOptions.MicrophoneExternal)
							valMapCreator.Add(tr("Microphone"), "1");

						// A device reporting "1" while it has a specific microphone is shown as
						// that one. An internal microphone wins: with both present, "1" becomes
						// "3".
						if (!string.IsNullOrEmpty(currentInputType) && currentInputType == "1")
						{
							if (cap.AudioOptions.MicrophoneInternal)
								currentInputType = "3";
							else if (cap.AudioOptions.MicrophoneExternal)
								currentInputType = "4";

						}

					}

					if (!string.IsNullOrEmpty(currentInputType))
						slave.AddValue(null, currentInputType);
				}

				// The entries of all devices are collected into one value map, built with the
				// device count.
				slave.SetAttribute("valuemap", valMapCreator.Create(m_devices.Count));
			}

			if (SlaveExists(CIDs.Source))
			{
				InitGUIInputLevel();
			}


			LineOutTypeEn lineOutType = LineOutTypeEn.None;
			ArrayValueContainer<LineOutTypeEn> valueAoutMode = new ArrayValueContainer<LineOutTypeEn>();
			Int32ValueContainer maxOutputLevel = new Int32ValueContainer();

			foreach (var device in m_devices)
			{
				ConfDeviceCapabilities cap;

				if (device.Capabilities.TryGetRcpp(out cap))
				{
					// A device with both line out and loudspeaker counts as LineOut only.
					if (cap.AudioOptions.LineOut)
						valueAoutMode.Add(LineOutTypeEn.LineOut);
					else if (cap.AudioOptions.Loudspeaker)
						valueAoutMode.Add(LineOutTypeEn.Loudspeaker);

					var valueAudioOut = device.GetDeviceValue(TagAudioOutGainMax);
					if (valueAudioOut != null)
						maxOutputLevel.Value = (int)valueAudioOut.GetUInt32(1);
				}
			}

			int lineOutCount;
			// All devices must agree. With three devices, two LineOut and one Loudspeaker, neither
			// count reaches 3, both are non-zero and unequal, so the result is Multiple. One of
			// each gives equal counts and stays None.
			if (valueAoutMode.Items.TryGetValue(LineOutTypeEn.LineOut, out lineOutCount) && lineOutCount == m_devices.Count)
			{
				lineOutType = LineOutTypeEn.LineOut;
			}
			else
			{
				int loudSpeakerCount;
				if (valueAoutMode.Items.TryGetValue(LineOutTypeEn.Loudspeaker, out loudSpeakerCount) && loudSpeakerCount == m_devices.Count)
				{
					lineOutType = LineOutTypeEn.Loudspeaker;
				}
				else if (lineOutCount != 0 && loudSpeakerCount != 0 && lineOutCount != loudSpeakerCount)
				{
					lineOutType = LineOutTypeEn.Multiple;
				}
			}

			// set max output level for slave OutputLevel
			if (SlaveExists(CIDs.OutputLevel))
			{
				var slaveControl = GetSlave(CIDs.OutputLevel);

				switch (lineOutType)
				{
					case LineOutTypeEn.LineOut:
						slaveControl.SetAttribute("labelText", tr("Line Out"));
						break;

					case LineOutTypeEn.Loudspeaker:
						slaveControl.SetAttribute("labelText", tr("Loudspeaker"));
						break;
				}

				// maxval is set only when at least one device reported a maximum and all reported
				// maxima are equal.
				if (!maxOutputLevel.MultipleValue && maxOutputLevel.ValueCount > 0)
					slaveControl.SetAttribute("maxval", maxOutputLevel.Value.ToString());

				// One value is added per device that returned an output gain.
				foreach (var device in m_devices)
				{
					var valueAudioOut1Gain = device.GetDeviceValue(TagAudioOutGain);
					if (valueAudioOut1Gain != null)
						slaveControl.AddValue("", (int)valueAudioOut1Gain.GetUInt32(1));
				}
			}


		}

		private void InitGUIInputLevel()
		{
			IDynControl sourceSlave = GetSlave(CIDs.Source);

			InputTypeEn inputType = InputTypeEn.None;

			IDynControl slaveInputLevel = GetSlave(CIDs.InputLevel);
			// The slave is cleared first, so values from a previous source do not mix with the new
			// ones.
			slaveInputLevel.Reset();

			// If the devices have different sources, no single register applies, so the level is
			// shown as multiple and locked.
			if (sourceSlave.MultipleValue)
			{
				slaveInputLevel.MultipleValue = true;
				slaveInputLevel.AlwaysDisabled = true;
				return;
			}

			// Any other string, including an empty value, leaves the type at None, so no label,
			// maximum or value is set.
			switch (sourceSlave.ValueString)
			{
				case "0":
					inputType = InputTypeEn.LineIn;
					break;
				case "1":
					inputType = InputTypeEn.Microphone;
					break;
				case "3":
					inputType = InputTypeEn.MicrophoneInternal;
					break;
				case "4":
					inputType = InputTypeEn.MicrophoneExternal;
					break;
			}

			switch (inputType)
			{
				case InputTypeEn.LineIn:
					slaveInputLevel.SetAttribute("labelText", tr("Input volume"));
					break;

				case InputTypeEn.Microphone:
				case InputTypeEn.MicrophoneInternal:
				case InputTypeEn.MicrophoneExternal:
					slaveInputLevel.SetAttribute("labelText", tr("Microphone volume"));
					break;
			}

			Int32ValueContainer maxInputLevel = new Int32ValueContainer();

			// The maximum comes from the register of the chosen source. Like OutputLevel, it is
			// applied only when it is the same on all reporting devices.
			foreach (var device in m_devices)
			{
				RcpPlusValue valueMaxInput = null;

				switch (inputType)
				{
					case InputTypeEn.LineIn:
						valueMaxInput = device.GetDeviceValue(TagAudioIn1HwMax);
						break;

					case InputTypeEn.Microphone:
						valueMaxInput = device.GetDeviceValue(TagAudioMicGainMax);
						break;

					case InputTypeEn.MicrophoneInternal:
						valueMaxInput = device.GetDeviceValue(TagAudioInInternalGainMax);
						break;

					case InputTypeEn.MicrophoneExternal:
						valueMaxInput = device.GetDeviceValue(TagAudioInExternalGainMax);
						break;
				}

				if (valueMaxInput != null)
				{
					maxInputLevel.Value = (int)valueMaxInput.GetUInt32(1);
				}
			}

			// set max input level for slaveInputLevel
			if (!maxInputLevel.MultipleValue && maxInputLevel.ValueCount > 0)
				slaveInputLevel.SetAttribute("maxval", maxInputLevel.Value.ToString());

			// ---Get value InputLevel---
			foreach (var device in m_devices)
			{
				// Current levels are added per device from the same register family as the maximum
				// above.
				RcpPlusValue valueInput = null;

				switch (inputType)
				{
					case InputTypeEn.LineIn:
						valueInput = device.GetDeviceValue(TagAudioIn1Hw);
						break;

					case InputTypeEn.Microphone:
						valueInput = device.GetDeviceValue(TagAudioMic1Gain);
						break;

					case InputTypeEn.MicrophoneInternal:
						valueInput = device.GetDeviceValue(TagAudioInInternalGain);
						break;

					case InputTypeEn.MicrophoneExternal:
						valueInput = device.GetDeviceValue(TagAudioInExternalGain);
						break;
				}

				if (valueInput != null)
				{
					slaveInputLevel.AddValue("", (int)valueInput.GetUInt32(1));
				}
			}

		}

		/// <summary>
		/// Looks up text in the "CmAudio" translation context.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("CmAudio", text);
		}
	}
}
