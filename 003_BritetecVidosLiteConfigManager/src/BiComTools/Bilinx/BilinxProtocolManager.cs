/*
 * Loads and saves control values on devices through BiCom commands, for ids tagged "bilinx:". A
 * load is a chain of stages carried by one BiComLoadData: LoadValue queues image-pipe feature
 * reads at stage Begin, LoadValuesRange asks for allowed values or min/max, LoadTargetValue reads
 * the current value, and the last stage sets enable and visible state. Every request raises the
 * load's RequestCount; OnValueResponse lowers it and calls CheckReceiveStatus, which starts the
 * next stage only when the count is zero and no read/write error occurred. The ImagePipeFeatures
 * map remembers cameras whose feature data was requested, and SaveValue clears it on reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools.Bilinx
{
	//--------------------------------------------------------
	/// <summary>
	/// Protocol manager for accessing values with BiCom commands at a target
	/// Use tag 'bilinx:' for get/set values.
	/// </summary>
	public class BilinxProtocolManager : ProtocolManager
	{
		private static string tr(string text)
		{
			return Translator.Translate(nameof(BilinxProtocolManager), text);
		}

		public override string Protocol
		{
			get { return "bilinx:"; }
		}
		/// <summary>
		/// Check, if controlling is supported for the bicom operation code
		/// </summary>
		private char[] SuportCheckCommands = {'A', 'C', 'D'};

		/// <summary>
		/// Last ImagePipe means for cameras
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<Camera, bool> ImagePipeFeatures = new System.Collections.Concurrent.ConcurrentDictionary<Camera, bool>();
		//--------------------------------------------------------
		#region Auxiliary functions
		//--------------------------------------------------------
		/// <summary>
		/// Constructor class BilinxProtocolManager
		/// </summary>
		/// <param name="resourceView"></param>
		//--------------------------------------------------------
		public BilinxProtocolManager(IResourceView resourceView) : base(resourceView)
		{
		}
		#endregion
		//--------------------------------------------------------
		#region Load control values (ProtocolManager)
		/// <summary>
		/// Load value (e.g. after switch to device)
		/// </summary>
		/// <param name="id"></param>
		/// <param name="vo"></param>
		//--------------------------------------------------------
		public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
		{
			// Either ioTarget or dynControl must be given; without a target, the parent resource
			// view of the control supplies the devices and cameras.
			if (ioTarget == null && dynControl != null)
			{
				ioTarget = dynControl.Info.IDynParentControl.IResourceView.Targets;
			}
			// Strip the tag so the stored command is the bare BiCom code, which SetBiComOperation
			// and SetBicomType edit by character position.
			if (id.StartsWith(Protocol))
			{
				id = id.Substring(Protocol.Length);
			}
			// One load object carries the control, target, command, support flag and stage through
			// all asynchronous replies. Starting at Begin makes CheckReceiveStatus run
			// LoadValuesRange next.
			var data = new BiComLoadData(this, ioTarget, id, dynControl, LoadStage.Begin); 
			if (dynControl != null) {
				// Expected response count for the control: one per non-virtual camera in
				// video-line mode, otherwise one per device.
				dynControl.RequestCount = IsVideoLineMode(vo, ioTarget, dynControl) ?
							ioTarget.Cameras.Count(c => !c.VirtualLine) : ioTarget.Devices.Count();
			}
			// Feature data is requested once per non-virtual camera of each device that has image
			// pipe features. A camera whose ImagePipeFeatures entry is already true is skipped
			// until SaveValue removes that entry on reload; the entry is set before the reply
			// arrives, so a repeated LoadValue does not send the request again.
			foreach (IDevice device in ioTarget.Devices) {
				if (DeviceTools.HasImagePipeFeatures(device)) {
					foreach (KeyValuePair<int, ISubDevice> cam in device.Camera) {
						if (!cam.Value.VirtualLine) {
							bool featureData;
							if (!this.ImagePipeFeatures.TryGetValue(cam.Value as Camera, out featureData) || !featureData) {
								// Counted before the send, so an early reply cannot see a zero
								// count while this request is still outstanding.
								data.RequestCount++;
								this.ImagePipeFeatures.AddOrUpdate(cam.Value as Camera, true, (k, v) => true);
								// This command has '1' at index 9, so OnValueResponse routes its
								// reply to case '1'. That case delivers a value only when the
								// reply's command equals the control's own command, but the reply
								// still lowers RequestCount.
								device.ReadBiComValue("bicom:0004052001a", dynControl.GetValueOptions(OnValueResponse,
									new BiComCommandData(data, "0004052001a")).NoSync().BicomNumDescr((ushort)cam.Key));
							}
						}
					}
				}
			}
			data.EndLoad();
		}
		//--------------------------------------------------------
		/// <summary>
		/// Send request to the devices to get the AllowedValues and Min/Max
		/// </summary>
		/// <param name="data"></param>
		//--------------------------------------------------------
		private void LoadValuesRange(BiComLoadData data)
		{
			// Stage AllowedValues: first decide from the bicomIPFDisableControl feature whether
			// the control can be operated, then request the value range.
			data.StartLoad(LoadStage.AllowedValues);
			if (data.IsCommandSupported) {
				bool supported = true;
				string feature;
				if (BilinxAttributes.GetAttributeString(data.Control, "bicomIPFDisableControl", out feature) && !string.IsNullOrEmpty(feature)) {
					BoolValueContainer bvc = this.CheckAttribute(feature, data.Control);
					if (bvc != null) {
						// The command stays supported only if MultipleValue and Value are both
						// false. A null container, returned when any feature read fails, leaves
						// the flag as it was.
						supported = !bvc.MultipleValue && !bvc.Value;
					}
				}
				data.IsCommandSupported = supported;
			}
			foreach (IDevice device in data.IoTarget.Devices) {
				// In VideoInputs mode, each non-virtual camera of this device gets its own
				// request, with its camera ID as numeric descriptor. The continue skips the
				// device-wide request with descriptor 0.
				if (data.Control.TargetMode == TargetMode.VideoInputs) {
					foreach (ISubDevice cam in data.Control.Info.IDynParentControl.IResourceView.Targets.Cameras) {
						if (device == cam.Device && !cam.VirtualLine) {
							LoadValuesRange(data, device, cam.ID);
						}
					}
					continue;
				}
				LoadValuesRange(data, device, 0);
			}
			data.EndLoad();
		}

		/// <summary>
		/// The bicomops attribute picks the range request: none sends operation 'A',
		/// GetAllowedValues sends 'D' with type code 'a', GetMinMax sends 'C', and any other value
		/// sends nothing. Every reply is tagged with the unchanged data.Command, which
		/// OnValueResponse uses to decode it.
		/// </summary>
		private void LoadValuesRange(BiComLoadData data, IDevice device, int numDescr)
		{
			string operation;
			BilinxAttributes.GetAttributeString(data.Control, "bicomops", out operation);
			if (string.IsNullOrEmpty(operation))
			{
				// Operation 'A' has no case in OnValueResponse. A successful reply therefore only
				// lowers the count, and an error reply marks the command unsupported.
				data.RequestCount++;
				string cmd = this.SetBiComOperation(data.Command, 'A');
				device.ReadBiComValue("bicom:" + cmd, data.Control.GetValueOptions(this.OnValueResponse,
					new BiComCommandData(data, data.Command)).NoSync().BicomNumDescr((ushort)numDescr));
				return;
			}
			string cmd2 = string.Empty;
			switch (operation)
			{
				case "GetAllowedValues":
				{
					data.RequestCount++;
					cmd2 = this.SetBiComOperation(data.Command, 'D');
					// The type code becomes 'a', which GetBicomDataType maps to raw bytes.
					// GetGetAllowedValues takes the element size from the original command's type
					// code instead.
					cmd2 = this.SetBicomType(cmd2, "a");
					device.ReadBiComValue("bicom:" + cmd2, data.Control.GetValueOptions(this.OnValueResponse,
						new BiComCommandData(data, data.Command)).NoSync().BicomNumDescr((ushort)numDescr));
					return;
				}
				case "GetMinMax":
				{
					data.RequestCount++;
					// The 'C' reply becomes the minval attribute. The matching 'B' read for maxval
					// is sent later, together with the current value.
					cmd2 = this.SetBiComOperation(data.Command, 'C');
					device.ReadBiComValue("bicom:" + cmd2, data.Control.GetValueOptions(this.OnValueResponse,
						new BiComCommandData(data, data.Command)).NoSync().BicomNumDescr((ushort)numDescr));
					return;
				}
				default:
				{
					return;
				}
			}
		}
		//--------------------------------------------------------
		/// <summary>
		/// Send request to the devices to get the current value
		/// </summary>
		/// <param name="data"></param>
		//--------------------------------------------------------
		private void LoadTargetValue(BiComLoadData data)
		{
			// Stage CurrentValue. For an unsupported command no request is sent: through
			// BeginInvoke, a loading or saving control receives one null response with status 0,
			// and the control is hidden.
			data.StartLoad(LoadStage.CurrentValue);
			IDynControl control = data.Control;
			if (!data.IsCommandSupported) {
				data.BeginInvoke(new Action(() => {
					if (control.State == ControlState.Loading || control.State == ControlState.Saving) {
						ValueOptions tag = control.GetValueOptions(null);
						tag.Status = 0;
						tag.IsReadOperation = control.State == ControlState.Loading;
						control.RequestCount = 1;
						control.ValueResponse(data.Control.Info.ID, null, tag);
					}
					control.Visible = false;
				}), null);
				data.EndLoad();
				return;
			}
			foreach (var device in data.IoTarget.Devices) {
				if (control.TargetMode == TargetMode.VideoInputs) {
					foreach (var cam in control.Info.IDynParentControl.IResourceView.Targets.Cameras) {
						if (device == cam.Device && !cam.VirtualLine) {
							LoadTargetValue(data, device, cam.ID);
						}
					}
					continue;
				}
				LoadTargetValue(data, device, 0);
			}
			data.EndLoad();
		}

		/// <summary>
		/// With GetMinMax, an extra 'B' read fetches the maximum before the current value is read;
		/// its reply is tagged with the modified command.
		/// </summary>
		private void LoadTargetValue(BiComLoadData data, IDevice device, int numDescr)
		{
			string operation;
			BilinxAttributes.GetAttributeString(data.Control, "bicomops", out operation);
			if (!string.IsNullOrEmpty(operation) && operation == "GetMinMax")
			{
				data.RequestCount++;
				string cmd = this.SetBiComOperation(data.Command, 'B');
				device.ReadBiComValue("bicom:" + cmd, data.Control.GetValueOptions(this.OnValueResponse, 
					new BiComCommandData(data, cmd)).BicomNumDescr((ushort)numDescr));
			}
			data.RequestCount++;
			// The operation of this read is whatever data.Command holds at index 9. Only '1' makes
			// OnValueResponse deliver the value to the control.
			device.ReadBiComValue("bicom:" + data.Command, data.Control.GetValueOptions(this.OnValueResponse, 
				new BiComCommandData(data, data.Command)).BicomNumDescr((ushort)numDescr));
		}
		#endregion
		#region Convert value for display control (ProtocolManager)

		/// <summary>
		/// Replace the data type code of a BiCom command
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private string SetBicomType(string cmd, string type)
		{
			// Keeps the first 10 characters and replaces everything after them with the type code;
			// cmd needs at least 10 characters or Substring throws. Example: 'abcdefghiDus' with
			// 'a' gives 'abcdefghiDa'.
			return cmd.Substring(0, 10) + type;
		}

		/// <summary>
		/// Replaces the operation character at index 9. Example: 'abcdefghi1us' with 'B' gives
		/// 'abcdefghiBus'. Empty input gives an empty string, and commands shorter than 10
		/// characters come back unchanged.
		/// </summary>
		private string SetBiComOperation(string cmd, char op)
		{
			if (string.IsNullOrEmpty(cmd)) {
				return "";
			}
			if (cmd.Length < 10) {
				return cmd;
			}
			return cmd.Substring(0, 9) + op + cmd.Substring(10);
		}
		//--------------------------------------------------------
		/// <summary>
		/// Copy value from control and return modified value 
		/// </summary>
		/// <param name="idc"></param>
		/// <param name="cmd"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		//--------------------------------------------------------
		private Object GetBiComOutValue(IDynControl idc, string cmd, Object value)
		{
			// With a scale attribute, the value written is the floor of the control's ValueString
			// as a decimal, not the passed value, and the scale itself is not applied: '12.7'
			// becomes 12. Otherwise, commands containing 'aI' that have a bicomDataType are
			// encoded to bytes, and everything else passes through.
			decimal scale;
			if (BilinxAttributes.GetAttributeDecimal(idc, "scale", out scale)) {
				decimal val = GuardedConvert.ToDecimal(idc.ValueString);
				return Math.Floor(val);
			}
			string dataType;
			if (cmd.Contains("aI") && BilinxAttributes.GetAttributeString(idc, "bicomDataType", out dataType) && !string.IsNullOrEmpty(dataType)) {
				return BiComValue.ConvertToByteArray(idc.ValueString, dataType);
			}
			return value;
		}
		//--------------------------------------------------------
		/// <summary>
		/// Copy value from CM and return modified value for control
		/// </summary>
		/// <param name="control"></param>
		///  <param name="cmd"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		//--------------------------------------------------------
		private Object GetBiComValue(IDynControl control, string cmd, Object val)
		{
			string dataType;
			// Reverse of GetBiComOutValue for 'aI' commands: byte replies are decoded by
			// bicomDataType, and all other values are returned unchanged.
			if (cmd.Contains("aI") && val.GetType() == typeof(byte[]) && BilinxAttributes.GetAttributeString(control, "bicomDataType", out dataType) && !string.IsNullOrEmpty(dataType)) {
				val = this.GetBiComValueFromByteArray((byte[])val, dataType);
			}
			return val;
		}

		/// <summary>
		/// Decodes from offset 0: us and ss as 16-bit, ul and sl as 32-bit, uc as the first byte,
		/// and s as a string. Array codes and unknown codes return the bytes as received.
		/// </summary>
		private Object GetBiComValueFromByteArray(byte[] valArr, string dataType)
		{
			switch (dataType)
			{
				case "us":
				{
					return ConvertArray.ToUInt16(valArr, 0);
				}
				case "ss":
				{
					return ConvertArray.ToInt16(valArr, 0);
				}
				case "uc":
				{
					// Dir. byte value
					return valArr[0];
				}
				case "s":
				{
					return ConvertArray.ToString(valArr);
				}
				case "ul":
				{
					return ConvertArray.ToUInt32(valArr, 0);
				}
				case "sl":
				{
					return ConvertArray.ToInt32(valArr, 0);
				}
				case "as":
				{
					return valArr;
				}
				case "al":
				{
					return valArr;
				}
				case "a":
				{
					return valArr;
				}
			}
			return valArr;
		}
		#endregion
		//--------------------------------------------------------
		#region Body
		private bool GetIPF(string feature, IDevice device, int numDescr, out bool featureValue) {
			// Reads one named boolean property, by reflection, from the device's image pipe
			// features for the given numeric descriptor. Missing RCPP capabilities, no entry for
			// the descriptor, or an unknown property name each log a warning and return false with
			// featureValue false.
			ImagePipeFeatures imagePipeFeatures;
			ConfDeviceCapabilities confDeviceCapabilities;
			if (device.Capabilities.TryGetRcpp(out confDeviceCapabilities)) {
				imagePipeFeatures = confDeviceCapabilities.ImagePipeFeaturesCollection.GetItem((ushort)numDescr);
			} else {
				imagePipeFeatures = null;
			}
			if (imagePipeFeatures == null) {
				CmLog.Log(LoggingType.Warning, string.Format("CmGenericBiCom:GetIPF: Image pipe feature with num. descr. '{0}' not found", numDescr));
				featureValue = false;
				return false;
			}
			object obj = ReflectionUtils.GetPropertyValue(imagePipeFeatures, new string[] {
								feature
							}, 0);
			if (obj == null) {
				CmLog.Log(LoggingType.Warning, string.Format("CmGenericBiCom:GetIPF: Unknown image pipe feature '{0}'", feature));
				featureValue = false;
				return false;
			}
			featureValue = (bool)obj;
			return true;
		}
		//--------------------------------------------------------
		/// <summary>
		/// Get BiCom operation from command
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		private char GetBiComOperation(string cmd)
		{
			// Index 15 of a reply id is index 9 of the command, just past the 6-character 'bicom:'
			// prefix; this is where SetBiComOperation writes. Ids shorter than 16 characters give
			// '0', which matches no case in OnValueResponse.
			if (string.IsNullOrEmpty(cmd) || cmd.Length < 16)
			{
				return '0';
			}
			return cmd[15];
		}
		/// <summary>
		/// Get BiCom datatype code from command
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		private BiComDataType GetBicomDataType(string cmd)
		{
			// The type code starts at index 10. Two-letter codes are tested before 's' and 'a';
			// otherwise 'ss' would read as String, and 'as' or 'al' as ByteRaw.
			if (string.IsNullOrEmpty(cmd))
			{
				return BiComDataType.Unknown;
			}
			if (cmd.Length < 11)
			{
				return BiComDataType.Unknown;
			}
			string type = cmd.Substring(10);
			if (type.StartsWith("us")) {
				return BiComDataType.UInt16;
			}
			if (type.StartsWith("ss")) {
				return BiComDataType.Int16;
			}
			if (type.StartsWith("uc")) {
				return BiComDataType.UInt8;
			}
			if (type.StartsWith("ul")) {
				return BiComDataType.UInt32;
			}
			if (type.StartsWith("sl")) {
				return BiComDataType.Int32;
			}
			if (type.StartsWith("as")) {
				return BiComDataType.UInt16Array;
			}
			if (type.StartsWith("al")) {
				return BiComDataType.UInt32Array;
			}
			if (type.StartsWith("s")) {
				return BiComDataType.String;
			}
			if (type.StartsWith("a")) {
				return BiComDataType.ByteRaw;
			}
			return BiComDataType.Unknown;
		}
		/// <summary>
		/// Convert byte array value from BiCom command "GetAllowedValues" to a list of int
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="val"></param>		
		/// <returns></returns>
		private List<int> GetGetAllowedValues(string cmd, Object val)
		{
			// Decodes a 'D' reply. The element size comes from the command's type code: uc 1, us
			// and ss 2, ul and sl 4. Other types, an empty reply, or a length that is not a whole
			// multiple give null. The first element holds the count and is skipped. Example: type
			// us with 6 bytes gives count 3, skips bytes 0 and 1, and returns the values at
			// offsets 2 and 4.
			if (val == null) {
				return null;
			}
			byte[] data = (byte[])val;
			BiComDataType type = GetBicomDataType(cmd);
			int elSize = 0;
			switch (type) {
				case BiComDataType.UInt8:
					elSize = 1;
					break;
				case BiComDataType.UInt16:
				case BiComDataType.Int16:
					elSize = 2;
					break;
				case BiComDataType.UInt32:
				case BiComDataType.Int32:
					elSize = 4;
					break;
			}
			if (elSize == 0) { 
				return null;
			}
			int remainder;
			int count = Math.DivRem(data.Length, elSize, out remainder);
			int index = 0;
			if (count == 0 || remainder != 0) {
				return null;
			}
			List<int> values = new List<int>();
			for (int i = 0; i < count; i++) {
				if (i == 0)  // first item is number of elements
				{
					index += elSize;
					continue;
				}
				switch (elSize) {
					case 1:
						values.Add(data[index]);
						index++;
						continue;
					case 2:
						values.Add(ConvertArray.ToInt16(data, index));
						index += 2;
						continue;
					case 4:
						values.Add(ConvertArray.ToInt32(data, index));
						index += 4;
						continue;
					default:
						continue;
				}
			}
			return values;
		}
		/// <summary>
		/// Collect allowed values and combine are available value map in control
		/// </summary>
		/// <param name="idc"></param>
		/// <param name="cmd"></param>
		/// <param name="allowedValues"></param>
		private void UpdateControlValueMap(IDynControl idc, string cmd, List<int> allowedValues)
		{
			// Rebuilds the valuemap attribute from the allowed values. Nothing happens unless the
			// control is a combo box with items or bicomVMOptions contains 'cvm'.
			HashSet<string> optionSet;
			BilinxAttributes.GetAttributeHashSet(idc, "bicomVMOptions", out optionSet);
			IList itemList;
			if (idc is DynComboBox)
			{
				itemList = (idc as DynComboBox).Items;
			}
			else
			{
				itemList = null;
			}
			if ((itemList == null || itemList.Count == 0) && (optionSet == null || !optionSet.Contains("cvm")))
			{
				return;
			}
			var vmc = new ValueMapCreator();
			// With option gtValDiv1024f, each value v gets the label '1/' followed by v divided by
			// 1024; for example, 2048 gives '1/2' with value '2048'.
			if (optionSet != null && optionSet.Contains("gtValDiv1024f"))
			{
				foreach (int i in allowedValues)
				{
					string key = string.Format("1/{0}", i / 1024f);
					vmc.Add(key, i.ToString());
				}
			}
			else
			{
				// Otherwise each allowed value keeps the display string of the existing item whose
				// Value equals its decimal text. Items missing from the allowed list are dropped.
				// Values without an item get a translated 'Unknown item' label and a logged
				// warning.
				foreach (int i in allowedValues)
				{
					bool itemExists = false;
					// itemList is null here when "cvm" is set and the control is not a combo box,
					// so an empty list is enumerated instead.
					foreach (ValueMapItem item in itemList ?? new ArrayList())
					{
						if (item.Value == i.ToString())
						{
							vmc.Add(item.DisplayString, item.Value);
							itemExists = true;
							break;
						}
					}
					if (!itemExists)
					{
						vmc.Add(string.Format(tr("Unknown item '{0}'"), i), i.ToString());
						CmLog.Log(LoggingType.Warning, string.Format("CmGenericBiCom: Unknown item '{0}' in bicom:{1}", i, cmd));
					}
				}
			}
			idc.SetAttribute("valuemap", vmc.Create(1));
		}
		//--------------------------------------------------------
		/// <summary>
		/// Set visible state of dynamic control, if is visible/enable for ImagePipeFeature
		/// </summary>
		/// <param name="data"></param>
		private void CheckVisibleControls(BiComLoadData data)
		{
			// Feature bicomIPFControlSupported shows the control only when MultipleValue is false
			// and Value is true. A null container, from a failed read, leaves visibility
			// unchanged.
			if (!data.IsCommandSupported)
			{
				return;
			}
			string feature;
			if (!BilinxAttributes.GetAttributeString(data.Control, "bicomIPFControlSupported", out feature) || string.IsNullOrEmpty(feature))
			{
				return;
			}
			BoolValueContainer bvcValue = CheckAttribute(feature, data.Control);
			if (bvcValue != null)
			{
				data.BeginInvoke(new Action(() => {
					data.Control.Visible = !bvcValue.MultipleValue && bvcValue.Value;
				}), null);
			}
		}

		/// <summary>
		/// Feature bicomIPFDisableControl sets AlwaysDisabled when MultipleValue or Value is true.
		/// Unlike visibility, this is set directly rather than through BeginInvoke.
		/// </summary>
		private void CheckEnableControls(BiComLoadData data)
		{
			if (!data.IsCommandSupported)
			{
				return;
			}
			string feature;
			if (!BilinxAttributes.GetAttributeString(data.Control, "bicomIPFDisableControl", out feature) || string.IsNullOrEmpty(feature))
			{
				return;
			}
			BoolValueContainer bvcValue = CheckAttribute(feature, data.Control);
			if (bvcValue != null)
			{
				data.Control.AlwaysDisabled = bvcValue.MultipleValue || bvcValue.Value;
			}
		}

		/// <summary>
		/// Reads the feature from every device that has image pipe features: per non-virtual camera
		/// in VideoInputs mode, or with descriptor 0 otherwise. Each result is assigned to the
		/// container's Value in turn. Any failed read returns null; with no such devices, the
		/// container keeps its defaults.
		/// </summary>
		private BoolValueContainer CheckAttribute(string feature, IDynControl control)
		{
			var bvcVal = new BoolValueContainer();			
			bool allReceived = true;
			foreach (IDevice d in control.Info.IDynParentControl.IResourceView.Targets.Devices)
			{
				if (DeviceTools.HasImagePipeFeatures(d))
				{
					if (control.TargetMode == TargetMode.VideoInputs) {
						foreach (ISubDevice camera in control.Info.IDynParentControl.IResourceView.Targets.Cameras)
						{
							if (d == camera.Device && !camera.VirtualLine) {
								bool featureValue;
								if (!this.GetIPF(feature, camera.Device, camera.ID, out featureValue)) {
									allReceived = false;
									break;
								}
								bvcVal.Value = featureValue;
							}
						}
					} else {
						bool featureValue;
						if (!this.GetIPF(feature, d, 0, out featureValue)) {
							allReceived = false;
							break;
						}
						bvcVal.Value = featureValue;
					}
				}
			}
			if (!allReceived)
			{
				return null;
			}
			return bvcVal;
		}
		//--------------------------------------------------------
		/// <summary>
		/// Test if all values arrived, e.g. visible state can be set.
		/// </summary>
		/// <param name="data">Load data</param>
		//--------------------------------------------------------
		public void CheckReceiveStatus(BiComLoadData data)
		{
			// Advances the load once every request of the current stage has been answered and no
			// read/write error was set. Begin goes to AllowedValues, AllowedValues to
			// CurrentValue, and CurrentValue to Finished, running the enable check and then the
			// visible check. Finished matches no case, so later calls do nothing.
			if (data.RequestCount == 0 && !data.ReadWriteError)
			{
				switch (data.Stage)
				{
					case LoadStage.Begin:
						LoadValuesRange(data);
						return;
					case LoadStage.AllowedValues:
						LoadTargetValue(data);
						return;
					case LoadStage.CurrentValue:
						data.StartLoad(LoadStage.Finished);
						CheckEnableControls(data);
						CheckVisibleControls(data);
						data.EndLoad();
						return;
				}
			}
		}
		//--------------------------------------------------------
		/// <summary>
		/// Save value (e.g. after change of control value)
		/// </summary>
		/// <param name="val"></param>
		/// <param name="id"></param>
		/// <param name="vo"></param>
		//--------------------------------------------------------
		public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
		{
			if (ioTarget == null && dynControl != null)
			{
				ioTarget = dynControl.Info.IDynParentControl.IResourceView.Targets;
			}
			if (id.StartsWith(Protocol))
			{
				// Replace swaps every occurrence of the tag, turning the id into a plain BiCom
				// command id for the device writes.
				id = id.Replace(Protocol, "bicom:");
			}
			var reload = false;
			if (dynControl != null)
			{
				// bicomReloadIPF makes the written cameras drop their ImagePipeFeatures entries,
				// so the next LoadValue requests their feature data again.
				BilinxAttributes.GetAttributeBool(dynControl, "bicomReloadIPF", out reload);
			}
			val = this.GetBiComOutValue(dynControl, id, val);
			// Video-line mode writes once per non-virtual camera. Only multi-sensor cameras get
			// their camera ID as numeric descriptor; other cameras write to their device without
			// one.
			if (this.IsVideoLineMode(vo, ioTarget, dynControl))
			{
				if (ioTarget == null)
				{
					ioTarget = this.Targets;
				}
				if (dynControl != null) {
					dynControl.RequestCount = ioTarget.Cameras.Count(c => !c.VirtualLine);
				}
				foreach (Camera c in ioTarget.Cameras)
				{
					if (!c.VirtualLine) {
						if (reload)
						{
							bool b;
							this.ImagePipeFeatures.TryRemove(c, out b);
						}
						if (c.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera)
						{
							c.Device.WriteBiComValue(id, val, new ValueOptions(vo)
							{
								ConfBicomCommandNumDescr = (ushort)c.ID
							});
						}
						else
						{
							c.Device.WriteBiComValue(id, val, new ValueOptions(vo));
						}
					}
				}
			} else  {
				if (reload)
				{
					foreach (Camera c in ioTarget.Cameras) {
						if (!c.VirtualLine) {
							if (reload) {
								bool b;
								this.ImagePipeFeatures.TryRemove(c, out b);
							}
						}
					}
				}
				if (dynControl != null) {
					dynControl.RequestCount = ioTarget.Devices.Count();
				}
				// Device mode writes once per device, each write with its own ValueOptions built
				// from vo.
				foreach (IDevice target in ((ioTarget != null) ? ioTarget.Devices : this.Targets.Devices))
				{
					target.WriteBiComValue(id, val, new ValueOptions(vo));
				}
			}
		}
		//--------------------------------------------------------
		/// <summary>
		/// Update control value when respond arrived
		/// </summary>
		/// <param name="id"></param>
		/// <param name="val"></param>
		/// <param name="vo"></param>
		//--------------------------------------------------------
		private void OnValueResponse(string id, Object val, ValueOptions vo)
		{
			// Handles every reply of a load. Errors on the range operations A, C and D only mark
			// the command unsupported, so loading continues. Errors on other operations pass a
			// null value to the control and set ReadWriteError, which stops CheckReceiveStatus
			// from advancing.
			char operation = this.GetBiComOperation(id);
			var data = (vo.Tag as BiComCommandData); 
			if (data == null || string.IsNullOrEmpty(data.Command)) {
				return;
			}
			var control = data.LoadHelper.Control;
			if (vo.Error) {
				if (this.SuportCheckCommands.Contains(operation)) {
					data.LoadHelper.IsCommandSupported = false;
				} else {
					data.LoadHelper.BeginInvoke(new Action<string, object, ValueOptions>(control.ValueResponse), new object[] { data.Command, null, vo });
					data.LoadHelper.ReadWriteError = true;
				}
			} else {
				switch (operation) {
					case 'D':
					{
						// New solution for GetAllowedValues
						List<int> allowedValues = this.GetGetAllowedValues(data.Command, val);
						// An empty or undecodable allowed-values reply counts as no range support.
						if (allowedValues == null || allowedValues.Count == 0) {
							data.LoadHelper.IsCommandSupported = false;
							break;
						}
						data.LoadHelper.BeginInvoke(new Action(() => {
							this.UpdateControlValueMap(control, data.Command, allowedValues);
						}), null);
						break;
					}
					case '1':
					{
						// Only a reply for the control's own command is delivered as its value;
						// image pipe feature replies also arrive here and are dropped.
						if (data.Command == data.LoadHelper.Command)
						{
							data.LoadHelper.BeginInvoke(new Action(() => {
								control.ValueResponse(data.Command, this.GetBiComValue(data.LoadHelper.Control, data.Command, val), vo);
							}), null);
						}
						break;
					}
					case 'C':
					case 'B':
					{
						var _val = val;
						// With bicomScaleMinMax and a nonzero scale, the raw limit is parsed in
						// invariant culture and divided by the scale: a raw 500 with scale 10
						// becomes 50.
						if (BilinxAttributes.GetAttributeBool(control, "bicomScaleMinMax", out bool scaleMinMax) && BilinxAttributes.GetAttributeDecimal(control, "scale", out decimal scale) && scale != 0 && decimal.TryParse(val.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal valDecimal))
						{
							_val = valDecimal / scale;
						}
						data.LoadHelper.BeginInvoke(new Action(() => {
							control.SetAttribute((operation == 'C') ? "minval" : "maxval", _val.ToString());
						}), null);
						break;
					}
				}
			}
			// Every reply that gets this far lowers the count before the stage check, including
			// error replies and operations with no case.
			data.LoadHelper.RequestCount--;
			this.CheckReceiveStatus(data.LoadHelper);
		}
		#endregion
	}
}
