/*
 * Drives an ONVIF imaging-settings page for one or more selected devices. It lists the video
 * source tokens that all devices share, requests each device's imaging settings and, when they are
 * not yet cached, its imaging options, then fills the slave controls with merged ranges, choice
 * lists and values. LoadValues, or a change of the video source index, starts
 * LoadSelectedImagingSettings. OnValuesReceived then parses the options into OptionsCollection,
 * and SetReceivedValues applies them to the controls. m_init and m_indexControlLocked hold back
 * index changes until those values are applied. SaveValues builds one SetImagingSettings request,
 * and RWError collects error texts that are shown when a load or save fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	internal class OnvifSettingsImagingImagingSettings : OnvifSettings
	{
		// ****************************************
		// Nested classes
		// ****************************************

		public class CIDs
		{
			public static string[] ModeGeneralControlIDs = { CIDs.Brightness, CIDs.ColorSaturation, CIDs.Contrast, CIDs.Sharpness, CIDs.IrCutFilter };
			/// <summary>
			/// Each mode-group array starts with its mode control. EnableDisableControls passes
			/// these arrays through CopyArray, which drops the first element, so the remaining IDs
			/// are the controls that the mode enables or disables.
			/// </summary>
			public static string[] ModeBCControlIDs = { CIDs.BC_Mode, CIDs.BC_Level };
			public static string[] ModeExposureControlIDs = { CIDs.Exposure_Mode, CIDs.Exposure_Priority, CIDs.Exposure_Window_bottom, CIDs.Exposure_Window_top, CIDs.Exposure_Window_right, CIDs.Exposure_Window_left, CIDs.Exposure_MinExposureTime, CIDs.Exposure_MaxExposureTime, CIDs.Exposure_MinGain, CIDs.Exposure_MaxGain, CIDs.Exposure_MinIris, CIDs.Exposure_MaxIris, CIDs.Exposure_ExposureTime, CIDs.Exposure_Gain, CIDs.Exposure_Iris };
			public static string[] ModeExposureWindowControlIDs = { CIDs.Exposure_Window_bottom, CIDs.Exposure_Window_top, CIDs.Exposure_Window_right, CIDs.Exposure_Window_left };
			public static string[] ModeExposureNodes = { CIDs.Exposure_Mode, CIDs.Exposure_Priority, CIDs.Exposure_Window_bottom, CIDs.Exposure_Window, CIDs.Exposure_MinExposureTime, CIDs.Exposure_MaxExposureTime, CIDs.Exposure_MinGain, CIDs.Exposure_MaxGain, CIDs.Exposure_MinIris, CIDs.Exposure_MaxIris, CIDs.Exposure_ExposureTime, CIDs.Exposure_Gain, CIDs.Exposure_Iris };
			public static string[] ModeFocusControlIDs = { CIDs.Focus_AutoFocusMode, CIDs.Focus_DefaultSpeed, CIDs.Focus_NearLimit, CIDs.Focus_FarLimit };
			public static string[] ModeWDRControlIDs = { CIDs.WDR_Mode, CIDs.WDR_Level };
			public static string[] ModeWBControlIDs = { CIDs.WB_Mode, CIDs.WB_CrGain, CIDs.WB_CbGain };

			/// <summary>
			/// These strings are compared with the target IDs that ControlManagerTools.GetTarget
			/// returns for the slave controls. SetControlValueStrings cuts the leading "Window_"
			/// off the four window IDs to get the XML attribute names, so those IDs must keep that
			/// prefix.
			/// </summary>
			public const string VideoSource = "VideoSource";
			public const string Brightness = "Brightness";
			public const string ColorSaturation = "ColorSaturation";
			public const string Contrast = "Contrast";
			public const string IrCutFilter = "IrCutFilter";
			public const string Sharpness = "Sharpness";
			public const string BC_Mode = "BC.Mode";
			public const string BC_Level = "BC.Level";
			public const string Exposure_Mode = "E.Mode";
			public const string Exposure_Priority = "Priority";
			public const string Exposure_Window = "Window";
			public const string Exposure_Window_bottom = "Window_bottom";
			public const string Exposure_Window_top = "Window_top";
			public const string Exposure_Window_right = "Window_right";
			public const string Exposure_Window_left = "Window_left";
			public const string Exposure_MinExposureTime = "MinExposureTime";
			public const string Exposure_MaxExposureTime = "MaxExposureTime";
			public const string Exposure_MinGain = "MinGain";
			public const string Exposure_MaxGain = "MaxGain";
			public const string Exposure_MinIris = "MinIris";
			public const string Exposure_MaxIris = "MaxIris";
			public const string Exposure_ExposureTime = "ExposureTime";
			public const string Exposure_Gain = "Gain";
			public const string Exposure_Iris = "Iris";
			public const string Focus_AutoFocusMode = "AutoFocusMode";
			public const string Focus_DefaultSpeed = "DefaultSpeed";
			public const string Focus_NearLimit = "NearLimit";
			public const string Focus_FarLimit = "FarLimit";
			public const string WDR_Mode = "WDR.Mode";
			public const string WDR_Level = "WDR.Level";
			public const string WB_Mode = "WB.Mode";
			public const string WB_CrGain = "CrGain";
			public const string WB_CbGain = "CbGain";
			public const string LiveVideo = "LiveVideo";
		}

		/// <summary>
		/// Holds the parsed imaging options for one device and one video source token. A field
		/// stays null when the GetOptions reply has no element for it, and GetMinMax and
		/// GetValueMap skip null fields.
		/// </summary>
		public class Options
		{
			public CBacklightCompensation BacklightCompensation;
			public GenericMinMaxValue<decimal, decimal> Brightness;
			public GenericMinMaxValue<decimal, decimal> ColorSaturation;
			public GenericMinMaxValue<decimal, decimal> Contrast;
			public CExposure Exposure;
			public CFocus Focus;
			public List<string> IrCutFilterModes;
			public GenericMinMaxValue<decimal, decimal> Sharpness;
			public CWideDynamicRange WideDynamicRange;
			public CWhiteBalance WhiteBalance;
		}
		public class CBacklightCompensation
		{
			public List<string> Mode;
			public GenericMinMaxValue<decimal, decimal> Level;
		}
		public class CExposure
		{
			public List<string> Mode;
			public List<string> Priority;
			public GenericMinMaxValue<decimal, decimal> MinExposureTime;
			public GenericMinMaxValue<decimal, decimal> MaxExposureTime;
			public GenericMinMaxValue<decimal, decimal> MinGain;
			public GenericMinMaxValue<decimal, decimal> MaxGain;
			public GenericMinMaxValue<decimal, decimal> MinIris;
			public GenericMinMaxValue<decimal, decimal> MaxIris;
			public GenericMinMaxValue<decimal, decimal> ExposureTime;
			public GenericMinMaxValue<decimal, decimal> Gain;
			public GenericMinMaxValue<decimal, decimal> Iris;
		}
		public class CFocus
		{
			public List<string> AutoFocusModes;
			public GenericMinMaxValue<decimal, decimal> DefaultSpeed;
			public GenericMinMaxValue<decimal, decimal> NearLimit;
			public GenericMinMaxValue<decimal, decimal> FarLimit;
		}
		public class CWideDynamicRange
		{
			public List<string> Mode;
			public GenericMinMaxValue<decimal, decimal> Level;
		}
		/// <summary>
		/// YrGain and YbGain are filled from reply elements of those names. GetMinMax reads them
		/// for the CrGain and CbGain controls.
		/// </summary>
		public class CWhiteBalance
		{
			public List<string> Mode;
			public GenericMinMaxValue<decimal, decimal> YrGain;
			public GenericMinMaxValue<decimal, decimal> YbGain;
		}
		/// <summary>
		/// A two-level cache that maps each device to its video source tokens and each token to its
		/// parsed Options.
		/// </summary>
		public class OptionsCollection
		{
			/// <summary>
			/// An entry is added only by Parse, and Clear empties the whole cache.
			/// </summary>
			Dictionary<IDevice, Dictionary<string, Options>> m_optionsByDevice = new Dictionary<IDevice, Dictionary<string, Options>>();

			public Dictionary<IDevice, Dictionary<string, Options>> OptionsByDevice { get { return m_optionsByDevice; } }

			public void Clear()
			{
				m_optionsByDevice.Clear();
			}

			/// <summary>
			/// Returns null when either the device or the token has no entry. Callers treat null as
			/// "no options known" and skip that device.
			/// </summary>
			public Options Get(IDevice device, string videoSourceToken)
			{
				Dictionary<string, Options> dict = null;
				if (!m_optionsByDevice.TryGetValue(device, out dict))
				{
					return null;
				}

				Options mo;
				if (!dict.TryGetValue(videoSourceToken, out mo))
				{
					return null;
				}
				return mo;
			}

			/// <summary>
			/// LoadSelectedImagingSettings uses a null result, or a result without the selected
			/// token, to decide that GetOptions must be requested.
			/// </summary>
			public Dictionary<string, Options> GetDict(IDevice device)
			{
				Dictionary<string, Options> dict = null;
				if (!m_optionsByDevice.TryGetValue(device, out dict))
				{
					return null;
				}
				return dict;
			}

			/// <summary>
			/// The cache entry is created before the reply is checked, so it exists even when the
			/// device has no GetOptions reply or the reply lacks ImagingOptions. Later selections
			/// of that token will then not request options again. The reply node is looked up per
			/// device only; the token only chooses which entry gets filled.
			/// </summary>
			public void Parse(IDevice device, string videoSourceToken)
			{
				Dictionary<string, Options> dict = null;
				if (!m_optionsByDevice.TryGetValue(device, out dict))
				{
					dict = new Dictionary<string, Options>();
					m_optionsByDevice.Add(device, dict);
				}

				Options mo;
				if (!dict.TryGetValue(videoSourceToken, out mo))
				{
					mo = new Options();
					dict.Add(videoSourceToken, mo);
				}

				// Reads the GetOptions reply that the device object already holds from the last
				// load. No request is sent here.
				XmlNode machnode = device.OnvifDeviceClass.GetServiceOperationNode("Imaging/GetOptions", false, true);

				if (machnode == null) return;

				XmlNode node = OnvifTools.GetNode(machnode.ChildNodes, "ImagingOptions");
				if (node == null) return;

				// Repeated Mode-type elements are appended to a list. A repeated range element
				// replaces the earlier one, so the last range wins. Each group element creates a
				// fresh group object, so re-parsing into an existing Options replaces the groups
				// found in the reply and keeps those that are absent.
				foreach (XmlNode n in node.ChildNodes)
				{
					if (n.LocalName == "BacklightCompensation")
					{
						mo.BacklightCompensation = new CBacklightCompensation();
						foreach (XmlNode pn in n.ChildNodes)
						{
							if (pn.LocalName == "Mode")
							{
								if (mo.BacklightCompensation.Mode == null)
								{
									mo.BacklightCompensation.Mode = new List<string>();
								}
								mo.BacklightCompensation.Mode.Add(pn.InnerText);
							}
							else if (pn.LocalName == "Level")
							{
								mo.BacklightCompensation.Level = new GenericMinMaxValue<decimal, decimal>();
								mo.BacklightCompensation.Level.Minimum = ParseDecimal(pn, "Min");
								mo.BacklightCompensation.Level.Maximum = ParseDecimal(pn, "Max");
							}
						}
					}
					else if (n.LocalName == "Brightness")
					{
						mo.Brightness = new GenericMinMaxValue<decimal, decimal>();
						mo.Brightness.Minimum = ParseDecimal(n, "Min");
						mo.Brightness.Maximum = ParseDecimal(n, "Max");
					}
					else if (n.LocalName == "ColorSaturation")
					{
						mo.ColorSaturation = new GenericMinMaxValue<decimal, decimal>();
						mo.ColorSaturation.Minimum = ParseDecimal(n, "Min");
						mo.ColorSaturation.Maximum = ParseDecimal(n, "Max");
					}
					else if (n.LocalName == "Contrast")
					{
						mo.Contrast = new GenericMinMaxValue<decimal, decimal>();
						mo.Contrast.Minimum = ParseDecimal(n, "Min");
						mo.Contrast.Maximum = ParseDecimal(n, "Max");
					}
					else if (n.LocalName == "Exposure")
					{
						mo.Exposure = new CExposure();
						foreach (XmlNode pn in n.ChildNodes)
						{
							if (pn.LocalName == "Mode")
							{
								if (mo.Exposure.Mode == null)
								{
									mo.Exposure.Mode = new List<string>();
								}
								mo.Exposure.Mode.Add(pn.InnerText);
							}
							else if (pn.LocalName == "Priority")
							{
								if (mo.Exposure.Priority == null)
								{
									mo.Exposure.Priority = new List<string>();
								}
								mo.Exposure.Priority.Add(pn.InnerText);
							}
							else if (pn.LocalName == "MinExposureTime")
							{
								mo.Exposure.MinExposureTime = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MinExposureTime.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MinExposureTime.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "MaxExposureTime")
							{
								mo.Exposure.MaxExposureTime = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MaxExposureTime.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MaxExposureTime.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "MinGain")
							{
								mo.Exposure.MinGain = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MinGain.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MinGain.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "MaxGain")
							{
								mo.Exposure.MaxGain = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MaxGain.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MaxGain.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "MinIris")
							{
								mo.Exposure.MinIris = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MinIris.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MinIris.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "MaxIris")
							{
								mo.Exposure.MaxIris = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.MaxIris.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.MaxIris.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "ExposureTime")
							{
								mo.Exposure.ExposureTime = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.ExposureTime.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.ExposureTime.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "Gain")
							{
								mo.Exposure.Gain = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.Gain.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.Gain.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "Iris")
							{
								mo.Exposure.Iris = new GenericMinMaxValue<decimal, decimal>();
								mo.Exposure.Iris.Minimum = ParseDecimal(pn, "Min");
								mo.Exposure.Iris.Maximum = ParseDecimal(pn, "Max");
							}
						}
					}
					else if (n.LocalName == "Focus")
					{
						mo.Focus = new CFocus();
						foreach (XmlNode pn in n.ChildNodes)
						{
							if (pn.LocalName == "AutoFocusModes")
							{
								if (mo.Focus.AutoFocusModes == null)
								{
									mo.Focus.AutoFocusModes = new List<string>();
								}
								mo.Focus.AutoFocusModes.Add(pn.InnerText);
							}
							else if (pn.LocalName == "DefaultSpeed")
							{
								mo.Focus.DefaultSpeed = new GenericMinMaxValue<decimal, decimal>();
								mo.Focus.DefaultSpeed.Minimum = ParseDecimal(pn, "Min");
								mo.Focus.DefaultSpeed.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "NearLimit")
							{
								mo.Focus.NearLimit = new GenericMinMaxValue<decimal, decimal>();
								mo.Focus.NearLimit.Minimum = ParseDecimal(pn, "Min");
								mo.Focus.NearLimit.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "FarLimit")
							{
								mo.Focus.FarLimit = new GenericMinMaxValue<decimal, decimal>();
								mo.Focus.FarLimit.Minimum = ParseDecimal(pn, "Min");
								mo.Focus.FarLimit.Maximum = ParseDecimal(pn, "Max");
							}
						}
					}
					else if (n.LocalName == "IrCutFilterModes")
					{
						// The IrCutFilterModes list sits directly on Options and keeps any entries
						// it already holds. Group lists, by contrast, start empty with their new
						// group object.
						if (mo.IrCutFilterModes == null)
						{
							mo.IrCutFilterModes = new List<string>();
						}
						mo.IrCutFilterModes.Add(n.InnerText);
					}
					else if (n.LocalName == "Sharpness")
					{
						mo.Sharpness = new GenericMinMaxValue<decimal, decimal>();
						mo.Sharpness.Minimum = ParseDecimal(n, "Min");
						mo.Sharpness.Maximum = ParseDecimal(n, "Max");
					}
					else if (n.LocalName == "WideDynamicRange")
					{
						mo.WideDynamicRange = new CWideDynamicRange();
						foreach (XmlNode pn in n.ChildNodes)
						{
							if (pn.LocalName == "Mode")
							{
								if (mo.WideDynamicRange.Mode == null)
								{
									mo.WideDynamicRange.Mode = new List<string>();
								}
								mo.WideDynamicRange.Mode.Add(pn.InnerText);
							}
							else if (pn.LocalName == "Level")
							{
								mo.WideDynamicRange.Level = new GenericMinMaxValue<decimal, decimal>();
								mo.WideDynamicRange.Level.Minimum = ParseDecimal(pn, "Min");
								mo.WideDynamicRange.Level.Maximum = ParseDecimal(pn, "Max");
							}
						}
					}
					else if (n.LocalName == "WhiteBalance")
					{
						mo.WhiteBalance = new CWhiteBalance();
						foreach (XmlNode pn in n.ChildNodes)
						{
							if (pn.LocalName == "Mode")
							{
								if (mo.WhiteBalance.Mode == null)
								{
									mo.WhiteBalance.Mode = new List<string>();
								}
								mo.WhiteBalance.Mode.Add(pn.InnerText);
							}
							else if (pn.LocalName == "YrGain")
							{
								mo.WhiteBalance.YrGain = new GenericMinMaxValue<decimal, decimal>();
								mo.WhiteBalance.YrGain.Minimum = ParseDecimal(pn, "Min");
								mo.WhiteBalance.YrGain.Maximum = ParseDecimal(pn, "Max");
							}
							else if (pn.LocalName == "YbGain")
							{
								mo.WhiteBalance.YbGain = new GenericMinMaxValue<decimal, decimal>();
								mo.WhiteBalance.YbGain.Minimum = ParseDecimal(pn, "Min");
								mo.WhiteBalance.YbGain.Maximum = ParseDecimal(pn, "Max");
							}
						}
					}
				}
			}
			/// <summary>
			/// Reads the named child's value with any number style and the invariant culture, so
			/// "1.5" parses as 1.5 whatever the UI culture is.
			/// </summary>
			private decimal ParseDecimal(XmlNode xmlNode, string nodeName)
			{
				return GuardedConvert.ToDecimal(OnvifTools.GetValue(xmlNode, nodeName), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat);
			}
		}

		// ****************************************
		// Private objects
		// ****************************************

		Dictionary<IDevice, List<string>> m_videoSourcesByDevice = new Dictionary<IDevice, List<string>>();
		/// <summary>
		/// Shared across loads. Options for a device and token pair are kept after the first parse,
		/// so switching back to a source reuses them.
		/// </summary>
		OptionsCollection m_optionsCollection = new OptionsCollection();
		/// <summary>
		/// Maps the VideoSource control's value, the index "0", "1" and so on built in LoadValues,
		/// back to the video source token.
		/// </summary>
		Dictionary<string, string> m_indexControlMap = new Dictionary<string, string>();
		/// <summary>
		/// Records, per device, the token whose GetOptions was requested in the current load, so
		/// that SetImagingOptions knows which cache entry to parse into. It is cleared at the start
		/// of each LoadSelectedImagingSettings.
		/// </summary>
		Dictionary<IDevice, string> m_optionsTokenToLoad = new Dictionary<IDevice, string>();
		/// <summary>
		/// Starts locked, so index changes are ignored until SetReceivedValues has applied the
		/// first received values. IndexControlIndexChanged locks it again while a reload is
		/// pending.
		/// </summary>
		bool m_indexControlLocked = true;
		/// <summary>
		/// A set, so the same error text reported by several devices is shown once. In this class
		/// only Reset clears it.
		/// </summary>
		HashSet<string> m_errorMessage = new HashSet<string>();

		// ****************************************
		// Static methods
		// ****************************************
		public static string SettingsID
		{
			get
			{
				return "imaging.imagingsettings";
			}
		}

		private static string tr(string text)
		{
			// Translates within the "OnvifSettingsImagingImagingSettings" context.
			return Translator.Translate("OnvifSettingsImagingImagingSettings", text);
		}


		// ****************************************
		// Construction and destruction
		// ****************************************
		public OnvifSettingsImagingImagingSettings(OnvifBaseControl parent)
			: base(parent)
		{
			// The connector is bound to the LiveVideo control. GetStreamUri and Reset use it.
			m_liveVideoConnector = new LiveVideoConnector(this, CIDs.LiveVideo);
		}

		public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
		{
			return new OnvifSettingsImagingImagingSettings(parent);
		}

		// ****************************************
		// Public methods from IOnvifSettings
		// ****************************************

		public override void LoadValues()
		{
			// Set here and cleared only in SetReceivedValues, so index changes arriving during the
			// load are ignored.
			m_init = true;

			// Without the Imaging service, the value-received event is still sent and the control
			// is locked with a message, so the page does not wait for a load that never starts.
			if (!ServiceAvailable(ServiceEn.Imaging))
			{
				m_onvifBaseControl.IDynControl.SendEventValueReceived();
				m_onvifBaseControl.IDynControl.LockControl(tr("Selected devices do not support service 'Imaging'."));
				return;
			}

			// ********************
			// Put VideoSource tokens in control
			// ********************

			m_indexControlMap.Clear();

			// Only tokens that every selected device lists are offered. With two devices that list
			// A,B and B,C, the list holds only B.
			List<string> tokens = new List<string>();
			CreateVideoSourcesList(tokens);

			ValueMapCreator valueMapCreator = new ValueMapCreator();
			int n = 0;
			// The combo box shows each token with the index string as its value. With tokens B and
			// D, the value map gets B→"0" and D→"1", and m_indexControlMap gets "0"→B and "1"→D.
			foreach (string st in tokens)
			{
				valueMapCreator.Add(st, "" + n);
				m_indexControlMap.Add("" + n, st);
				n = n + 1;
			}
			IDynControl iDynControl = GetSlave(CIDs.VideoSource);
			iDynControl.SetAttribute("valuemap", valueMapCreator.Create(1));

			// With no selected value there is nothing to request, and m_init stays set until a
			// later load completes.
			if (string.IsNullOrEmpty(iDynControl.ValueString)) return;

			LoadSelectedImagingSettings();

			GetSlave(CIDs.LiveVideo).ClearStatus(StatusInfo.InvalidNumDesc);
			GetStreamUri();
		}

		/// <summary>
		/// Builds one request list per device that lists the selected token. Each list asks for
		/// GetImagingSettings and, when that device has no cached options for the token, also
		/// GetOptions. Devices that lack the token get no entry in drs. On success,
		/// OnValuesReceived calls SetImagingOptions, which parses only the tokens recorded in
		/// m_optionsTokenToLoad.
		/// </summary>
		private void LoadSelectedImagingSettings()
		{
			string selectedVideoSourceToken = GetSelectedVideoSourceToken();
			// An empty token means the VideoSource value is not in m_indexControlMap, so no
			// request is made.
			if (string.IsNullOrEmpty(selectedVideoSourceToken)) return;

			Dictionary<IDevice, List<DeviceValueRequest>> drs = new Dictionary<IDevice, List<DeviceValueRequest>>();

			m_optionsTokenToLoad.Clear();

			foreach (Device device in Devices)
			{
				List<string> tokens = null;
				if (!m_videoSourcesByDevice.TryGetValue(device, out tokens)) continue;
				if (!tokens.Contains(selectedVideoSourceToken)) continue;

				List<DeviceValueRequest> arguments = new List<DeviceValueRequest>();
				arguments.Add(new DeviceValueRequest(
					"onvif:/Imaging/GetImagingSettings",
					new OnvifDevice.OnvifOperationAttachment("VideoSourceToken", selectedVideoSourceToken),
					null));

				Dictionary<string, Options> dict = m_optionsCollection.GetDict(device);
				if (dict == null)
				{
					if (!m_optionsTokenToLoad.ContainsKey(device))
					{
						m_optionsTokenToLoad.Add(device, selectedVideoSourceToken);
						arguments.Add(new DeviceValueRequest(
							"onvif:/Imaging/GetOptions",
							new OnvifDevice.OnvifOperationAttachment("VideoSourceToken", selectedVideoSourceToken),
							null));
					}
				}
				else
				{
					// A device whose cache exists but lacks this token still needs GetOptions.
					// Without this branch, a second video source would never get its ranges.
					if (!dict.ContainsKey(selectedVideoSourceToken))
					{
						if (!m_optionsTokenToLoad.ContainsKey(device))
						{
							m_optionsTokenToLoad.Add(device, selectedVideoSourceToken);
							arguments.Add(new DeviceValueRequest(
								"onvif:/Imaging/GetOptions",
								new OnvifDevice.OnvifOperationAttachment("VideoSourceToken", selectedVideoSourceToken),
								null));
						}
					}
				}
				drs.Add(device, arguments);
			}
			m_onvifBaseControl.LoadValues(drs);
		}

		/// <summary>
		/// Writes the VideoSourceToken and an ImagingSettings node with the five group children.
		/// Each control value is added under the node that GetParentNodeName gives; Brightness and
		/// other general settings go straight under ImagingSettings. The result is sent as a single
		/// SetImagingSettings request.
		/// </summary>
		public override void SaveValues()
		{
			bool exposureWindowAttributesSet = false;

			OCNodeCollection collection = new OCNodeCollection();

			collection.Nodes.Add(new OCNode("timg", "VideoSourceToken", GetLastSelectedVideoSourceToken()));

			OCNode node = new OCNode("timg", "ImagingSettings");
			collection.Nodes.Add(node);

			node.ChildNodes.Add(new OCNode("tt", "BacklightCompensation"));
			node.ChildNodes.Add(new OCNode("tt", "Exposure"));
			node.ChildNodes.Add(new OCNode("tt", "Focus"));
			node.ChildNodes.Add(new OCNode("tt", "WideDynamicRange"));
			node.ChildNodes.Add(new OCNode("tt", "WhiteBalance"));

			foreach (string cid in GetSlaveControlIDs())
			{
				IDynControl iDynControl = GetSlave(cid);

				switch (cid)
				{
					case CIDs.BC_Mode:
					case CIDs.WB_Mode:
					case CIDs.Exposure_Mode:
					case CIDs.WDR_Mode:
					case CIDs.Focus_AutoFocusMode:
						// Mode values are written whenever the control holds one value for all
						// devices, even if unchanged. Other values are written only when changed.
						if (!iDynControl.MultipleValue)
						{
							collection.GetNode(GetParentNodeName(cid)).ChildNodes.Add(new OCNode("tt", ControlManagerTools.GetName(cid), iDynControl.ValueString));
						}
						break;

					case CIDs.Exposure_Window_bottom:
					case CIDs.Exposure_Window_top:
					case CIDs.Exposure_Window_right:
					case CIDs.Exposure_Window_left:
						// A change to any one of the four window edges writes a single Window
						// node. It carries all edges that have a single value, taken from
						// GetExposureWindowAttributes. The flag stops the second and later edges
						// from adding duplicate nodes.
						if (iDynControl.IsValueChanged)
						{
							if (!exposureWindowAttributesSet)
							{
								exposureWindowAttributesSet = true;
								collection.GetNode(GetParentNodeName(CIDs.Exposure_Window)).ChildNodes.Add(new OCNode("tt", CIDs.Exposure_Window, GetExposureWindowAttributes()));
							}
						}
						break;
					default:
						if (iDynControl.IsValueChanged)
						{
							collection.GetNode(GetParentNodeName(cid)).ChildNodes.Add(new OCNode("tt", ControlManagerTools.GetName(cid), iDynControl.ValueString));
						}
						break;
				}
			}

			List<DeviceValueRequest> arguments = new List<DeviceValueRequest>();
			arguments.Add(new DeviceValueRequest("onvif:/Imaging/SetImagingSettings", collection.CreateXML()));
			m_onvifBaseControl.SaveValues(arguments);
		}

		/// <summary>
		/// Parses options only for devices that had GetOptions requested in this load. Devices
		/// whose options were already cached keep their earlier entry. Values are applied in every
		/// case.
		/// </summary>
		private void SetImagingOptions()
		{
			foreach (Device device in Devices)
			{
				string videoSourceToken = null;
				if (!m_optionsTokenToLoad.TryGetValue(device, out videoSourceToken)) continue;
				if (videoSourceToken == null || videoSourceToken.Length == 0) continue;
				m_optionsCollection.Parse(device, videoSourceToken);
			}
			SetReceivedValues();
		}

		/// <summary>
		/// The order matters: controls are reset first, then ranges and choice lists are set before
		/// the values are added, and enable states are evaluated last from the new mode values.
		/// Clearing both flags at the end is what lets later index changes trigger a reload.
		/// </summary>
		private void SetReceivedValues()
		{
			ResetSlaveControls();

			string selectedVideoSourceToken = GetSelectedVideoSourceToken();

			List<string> controlID = GetSlaveControlIDs();

			// ******** Set control options ********
			SetControlOptions(selectedVideoSourceToken, controlID);

			// ******** Set control values in strings ********
			SetControlValueStrings(selectedVideoSourceToken, controlID);

			EnableDisableControls();

			m_init = false;
			m_indexControlLocked = false;
		}

		/// <summary>
		/// When vst is not empty it equals sourceToken, so every device pass sets the same
		/// attributes from the ranges GetMinMax merges over all devices. No attribute is set when
		/// no device lists the token.
		/// </summary>
		private void SetControlOptions(string sourceToken, List<string> controlID)
		{
			foreach (Device device in Devices)
			{
				string vst = GetVideoSourcesToken(device, sourceToken);
				if (vst.Length == 0) continue;

				foreach (string cid in controlID)
				{
					SetMinMax(cid, vst);
				}
			}
		}

		/// <summary>
		/// Combo boxes first get the merged choice lists. Then every device that lists the token
		/// and holds a GetImagingSettings reply adds its own value to each control. A control is
		/// hidden when its XML node is missing in any such device. A device without a reply is
		/// skipped and hides nothing.
		/// </summary>
		private void SetControlValueStrings(string sourceToken, List<string> controlID)
		{
			foreach (string cid in controlID)
			{
				IDynControl iDynControl = GetSlave(cid);
				if (iDynControl is DynComboBox)
				{
					SetValueMap(iDynControl, sourceToken, cid);
				}
			}

			HashSet<string> controlIDsToHide = new HashSet<string>();
			foreach (Device device in Devices)
			{
				string vst = GetVideoSourcesToken(device, sourceToken);
				if (vst.Length == 0) continue;
				XmlNode xmlNode = GetXmlNodeImagingSettings(device);
				if (xmlNode == null) continue;

				foreach (string cid in controlID)
				{
					string parentNodeName = GetParentNodeName(cid);
					// General settings sit directly under ImagingSettings, so their path has no
					// prefix. A Brightness control is looked up by its name alone, while a MinGain
					// control is looked up under "Exposure/".
					if (parentNodeName == "ImagingSettings") { parentNodeName = ""; }
					if (parentNodeName.Length > 0) { parentNodeName += "/"; }

					XmlNode node = null;
					// The window edges are attributes of one Window node, not elements of their
					// own. A missing node hides the edge, but a present node without that
					// attribute leaves the control visible and without a value.
					if (cid == CIDs.Exposure_Window_top || cid == CIDs.Exposure_Window_left || cid == CIDs.Exposure_Window_right || cid == CIDs.Exposure_Window_bottom)
					{
						node = OnvifTools.GetNode(xmlNode.ChildNodes, parentNodeName + CIDs.Exposure_Window);
						if (node != null)
						{
							string name = cid.Substring(7); // cid=Window_left name=left
							XmlNode n = node.Attributes.GetNamedItem(name);
							if (n != null)
							{
								GetSlave(cid).AddValue(null, n.InnerText);
							}
						}
						else
						{
							controlIDsToHide.Add(cid);
						}
					}
					else
					{
						node = OnvifTools.GetNode(xmlNode.ChildNodes, parentNodeName + ControlManagerTools.GetName(cid));
						if (node != null)
						{
							GetSlave(cid).AddValue(null, node.InnerText);
						}
						else
						{
							controlIDsToHide.Add(cid);
						}
					}
				}
			}
			foreach (string cid in controlID)
			{
				m_onvifBaseControl.IControlManager.GetSlave(cid).Visible = !controlIDsToHide.Contains(cid);
			}
		}

		/// <summary>
		/// Clears the shown errors and the live video, and empties the collected texts so that old
		/// errors do not show again after the next failure.
		/// </summary>
		public override void Reset()
		{
			ResetErrorMessageInAllGroups();
			m_liveVideoConnector.Reset();
			m_errorMessage.Clear();
		}

		// ****************************************
		// Public methods from IIndexControl
		// ****************************************
		public override void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs)
		{
			// Changes are ignored while locked or during the initial load, so values that are
			// still arriving do not start another request.
			if (m_indexControlLocked || iDynControl == null) return;
			if (m_init) return;

			// Stays locked until SetReceivedValues applies the new source's values.
			m_indexControlLocked = true;

			LoadSelectedImagingSettings();
			GetStreamUri();
		}

		// ****************************************
		// Public methods from IValueChanged
		// ****************************************
		public override void OnValueChanged(IDynControl iDynControl, string key = null)
		{
			if (iDynControl == null) return;
			// A mode change can enable or disable its dependent controls, so the enable states are
			// recomputed on every value change.
			EnableDisableControls();
			m_onvifBaseControl.SetValueChanged(true);
		}

		// ****************************************
		// Private helpers
		// ****************************************

		private string GetSelectedVideoSourceToken()
		{
			// Turns the index string shown in the VideoSource control back into a token. An
			// unknown or empty value gives "".
			string token = "";
			if (m_indexControlMap.TryGetValue(GetSlave(CIDs.VideoSource).ValueString, out token))
			{
				return token;
			}
			return "";
		}

		private string GetLastSelectedVideoSourceToken()
		{
			string token = "";
			if (m_indexControlMap.TryGetValue(GetSlave(CIDs.VideoSource).ValueString, out token))
			{
				return token;
			}
			return "";
		}

		/// <summary>
		/// Returns sourceToken when the device lists it, otherwise "". Callers use the empty result
		/// to skip devices that lack the selected source.
		/// </summary>
		string GetVideoSourcesToken(IDevice device, string sourceToken)
		{
			List<string> tokens = null;
			if (!m_videoSourcesByDevice.TryGetValue(device, out tokens)) return "";
			foreach (string vsToken in tokens)
			{
				if (vsToken == sourceToken) return vsToken;
			}
			return "";
		}

		/// <summary>
		/// Leaves out VideoSource and LiveVideo, which are not imaging values, so the fill, save
		/// and enable loops only touch setting controls.
		/// </summary>
		private List<string> GetSlaveControlIDs()
		{
			List<string> controlID = new List<string>();
			foreach (IDynControl slave in GetSlaves())
			{
				string cid = ControlManagerTools.GetTarget(slave.Info.ID);
				if (cid == CIDs.VideoSource || cid == CIDs.LiveVideo) continue;
				controlID.Add(cid);
			}
			return controlID;
		}

		/// <summary>
		/// Returns the ImagingSettings element of the GetImagingSettings reply that the device
		/// already holds, or null when it has none.
		/// </summary>
		private XmlNode GetXmlNodeImagingSettings(IDevice device)
		{
			XmlNode machnode = device.OnvifDeviceClass.GetServiceOperationNode("Imaging/GetImagingSettings", false, true);
			if (machnode == null) return null;
			return OnvifTools.GetNode(machnode.ChildNodes, "ImagingSettings");
		}

		/// <summary>
		/// Each device that has options for the token adds its range to the containers. A device is
		/// skipped (the continue applies to the device loop) when it lacks options or that group.
		/// Control IDs not listed here, such as the modes and window edges, leave both containers
		/// empty, and SetMinMax then sets no attribute.
		/// </summary>
		private void GetMinMax(string sourceToken, string settingsID, DecimalValueContainer min, DecimalValueContainer max)
		{
			min.Reset();
			max.Reset();
			foreach (Device device in Devices)
			{
				string vst = GetVideoSourcesToken(device, sourceToken);
				if (vst.Length == 0) continue;
				Options mo = m_optionsCollection.Get(device, vst);
				if (mo != null)
				{
					switch (settingsID)
					{
						case CIDs.Brightness:
							if (mo.Brightness == null) continue;
							min.Value = mo.Brightness.Minimum;
							max.Value = mo.Brightness.Maximum;
							break;
						case CIDs.ColorSaturation:
							if (mo.ColorSaturation == null) continue;
							min.Value = mo.ColorSaturation.Minimum;
							max.Value = mo.ColorSaturation.Maximum;
							break;
						case CIDs.Contrast:
							if (mo.Contrast == null) continue;
							min.Value = mo.Contrast.Minimum;
							max.Value = mo.Contrast.Maximum;
							break;
						case CIDs.Sharpness:
							if (mo.Sharpness == null) continue;
							min.Value = mo.Sharpness.Minimum;
							max.Value = mo.Sharpness.Maximum;
							break;
						case CIDs.Exposure_MinExposureTime:
							if (mo.Exposure == null || mo.Exposure.MinExposureTime == null) continue;
							min.Value = mo.Exposure.MinExposureTime.Minimum;
							max.Value = mo.Exposure.MinExposureTime.Maximum;
							break;
						case CIDs.Exposure_MaxExposureTime:
							if (mo.Exposure == null || mo.Exposure.MaxExposureTime == null) continue;
							min.Value = mo.Exposure.MaxExposureTime.Minimum;
							max.Value = mo.Exposure.MaxExposureTime.Maximum;
							break;
						case CIDs.Exposure_MinGain:
							if (mo.Exposure == null || mo.Exposure.MinGain == null) continue;
							min.Value = mo.Exposure.MinGain.Minimum;
							max.Value = mo.Exposure.MinGain.Maximum;
							break;
						case CIDs.Exposure_MaxGain:
							if (mo.Exposure == null || mo.Exposure.MaxGain == null) continue;
							min.Value = mo.Exposure.MaxGain.Minimum;
							max.Value = mo.Exposure.MaxGain.Maximum;
							break;
						case CIDs.Exposure_MinIris:
							if (mo.Exposure == null || mo.Exposure.MinIris == null) continue;
							min.Value = mo.Exposure.MinIris.Minimum;
							max.Value = mo.Exposure.MinIris.Maximum;
							break;
						case CIDs.Exposure_MaxIris:
							if (mo.Exposure == null || mo.Exposure.MaxIris == null) continue;
							min.Value = mo.Exposure.MaxIris.Minimum;
							max.Value = mo.Exposure.MaxIris.Maximum;
							break;
						case CIDs.Exposure_ExposureTime:
							if (mo.Exposure == null || mo.Exposure.ExposureTime == null) continue;
							min.Value = mo.Exposure.ExposureTime.Minimum;
							max.Value = mo.Exposure.ExposureTime.Maximum;
							break;
						case CIDs.Exposure_Gain:
							if (mo.Exposure == null || mo.Exposure.Gain == null) continue;
							min.Value = mo.Exposure.Gain.Minimum;
							max.Value = mo.Exposure.Gain.Maximum;
							break;
						case CIDs.Exposure_Iris:
							if (mo.Exposure == null || mo.Exposure.Iris == null) continue;
							min.Value = mo.Exposure.Iris.Minimum;
							max.Value = mo.Exposure.Iris.Maximum;
							break;
						case CIDs.Focus_DefaultSpeed:
							if (mo.Focus == null || mo.Focus.DefaultSpeed == null) continue;
							min.Value = mo.Focus.DefaultSpeed.Minimum;
							max.Value = mo.Focus.DefaultSpeed.Maximum;
							break;
						case CIDs.Focus_NearLimit:
							if (mo.Focus == null || mo.Focus.NearLimit == null) continue;
							min.Value = mo.Focus.NearLimit.Minimum;
							max.Value = mo.Focus.NearLimit.Maximum;
							break;
						case CIDs.Focus_FarLimit:
							if (mo.Focus == null || mo.Focus.FarLimit == null) continue;
							min.Value = mo.Focus.FarLimit.Minimum;
							max.Value = mo.Focus.FarLimit.Maximum;
							break;
						case CIDs.WB_CrGain:
							if (mo.WhiteBalance == null || mo.WhiteBalance.YrGain == null) continue;
							min.Value = mo.WhiteBalance.YrGain.Minimum;
							max.Value = mo.WhiteBalance.YrGain.Maximum;
							break;
						case CIDs.WB_CbGain:
							if (mo.WhiteBalance == null || mo.WhiteBalance.YbGain == null) continue;
							min.Value = mo.WhiteBalance.YbGain.Minimum;
							max.Value = mo.WhiteBalance.YbGain.Maximum;
							break;
						case CIDs.BC_Level:
							if (mo.BacklightCompensation == null || mo.BacklightCompensation.Level == null) continue;
							min.Value = mo.BacklightCompensation.Level.Minimum;
							max.Value = mo.BacklightCompensation.Level.Maximum;
							break;
						case CIDs.WDR_Level:
							if (mo.WideDynamicRange == null || mo.WideDynamicRange.Level == null) continue;
							min.Value = mo.WideDynamicRange.Level.Minimum;
							max.Value = mo.WideDynamicRange.Level.Maximum;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Adds every device's choices for the control into one creator. With one device offering
		/// AUTO,MANUAL and another offering AUTO, both lists are added, and Create receives the
		/// device count.
		/// </summary>
		private ValueMapCreator GetValueMap(string sourceToken, string settingsID)
		{
			ValueMapCreator vmc = new ValueMapCreator();

			foreach (Device device in Devices)
			{
				string vst = GetVideoSourcesToken(device, sourceToken);
				if (vst.Length == 0) continue;
				Options mo = m_optionsCollection.Get(device, vst);
				if (mo != null)
				{
					switch (settingsID)
					{
						case CIDs.BC_Mode:
							if (mo.BacklightCompensation != null && mo.BacklightCompensation.Mode != null)
							{
								foreach (string st in mo.BacklightCompensation.Mode)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.Exposure_Mode:
							if (mo.Exposure != null && mo.Exposure.Mode != null)
							{
								foreach (string st in mo.Exposure.Mode)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.WDR_Mode:
							if (mo.WideDynamicRange != null && mo.WideDynamicRange.Mode != null)
							{
								foreach (string st in mo.WideDynamicRange.Mode)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.WB_Mode:
							if (mo.WhiteBalance != null && mo.WhiteBalance.Mode != null)
							{
								foreach (string st in mo.WhiteBalance.Mode)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.IrCutFilter:
							if (mo.IrCutFilterModes != null)
							{
								foreach (string st in mo.IrCutFilterModes)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.Exposure_Priority:
							if (mo.Exposure != null && mo.Exposure.Priority != null)
							{
								foreach (string st in mo.Exposure.Priority)
								{
									vmc.Add(st);
								}
							}
							break;
						case CIDs.Focus_AutoFocusMode:
							if (mo.Focus != null && mo.Focus.AutoFocusModes != null)
							{
								foreach (string st in mo.Focus.AutoFocusModes)
								{
									vmc.Add(st);
								}
							}
							break;
					}
				}
			}
			return vmc;
		}
		/// <summary>
		/// Joins the single-valued edges as "name=value" pairs separated by "|". With bottom 10,
		/// top holding different values across devices, right 5 and left 0, the result is
		/// "bottom=10|right=5|left=0".
		/// </summary>
		private string GetExposureWindowAttributes()
		{
			string resultString = "";

			IDynControl iDynControl = GetSlave(CIDs.Exposure_Window_bottom);
			if (!iDynControl.MultipleValue)
			{
				resultString = "bottom=" + iDynControl.ValueString;
			}

			iDynControl = GetSlave(CIDs.Exposure_Window_top);
			if (!iDynControl.MultipleValue)
			{
				if (resultString.Length > 0)
				{
					resultString = resultString + "|";
				}
				resultString = resultString + "top=" + iDynControl.ValueString;
			}

			iDynControl = GetSlave(CIDs.Exposure_Window_right);
			if (iDynControl != null && !iDynControl.MultipleValue)
			{
				if (resultString.Length > 0)
				{
					resultString = resultString + "|";
				}
				resultString = resultString + "right=" + iDynControl.ValueString;
			}

			iDynControl = GetSlave(CIDs.Exposure_Window_left);
			if (iDynControl != null && !iDynControl.MultipleValue)
			{
				if (resultString.Length > 0)
				{
					resultString = resultString + "|";
				}
				resultString = resultString + "left=" + iDynControl.ValueString;
			}

			return resultString;
		}

		private void GetStreamUri()
		{
			// The connector's device decides the path. If it is not the first selected device, the
			// plain stream URL is requested. Otherwise the URI is requested for the selected video
			// source, and nothing happens when no source is selected.
			IDevice device = m_liveVideoConnector.Device;
			if (device == null) return;

			if (Devices.Count() > 0)
			{
				if (Devices.First() != device)
				{
					m_liveVideoConnector.GetStreamUrl();
					return;
				}
			}

			string selectedVideoSourceToken = GetSelectedVideoSourceToken();

			if (!string.IsNullOrEmpty(selectedVideoSourceToken))
			{
				m_liveVideoConnector.GetStreamUriByVideoSourceSourceToken(selectedVideoSourceToken);
			}
		}
		/// <summary>
		/// Gives the ImagingSettings child element that holds each control. The four window edge
		/// IDs are not listed and get "", so SaveValues passes Exposure_Window instead. An unlisted
		/// ID returns "".
		/// </summary>
		private string GetParentNodeName(string cid)
		{
			switch (cid)
			{
				case CIDs.Brightness:
				case CIDs.ColorSaturation:
				case CIDs.Contrast:
				case CIDs.IrCutFilter:
				case CIDs.Sharpness:
					return "ImagingSettings";
				case CIDs.BC_Level:
				case CIDs.BC_Mode:
					return "BacklightCompensation";
				case CIDs.Exposure_MinExposureTime:
				case CIDs.Exposure_MaxExposureTime:
				case CIDs.Exposure_Priority:
				case CIDs.Exposure_MinGain:
				case CIDs.Exposure_MinIris:
				case CIDs.Exposure_MaxGain:
				case CIDs.Exposure_MaxIris:
				case CIDs.Exposure_Mode:
				case CIDs.Exposure_Window:
				case CIDs.Exposure_ExposureTime:
				case CIDs.Exposure_Gain:
				case CIDs.Exposure_Iris:
					return "Exposure";
				case CIDs.Focus_FarLimit:
				case CIDs.Focus_NearLimit:
				case CIDs.Focus_DefaultSpeed:
				case CIDs.Focus_AutoFocusMode:
					return "Focus";
				case CIDs.WDR_Mode:
				case CIDs.WDR_Level:
					return "WideDynamicRange";
				case CIDs.WB_Mode:
				case CIDs.WB_CrGain:
				case CIDs.WB_CbGain:
					return "WhiteBalance";
			}
			return "";
		}

		/// <summary>
		/// An attribute is set only when its container got at least one value and is not flagged as
		/// multiple, for example when the device ranges differ. Values are written with the
		/// invariant culture, so 0.5 becomes "0.5".
		/// </summary>
		private void SetMinMax(string cid, string sourceToken)
		{
			DecimalValueContainer min = new DecimalValueContainer();
			DecimalValueContainer max = new DecimalValueContainer();
			GetMinMax(sourceToken, cid, min, max);
			if (!min.MultipleValue && min.ValueCount > 0)
			{
				GetSlave(cid).SetAttribute("minval", min.Value.ToString(CultureInfo.InvariantCulture));
			}
			if (!max.MultipleValue && max.ValueCount > 0)
			{
				GetSlave(cid).SetAttribute("maxval", max.Value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Create gets the number of selected devices along with the merged choices.
		/// </summary>
		private void SetValueMap(IDynControl iDynControl, string sourceToken, string settingsID)
		{
			ValueMapCreator vmc = GetValueMap(sourceToken, settingsID);
			if (vmc != null)
			{
				(iDynControl as DynComboBox).SetValueMap(vmc.Create(Devices.Count()));
			}
		}

		/// <summary>
		/// Compares case-insensitively, so "Manual" and "ON" enable the dependent controls while
		/// "AUTO" or any other value disables them.
		/// </summary>
		private bool EnableControls(string cid)
		{
			IDynControl iDynControl = GetSlave(cid);
			string valueString = iDynControl.ValueString.ToLower();
			if (valueString == "on" || valueString == "manual")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gathers the video source tokens of every device and returns only those that every
		/// selected device reports. With three devices, a token counted 3 times is kept and one
		/// counted 2 times is dropped. A token that a single device lists twice is counted once
		/// for that device.
		/// </summary>
		void CreateVideoSourcesList(List<string> tokens)
		{
			// Rebuilt on each load and keyed by device. The per-device lists are used by
			// GetVideoSourcesToken and LoadSelectedImagingSettings to tell whether a device has
			// the selected source.
			m_videoSourcesByDevice.Clear();
			Dictionary<string, int> st2nr = new Dictionary<string, int>();
			foreach (OnvifDevice device in Devices)
			{
				List<string> tokensByDevice = new List<string>();
				foreach (string st in device.MediaProfiles.GetVideoSourceSourceToken())
				{
					// Skipping duplicates here keeps st2nr a count of devices, not of listings.
					if (tokensByDevice.Contains(st)) continue;
					tokensByDevice.Add(st);
					int nr = 0;
					if (!st2nr.TryGetValue(st, out nr))
					{
						st2nr.Add(st, 1);
					}
					else
					{
						st2nr[st] = nr = nr + 1;
					}
				}
				if (!m_videoSourcesByDevice.ContainsKey(device))
				{
					m_videoSourcesByDevice.Add(device, tokensByDevice);
				}

			}
			// The order of the result follows the order in which the dictionary enumerates its
			// keys, and that order becomes the index numbering in LoadValues.
			foreach (KeyValuePair<string, int> kvp in st2nr)
			{
				if (kvp.Value == Devices.Count())
				{
					tokens.Add(kvp.Key);
				}
			}
		}

		private void EnableDisableControls()
		{
			// First clears every always-disabled flag, then lets DisableUselessSlaveControls act,
			// then disables the dependents of each mode that is not on or manual. Because of this
			// order, the mode rules are applied last and take precedence over the first step.
			string[] cids = GetSlaveControlIDs().ToArray();
			SetSlaveControlsAlwaysDisabled(cids, false, false);
			DisableUselessSlaveControls(cids);

			bool enabled = false;

			string[] modeIDs = new string[]
			{
				CIDs.BC_Mode,
				CIDs.Exposure_Mode,
				CIDs.Focus_AutoFocusMode,
				CIDs.WDR_Mode,
				CIDs.WB_Mode
			};

			foreach (string modeID in modeIDs)
			{
				IDynControl iDynControl = GetSlave(modeID);
				// A dummy control means the page has no such mode control, so its dependents keep
				// the state set by the earlier steps.
				if (!(iDynControl is DummyDynControl))
				{
					string[] cidsV = null;
					switch (modeID)
					{
						case CIDs.BC_Mode:
							enabled = EnableControls(modeID);
							// For BC_Mode this yields only BC.Level. For Exposure_Mode it yields
							// all exposure controls except E.Mode itself.
							cidsV = CopyArray(CIDs.ModeBCControlIDs);
							break;
						case CIDs.Exposure_Mode:
							enabled = EnableControls(modeID);
							cidsV = CopyArray(CIDs.ModeExposureControlIDs);
							break;
						case CIDs.Focus_AutoFocusMode:
							enabled = EnableControls(modeID);
							cidsV = CopyArray(CIDs.ModeFocusControlIDs);
							break;
						case CIDs.WDR_Mode:
							enabled = EnableControls(modeID);
							cidsV = CopyArray(CIDs.ModeWDRControlIDs);
							break;
						case CIDs.WB_Mode:
							enabled = EnableControls(modeID);
							cidsV = CopyArray(CIDs.ModeWBControlIDs);
							break;
					}
					if (cidsV != null)
					{
						foreach (string cid in cidsV)
						{
							IDynControl iDynControl2 = GetSlave(cid);
							iDynControl2.AlwaysDisabled = !enabled;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds an array one element shorter and copies from source offset 1, so a group array
		/// loses its first entry, the mode control. An input of length one gives an empty array.
		/// </summary>
		string[] CopyArray(string[] arr)
		{
			string[] cids = new string[arr.Length - 1];
			ConvertArray.Copy(ref cids, 0, arr.Length - 1, arr, 1);
			return cids;
		}
	
		/// <summary>
		/// On success, pending options are parsed and all values are applied. On failure, the texts
		/// that RWError collected are shown in every group.
		/// </summary>
		public override bool OnValuesReceived(bool successful)
		{
			if (successful)
			{
				SetImagingOptions();
				return true;
			}
			else
			{
				SetErrorMessageInAllGroups(m_errorMessage);
				return false;
			}
		}

		/// <summary>
		/// Only a successful save reaches the base handling. A failed save shows the collected
		/// error texts instead.
		/// </summary>
		public override void OnValuesSaved(bool successful)
		{
			if (successful)
			{
				base.OnValuesSaved(successful);
			}
			else
			{
				SetErrorMessageInAllGroups(m_errorMessage);
				return;
			}
		}

		/// <summary>
		/// Only texts that are not empty are kept, and a text reported several times is kept once.
		/// Returning false is passed on to the caller for every error.
		/// </summary>
		public override bool RWError(string id, ValueOptions vo)
		{
			if (string.IsNullOrEmpty(vo.ErrorMessage) == false)
			{
				m_errorMessage.Add(vo.ErrorMessage);
			}
			return false;
		}
	}
}
