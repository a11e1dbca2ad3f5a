/*
 * Presents and edits ONVIF on-screen display (OSD) settings for the selected devices, using the
 * Media or Media2 service chosen by SetServiceVersionMedia. LoadValues requests video source
 * configurations and OSDs, and OnValuesReceived parses them into m_videoSourceConfigurations and
 * m_osdCollection and fills a two-level tree (configuration, then OSD) through m_treeMap.
 * Selecting a configuration fetches any missing GetOSDOptions; a second OnValuesReceived pass then
 * builds the editing controls for the selected OSD from those options. SaveValues, AddOSD and
 * RemoveOSD turn the OSD model plus changed control values into SetOSD, CreateOSD or DeleteOSD
 * requests. Finished create/delete writes trigger a full reload through m_reloadTimer, and
 * m_valuesReceivedStageEn tells OnValuesReceived which response set has arrived.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Britetec;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class OnvifSettingsMediaOSD : OnvifSettings
	{
		// ID to identify ONVIF related AdvSettingsCategories, DynGroups and DynControls
		public static string SettingsID
		{
			get { return "media.osd"; }
		}

		// called on value change of a dyn control
		public override void OnValueChanged(IDynControl iDynControl, string key = null /* may be null */)
		{
			// A null control is ignored. When no key is passed, the key is derived from the
			// control's own ID, so callers may pass only the control.
			if (iDynControl == null)
				return;

			if (String.IsNullOrEmpty(key))
				key = ControlManagerTools.GetTarget(iDynControl.Info.ID);

			CmTarget target = ControlManagerTools.Parse(key);
			switch (target.Name)
			{
				// The tree selection itself is not an edit, so its changed flag is cleared before
				// anything else. If the page has unsaved edits and the user chooses to save them,
				// the selection change is not processed here.
				case CIDs.VideoSources:
					iDynControl.IsValueChanged = false;
					if (ShallSaveValues())
						return;

					// The level-0 object is captured before and after updating the selection. The
					// live video is reset and a new stream URI requested only when the selected
					// configuration actually changed, not when only a different OSD under the same
					// configuration was picked.
					VideoSourceConfigurations lastSelectedNodeLO = m_treeMap.GetLastSelectedNodeL0Object;
					m_treeMap.UpdateLastSelectedNodes(iDynControl);
					CheckInitSelectedOSD();
					VideoSourceConfigurations selectedNodeLO = m_treeMap.GetLastSelectedNodeL0Object;

					if (lastSelectedNodeLO != selectedNodeLO)
					{
						m_liveVideoConnector.Reset();
						GetStreamUri();
					}
					break;

				// Besides recording the edit, a position type change shows or hides the X/Y
				// spinboxes, which only apply to the Custom position.
				case CIDs.PositionType:
					SetControlChanged(iDynControl, key);
					CheckEnablePositionControls();
					break;

				case CIDs.AddOSD:
					AddOSD();
					break;

				case CIDs.RemoveOSD:
					RemoveOSD();
					break;

				// Every other OSD control is an ordinary edit: the page is marked dirty and the
				// new value is recorded under its key.
				default:
					SetControlChanged(iDynControl, key);
					break;
			}
		}

		/// <summary>
		/// Marks the whole page as having unsaved changes and records the control's current string
		/// value in the factory. The XML builders later read that value back through
		/// control.Changed and control.NewValue.
		/// </summary>
		private void SetControlChanged(IDynControl iDynControl, String key)
		{
			m_onvifBaseControl.SetValueChanged(true);
			m_dynGenControlFactory.SetControlChanged(iDynControl.ValueString, key);
		}

		private string tr(string text)
		{
			return Britetec.Translator.Translate("OnvifSettingsMediaOSD", text);
		}

		/// <summary>
		/// Which response set the next successful OnValuesReceived belongs to: Basic for
		/// configurations and OSDs, OSDOptions for the options requested by CheckInitSelectedOSD,
		/// None when nothing further is expected.
		/// </summary>
		private ValuesReceivedStageEn m_valuesReceivedStageEn = ValuesReceivedStageEn.Basic;
		/// <summary>
		/// Error texts reported through RWError. Being a set, the same message from several devices
		/// is shown once.
		/// </summary>
		private HashSet<string> m_errorMessage = new HashSet<string>();
		private List<VideoSourceConfigurations> m_videoSourceConfigurations = new List<VideoSourceConfigurations>();
		private OSDCollection m_osdCollection = new OSDCollection();
		private DynGenControlFactory<DynGenControl> m_dynGenControlFactory;
		/// <summary>
		/// Level 0 of the tree holds VideoSourceConfigurations, level 1 holds OSD objects; the last
		/// selected node of each level drives loading, saving and the buttons.
		/// </summary>
		private GTreeMap<VideoSourceConfigurations, OSD> m_treeMap = new GTreeMap<VideoSourceConfigurations, OSD>();
		private System.Timers.Timer m_reloadTimer;
		private Dictionary<string, string> m_addOsdTypes = new Dictionary<string, string>();
		/// <summary>
		/// Counts outstanding CreateOSD/DeleteOSD writes; -1 means no add or remove is in progress.
		/// ValueWritten decrements it and starts the reload timer when it reaches zero.
		/// </summary>
		private int m_addRemoveOsdRunning = -1;

		public OnvifSettingsMediaOSD(OnvifBaseControl parent)
			: base(parent)
		{
			m_dynGenControlFactory = new DynGenControlFactory<DynGenControl>(this, "ValmapDynGenControls", "cm:../../MEDIA_OSD_GRP/ONVIF:", "TableDynGenControls");

			// Keys are the translated labels shown in the add dialog and values are the type
			// constants, so the dialog's selected text maps back to a type through this
			// dictionary.
			m_addOsdTypes.Add(tr("Text"), AddOSDTypes.Text);
			m_addOsdTypes.Add(tr("Date"), AddOSDTypes.Date);
			m_addOsdTypes.Add(tr("Time"), AddOSDTypes.Time);
			m_addOsdTypes.Add(tr("Date and time"), AddOSDTypes.DateAndTime);
			m_addOsdTypes.Add(tr("Image"), AddOSDTypes.Image);

			// The reload runs 2000 ms after a create/delete completes. Its Elapsed handler is
			// marshalled through DeviceManager.SynchronizingObject.
			m_reloadTimer = new System.Timers.Timer();
			m_reloadTimer.Interval = 2000;
			m_reloadTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
			m_reloadTimer.Elapsed += new ElapsedEventHandler(ReloadTimerEventProcessor);

			m_liveVideoConnector = new LiveVideoConnector(this, CIDs.LiveVideo);
		}

		public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
		{
			return new OnvifSettingsMediaOSD(parent);
		}

		/// <summary>
		/// Returns the page to its unloaded state: error texts, parsed model, tree and live video
		/// are cleared, the next response is treated as Basic again, and any add/remove counter is
		/// dropped.
		/// </summary>
		public override void Reset()
		{
			ResetErrorMessageInAllGroups();

			m_serviceVersionMedia = ServiceEn.None;
			m_valuesReceivedStageEn = ValuesReceivedStageEn.Basic;
			m_errorMessage.Clear();
			m_videoSourceConfigurations.Clear();
			m_osdCollection.Clear();
			m_treeMap.Clear();

			m_liveVideoConnector.Reset();
			m_addRemoveOsdRunning = -1;
		}

		public override void LoadValues()
		{
			// Each early exit still sends the value-received event so the surrounding control is
			// not left waiting, and shows the reason in all groups instead of the settings.
			if (Devices.Count() == 0)
			{
				m_onvifBaseControl.IDynControl.SendEventValueReceived();
				SetMessageInAllGroups(tr("No devices selected."));
				return;
			}

			string errorMessage = "";
			if (!SetServiceVersionMedia(ref errorMessage))
			{
				m_onvifBaseControl.IDynControl.SendEventValueReceived();
				SetMessageInAllGroups(errorMessage);
				return;
			}

			// The capability key combines the chosen service with ".OSD"; an empty result means
			// OSD is treated as unsupported for the selected devices.
			if (OnvifServiceCapabilities.Get(
				    m_serviceVersionMedia.ToString() + ".OSD", Devices) == "")
			{
				m_onvifBaseControl.IDynControl.SendEventValueReceived();
				SetMessageInAllGroups(tr("OSD not supported by device."));
				return;
			}

			// Both requests go out together. Their parsed responses arrive in one OnValuesReceived
			// call with the stage still Basic.
			List<string> IDs = new List<string>();
			switch (m_serviceVersionMedia)
			{
				case ServiceEn.Media:
					IDs.Add("onvif:/Media/GetVideoSourceConfigurations");
					IDs.Add("onvif:/Media/GetOSDs");
					break;
				case ServiceEn.Media2:
					IDs.Add("onvif:/Media2/GetVideoSourceConfigurations");
					IDs.Add("onvif:/Media2/GetOSDs");
					break;
			}
			m_onvifBaseControl.LoadValues(IDs);
		}

		public override void SaveValues()
		{
			// Only the OSD selected in the tree is saved; with no OSD selected there is nothing to
			// send.
			OSD osd = m_treeMap.GetLastSelectedNodeL1Object;
			if (osd == null)
				return;

			// create only single SOAP message for all selected devices
			List<DeviceValueRequest> soapRequest = new List<DeviceValueRequest>();
			// One SetOSD request carries the XML for the selected OSD, with edited control values
			// merged over the values loaded from the device.
			soapRequest.Add(new DeviceValueRequest(
				m_serviceVersionMedia == ServiceEn.Media
					? "onvif:/Media/SetOSD"
					: "onvif:/Media2/SetOSD",
				CreateXmlNodeOSD(osd, OnvifServiceCollection.GetPrefix(m_serviceVersionMedia))));
			m_onvifBaseControl.SaveValues(soapRequest);
		}

		/// <summary>
		/// Builds the OSD element carrying its token as an attribute. The children follow a fixed
		/// order: configuration token, type, position, text string, image. A section whose model
		/// part is null contributes an empty string and is left out.
		/// </summary>
		private string CreateXmlNodeOSD(OSD osd, string namespaceXML)
		{
			return OnvifRules.CreateXmlNode(namespaceXML + ":OSD", String.Format("token='{0}'", osd.Token),
				       OnvifRules.CreateXmlNode("tt:VideoSourceConfigurationToken",
					       osd.VideoSourceConfigurationToken) +
				       OnvifRules.CreateXmlNode("tt:Type", osd.Type) +
				       CreateXmlNodePosition(osd, "tt") +
				       CreateXmlNodeTextString(osd, "tt") +
				       CreateXmlNodeImage(osd, "tt"));
		}

		/// <summary>
		/// Each value comes from its control when that control is marked changed, otherwise from
		/// the loaded OSD. Pos is written only for the Custom type. If the X or Y control is absent
		/// in that case the whole Position element is left out.
		/// </summary>
		private string CreateXmlNodePosition(OSD osd, string namespaceXML)
		{
			if (osd.Position == null)
				return "";

			string position = "";

			DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.PositionType);
			if (control != null)
			{
				if (control.Changed)
					position = control.NewValue;
				else
					position = osd.Position.Type;
			}
			else
			{
				position = osd.Position.Type;
			}

			// Example: type changed to Custom, X changed to 0.5, Y unchanged at -0.8, giving a
			// Position with Type Custom and Pos x='0.5' y='-0.8'.
			string pos = null;
			if (position == OSDPosition.Types.Custom)
			{
				control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.PositionX);
				if (control == null)
				{
					return "";
				}

				string x;
				if (control.Changed)
					x = control.NewValue;
				else
					x = osd.Position.Pos.X;

				control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.PositionY);
				if (control == null)
				{
					return "";
				}

				string y;
				if (control.Changed)
					y = control.NewValue;
				else
					y = osd.Position.Pos.Y;

				pos = OnvifRules.CreateXmlNode(namespaceXML + ":Pos",
					String.Format("x='{0}' y='{1}'", x, y), "");
			}

			return OnvifRules.CreateXmlNode(namespaceXML + ":Position",
				OnvifRules.CreateXmlNode(namespaceXML + ":Type", position) + (pos != null ? pos : ""));
		}

		/// <summary>
		/// Sub-elements are included only where they apply to the loaded text string: date format
		/// for Date and DateAndTime, time format for Time and DateAndTime, and the others only when
		/// present in the loaded data. The Type element always uses the loaded type.
		/// </summary>
		private string CreateXmlNodeTextString(OSD osd, string namespaceXML)
		{
			if (osd.TextString == null)
				return "";

			string dateFormat = null;
			string timeFormat = null;
			string fontSize = null;
			string fontColor = null;
			string backgroundColor = null;
			string plainText = null;

			// DateFormat is only applicable to OSD of Type: Date or DateAndTime
			if (osd.TextString.Type == OSDTextString.Types.Date ||
			    osd.TextString.Type == OSDTextString.Types.DateAndTime)
			{
				string value = "";
				DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.DateFormat);
				if (control != null)
				{
					if (control.Changed)
						value = control.NewValue;
					else
						value = osd.TextString.DateFormat;
				}
				else
				{
					value = osd.TextString.DateFormat;
				}

				dateFormat = OnvifRules.CreateXmlNode(namespaceXML + ":DateFormat", value);
			}

			// TimeFormat is only applicable to OSD of Type: Time or DateAndTime
			if (osd.TextString.Type == OSDTextString.Types.Time ||
			    osd.TextString.Type == OSDTextString.Types.DateAndTime)
			{
				string value = "";
				DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.TimeFormat);
				if (control != null)
				{
					if (control.Changed)
						value = control.NewValue;
					else
						value = osd.TextString.TimeFormat;
				}
				else
				{
					value = osd.TextString.TimeFormat;
				}

				timeFormat = OnvifRules.CreateXmlNode(namespaceXML + ":TimeFormat", value);
			}

			// FontSize is only applicable to OSD of Type: Text
			if (!String.IsNullOrEmpty(osd.TextString.FontSize))
			{
				string value = "";
				DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.FontSize);
				if (control != null)
				{
					if (control.Changed)
						value = control.NewValue;
					else
						value = osd.TextString.FontSize;
				}
				else
				{
					value = osd.TextString.FontSize;
				}

				fontSize = OnvifRules.CreateXmlNode(namespaceXML + ":FontSize", value);
			}

			// FontColor
			if (osd.TextString.FontColor != null)
			{
				fontColor = CreateXmlNodeTextStringColor(osd, namespaceXML, true);
			}

			// BackgroundColor
			if (osd.TextString.BackgroundColor != null)
			{
				backgroundColor = CreateXmlNodeTextStringColor(osd, namespaceXML, false);
			}

			// PlainText
			if (osd.TextString.PlainText != null)
			{
				string value = "";
				DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.PlainText);
				if (control != null)
				{
					if (control.Changed)
						value = control.NewValue;
					else
						value = osd.TextString.PlainText;
				}
				else
				{
					value = osd.TextString.PlainText;
				}

				plainText = OnvifRules.CreateXmlNode(namespaceXML + ":PlainText", value);
			}

			// Parts that were not built stay null and are replaced by empty strings, so the
			// element order is fixed regardless of which parts exist.
			return OnvifRules.CreateXmlNode(namespaceXML + ":TextString",
				OnvifRules.CreateXmlNode(namespaceXML + ":Type", osd.TextString.Type) +
				(dateFormat != null ? dateFormat : "") +
				(timeFormat != null ? timeFormat : "") +
				(fontSize != null ? fontSize : "") +
				(fontColor != null ? fontColor : "") +
				(backgroundColor != null ? backgroundColor : "") +
				(plainText != null ? plainText : ""));
		}

		/// <summary>
		/// Builds FontColor or BackgroundColor, chosen by the flag. A color combobox supplies a
		/// fingerprint that is parsed into X, Y and Z. Otherwise separate X, Y and Z spinboxes are
		/// read. Missing color data or an unparsable fingerprint yields an empty string, so the
		/// element is omitted.
		/// </summary>
		private string CreateXmlNodeTextStringColor(OSD osd, string namespaceXML, bool fontColor)
		{
			OSDColor color = fontColor
				? osd.TextString.FontColor
				: osd.TextString.BackgroundColor;
			if (color == null)
				return "";

			string s = "";
			string x = null;
			string y = null;
			string z = null;

			// A combobox exists only when the options listed discrete colors; otherwise
			// CreateTextStringColorControls made the three spinboxes instead.
			DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(fontColor
				? CIDs.FontColor
				: CIDs.BackgroundColor);
			if (control != null)
			{
				string fingerprint = control.Changed ? control.NewValue : color.Color.Fingerprint;
				if (!OnvifSchemaColor.ParseFingerprint(fingerprint.Replace(',', '.'), ref x,
					    ref y, ref z)) // decimal.Parse() works correct only if decimal separator is '.'
				{
					return ""; // parse error
				}
			}
			else
			{
				control = (DynGenControl) m_dynGenControlFactory.GetControl(fontColor
					? CIDs.FontColorX
					: CIDs.BackgroundColorX);
				if (control != null)
				{
					x = control.Changed
						? control.NewValue
						: color.Color.X.ToString(CultureInfo.InvariantCulture.NumberFormat);
				}

				control = (DynGenControl) m_dynGenControlFactory.GetControl(fontColor
					? CIDs.FontColorY
					: CIDs.BackgroundColorY);
				if (control != null)
				{
					y = control.Changed
						? control.NewValue
						: color.Color.Y.ToString(CultureInfo.InvariantCulture.NumberFormat);
				}

				control = (DynGenControl) m_dynGenControlFactory.GetControl(fontColor
					? CIDs.FontColorZ
					: CIDs.BackgroundColorZ);
				if (control != null)
				{
					z = control.Changed
						? control.NewValue
						: color.Color.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
				}
			}

			// complete values with original values if needed
			if (x == null || y == null || z == null)
			{
				x = color.Color.X.ToString(CultureInfo.InvariantCulture.NumberFormat);
				y = color.Color.Y.ToString(CultureInfo.InvariantCulture.NumberFormat);
				z = color.Color.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
			}

			if (x != null && y != null && z != null)
			{
				// The Transparent attribute is written only when the loaded color had one,
				// formatted with the invariant culture.
				string transparent = color.IsTransparentSet
					? String.Format("Transparent='{0}'", color.Transparent.ToString(CultureInfo.InvariantCulture))
					: "";
				s = OnvifRules.CreateXmlNode(namespaceXML + ":" + (fontColor ? "FontColor" : "BackgroundColor"),
					transparent,
					OnvifRules.CreateXmlNode(namespaceXML + ":Color",
						String.Format("X='{0}' Y='{1}' Z='{2}' Colorspace='{3}'",
							x, y, z, color.Color.Colorspace),
						""));
			}

			return s;
		}

		/// <summary>
		/// The image path comes from the combobox when it was changed, otherwise from the loaded
		/// OSD; an OSD without an image path gets no Image element.
		/// </summary>
		private string CreateXmlNodeImage(OSD osd, string namespaceXML)
		{
			if (osd.ImagePath == null)
				return "";

			string imagePath = "";

			DynGenControl control = (DynGenControl) m_dynGenControlFactory.GetControl(CIDs.ImgPath);
			if (control != null)
			{
				if (control.Changed)
					imagePath = control.NewValue;
				else
					imagePath = osd.ImagePath;
			}
			else
			{
				imagePath = osd.ImagePath;
			}

			return OnvifRules.CreateXmlNode(namespaceXML + ":Image",
				OnvifRules.CreateXmlNode(namespaceXML + ":ImgPath", imagePath));
		}

		/// <summary>
		/// The order matters: the tree built by InitSetListVideoSources needs both parsed
		/// configurations and parsed OSDs.
		/// </summary>
		private void SetReceivedValues()
		{
			ParseGetVideoSourceConfigurations();
			ParseGetOSDs();

			InitSetListVideoSources();
		}

		/// <summary>
		/// Rebuilds the tree from scratch. A configuration is listed only if it was found on every
		/// selected device, because its token map must have one entry per device. OSD child nodes
		/// are added only when exactly one device is selected.
		/// </summary>
		private void InitSetListVideoSources()
		{
			m_treeMap.Clear();

			// One counter supplies the ordering IDs for configuration and OSD nodes alike, so the
			// tree keeps the order in which they were parsed.
			int posOrderID = 0;
			int numberOfDevices = Devices.Count();
			foreach (VideoSourceConfigurations videoSourceConfigurations in m_videoSourceConfigurations)
			{
				if (videoSourceConfigurations.TokenByDevice.Count != numberOfDevices)
					continue;

				CNode nodeVsc = m_treeMap.AddNode(null /*root*/, videoSourceConfigurations.Name,
					posOrderID.ToString(), videoSourceConfigurations);
				posOrderID++;

				// For this version show OSDs only if selected device count == 1
				if (numberOfDevices > 1)
					continue;

				foreach (KeyValuePair<IDevice, string> kv in videoSourceConfigurations.TokenByDevice)
				{
					List<OSD> OSDs = m_osdCollection.GetOSDs(kv.Key, kv.Value);

					if (OSDs == null || OSDs.Count == 0)
						continue;

					foreach (OSD osd in OSDs)
					{
						// Column 0 holds the token, column 1 a detail (plain text, date format or
						// time format), column 2 the type label. Example: a plain text OSD with
						// text "Hello" shows its token, "Hello" and the translated "Text".
						string firstCol = osd.Token;
						string secondCol = "";
						switch (osd.Type)
						{
							case OSD.Types.Text:
								if (osd.TextString == null)
									break;
								switch (osd.TextString.Type)
								{
									case OSDTextString.Types.Plain:
										firstCol = tr("Text");
										if (osd.TextString != null && !String.IsNullOrEmpty(osd.TextString.PlainText))
											secondCol = osd.TextString.PlainText;
										break;
									case OSDTextString.Types.Date:
										firstCol = tr("Date");
										if (osd.TextString != null && !String.IsNullOrEmpty(osd.TextString.DateFormat))
											secondCol = osd.TextString.DateFormat;
										break;
									case OSDTextString.Types.Time:
										firstCol = tr("Time");
										if (osd.TextString != null && !String.IsNullOrEmpty(osd.TextString.TimeFormat))
											secondCol = osd.TextString.TimeFormat;
										break;
									case OSDTextString.Types.DateAndTime:
										firstCol = tr("Date and time");
										break;
								}
								break;
							case OSD.Types.Image:
								firstCol = tr("Image");
								break;
							case OSD.Types.Extended:
								firstCol = tr("Extended");
								break;
						}

						CNode nodeOsd =
							m_treeMap.AddNode(nodeVsc, osd.Token, posOrderID.ToString(), osd);
						if (nodeOsd != null)
						{
							nodeOsd.ColText = new SortedList<int, string>();
							nodeOsd.ColText.Add(0, osd.Token);
							nodeOsd.ColText.Add(1, secondCol);
							nodeOsd.ColText.Add(2, firstCol);
						}

						posOrderID++;
					}
				}
			}

			// The nodes are handed to the tree control first. The previous selection is restored
			// only after that, so CheckInitSelectedOSD and GetStreamUri see the restored
			// selection.
			GetSlave(CIDs.VideoSources).Set("AddNodes", m_treeMap.Nodes);

			// restore last selected node
			m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.VideoSources));

			// It is required, that VideoSourceConfigurations is selected by user, to get values 
			// for OSD selection and respective OSD controls:
			CheckInitSelectedOSD();

			GetStreamUri();
		}

		/// <summary>
		/// Sends GetOSDOptions only for the devices whose options for the selected configuration
		/// are not cached yet. If any request is needed, the stage switches to OSDOptions and
		/// control building waits for the response. Otherwise the controls are built at once.
		/// </summary>
		private void CheckInitSelectedOSD()
		{
			VideoSourceConfigurations vsc = m_treeMap.GetLastSelectedNodeL0Object;
			if (vsc == null)
				return;

			Dictionary<IDevice, List<DeviceValueRequest>> soapRequests =
				new Dictionary<IDevice, List<DeviceValueRequest>>();
			foreach (KeyValuePair<IDevice, string> kv in vsc.TokenByDevice)
			{
				// check if OSD Option request is neccessary
				OSDOptions osdOptions = m_osdCollection.GetOSDOptions(kv.Key, kv.Value);
				if (osdOptions == null)
				{
					List<DeviceValueRequest> soapRequest = new List<DeviceValueRequest>();
					soapRequest.Add(new DeviceValueRequest(
						m_serviceVersionMedia == ServiceEn.Media
							? "onvif:/Media/GetOSDOptions"
							: "onvif:/Media2/GetOSDOptions",
						new OnvifDevice.OnvifOperationAttachment("ConfigurationToken", kv.Value)));

					soapRequests.Add(kv.Key, soapRequest);
				}
			}

			if (soapRequests.Count > 0)
			{
				m_valuesReceivedStageEn = ValuesReceivedStageEn.OSDOptions;
				m_onvifBaseControl.LoadValues(soapRequests);
				return;
			}

			InitSelectedOSD();
		}

		/// <summary>
		/// Drops the previous OSD's controls and rebuilds them for the selected OSD. Options from
		/// all selected devices are gathered first: list values are added to ValueMapCreator
		/// instances, and each numeric range is overwritten by every device that reports one, so
		/// the last such device wins. With no OSD selected only the buttons are updated.
		/// </summary>
		private void InitSelectedOSD()
		{
			m_dynGenControlFactory.RemoveControls();

			if (String.IsNullOrEmpty(m_treeMap.LastSelectedNodeL1ID))
			{
				CheckOSDButtons();
				return; // no OSD selected
			}

			OSD osd = m_treeMap.GetLastSelectedNodeL1Object;
			if (osd == null)
				return;

			// list controls with multiple values, assuming order of occurrence 
			ValueMapCreator positionList = new ValueMapCreator();
			Int32ValueContainer fontSizeMin = new Int32ValueContainer();
			Int32ValueContainer fontSizeMax = new Int32ValueContainer();
			ValueMapCreator dateFormatList = new ValueMapCreator();
			ValueMapCreator timeFormatList = new ValueMapCreator();
			ValueMapCreator fontColorList = new ValueMapCreator();
			DecimalValueContainer fontColorspaceRangeXMin = new DecimalValueContainer();
			DecimalValueContainer fontColorspaceRangeXMax = new DecimalValueContainer();
			DecimalValueContainer fontColorspaceRangeYMin = new DecimalValueContainer();
			DecimalValueContainer fontColorspaceRangeYMax = new DecimalValueContainer();
			DecimalValueContainer fontColorspaceRangeZMin = new DecimalValueContainer();
			DecimalValueContainer fontColorspaceRangeZMax = new DecimalValueContainer();
			Int32ValueContainer fontColorTransparentMin = new Int32ValueContainer();
			Int32ValueContainer fontColorTransparentMax = new Int32ValueContainer();
			ValueMapCreator backgroundColorList = new ValueMapCreator();
			DecimalValueContainer backgroundColorspaceRangeXMin = new DecimalValueContainer();
			DecimalValueContainer backgroundColorspaceRangeXMax = new DecimalValueContainer();
			DecimalValueContainer backgroundColorspaceRangeYMin = new DecimalValueContainer();
			DecimalValueContainer backgroundColorspaceRangeYMax = new DecimalValueContainer();
			DecimalValueContainer backgroundColorspaceRangeZMin = new DecimalValueContainer();
			DecimalValueContainer backgroundColorspaceRangeZMax = new DecimalValueContainer();
			Int32ValueContainer backgroundColorTransparentMin = new Int32ValueContainer();
			Int32ValueContainer backgroundColorTransparentMax = new Int32ValueContainer();
			ValueMapCreator imgPath = new ValueMapCreator();

			// Devices without cached options for this configuration token contribute nothing to
			// the lists or ranges.
			foreach (IDevice device in Devices)
			{
				OSDOptions osdOptions = m_osdCollection.GetOSDOptions(device, osd.VideoSourceConfigurationToken);
				if (osdOptions == null)
					continue;

				foreach (string key in osdOptions.PositionOption)
					positionList.Add(key);
				if (osdOptions.TextOption != null)
				{
					foreach (string key in osdOptions.TextOption.DateFormat)
						dateFormatList.Add(key);
					foreach (string key in osdOptions.TextOption.TimeFormat)
						timeFormatList.Add(key);
					if (osdOptions.TextOption.FontSizeRange != null)
					{
						fontSizeMin.Value = osdOptions.TextOption.FontSizeRange.Min;
						fontSizeMax.Value = osdOptions.TextOption.FontSizeRange.Max;
					}

					InitTextOptionColorValueContainers(osdOptions.TextOption.FontColor, fontColorList,
						fontColorspaceRangeXMin, fontColorspaceRangeXMax,
						fontColorspaceRangeYMin, fontColorspaceRangeYMax,
						fontColorspaceRangeZMin, fontColorspaceRangeZMax,
						fontColorTransparentMin, fontColorTransparentMax);

					InitTextOptionColorValueContainers(osdOptions.TextOption.BackgroundColor, backgroundColorList,
						backgroundColorspaceRangeXMin, backgroundColorspaceRangeXMax,
						backgroundColorspaceRangeYMin, backgroundColorspaceRangeYMax,
						backgroundColorspaceRangeZMin, backgroundColorspaceRangeZMax,
						backgroundColorTransparentMin, backgroundColorTransparentMax);
				}

				foreach (string key in osdOptions.ImageOptionImagePath)
					imgPath.Add(key);
			}

			if (osd.Position != null)
			{
				// The row index is read once so the type combobox and the X and Y spinboxes share
				// one row in columns 0, 1 and 2.
				int currentMaxRowIndex = m_dynGenControlFactory.Controls.Count;

				// Custom position coordinates are limited to the range -1 to 1 for both axes.
				DecimalValueContainer positionMin = new DecimalValueContainer();
				positionMin.Value = -1;
				DecimalValueContainer positionMax = new DecimalValueContainer();
				positionMax.Value = 1;

				InitDynGenControl(m_dynGenControlFactory.CreateComboBox(CIDs.PositionType,
					positionList.GetKeys(Devices.Count()),
					tr("Position"),
					0,
					currentMaxRowIndex,
					null),
					osd.Position.Type, osd);
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxDecimal(CIDs.PositionX,
					positionMin, positionMax,
					"X",
					1,
					currentMaxRowIndex),
					osd.Position.Pos.X, osd);
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxDecimal(CIDs.PositionY,
					positionMin, positionMax,
					"Y",
					2,
					currentMaxRowIndex),
					osd.Position.Pos.Y, osd);
			}

			if (osd.TextString != null)
			{
				// DateFormat is only applicable to OSD of Type: Date or DateAndTime
				if (osd.TextString.Type == OSDTextString.Types.Date ||
				    osd.TextString.Type == OSDTextString.Types.DateAndTime)
				{
					// Each following control takes the current control count as its row index, so
					// it lands on a new row below the controls already created.
					InitDynGenControl(m_dynGenControlFactory.CreateComboBox(CIDs.DateFormat,
						dateFormatList.GetKeys(Devices.Count()),
						tr("Date format"),
						0,
						m_dynGenControlFactory.Controls.Count,
						null),
						osd.TextString.DateFormat, osd);
				}

				// TimeFormat is only applicable to OSD of Type: Time or DateAndTime
				if (osd.TextString.Type == OSDTextString.Types.Time ||
				    osd.TextString.Type == OSDTextString.Types.DateAndTime)
				{
					InitDynGenControl(m_dynGenControlFactory.CreateComboBox(CIDs.TimeFormat,
						timeFormatList.GetKeys(Devices.Count()),
						tr("Time format"),
						0,
						m_dynGenControlFactory.Controls.Count,
						null),
						osd.TextString.TimeFormat, osd);
				}

				// FontSize is only applicable to OSD of Type: Text
				if (!String.IsNullOrEmpty(osd.TextString.FontSize))
				{
					InitDynGenControl(m_dynGenControlFactory.CreateSpinboxInt(CIDs.FontSize,
						fontSizeMin, fontSizeMax,
						tr("Font size"),
						0,
						m_dynGenControlFactory.Controls.Count),
						osd.TextString.FontSize, osd);
				}

				CreateTextStringColorControls(osd, osd.TextString.FontColor, fontColorList,
					fontColorspaceRangeXMin, fontColorspaceRangeXMax,
					fontColorspaceRangeYMin, fontColorspaceRangeYMax,
					fontColorspaceRangeZMin, fontColorspaceRangeZMax,
					fontColorTransparentMin, fontColorTransparentMax,
					tr("Font color"),
					true);

				CreateTextStringColorControls(osd, osd.TextString.BackgroundColor, backgroundColorList,
					backgroundColorspaceRangeXMin, backgroundColorspaceRangeXMax,
					backgroundColorspaceRangeYMin, backgroundColorspaceRangeYMax,
					backgroundColorspaceRangeZMin, backgroundColorspaceRangeZMax,
					backgroundColorTransparentMin, backgroundColorTransparentMax,
					tr("Background Color"), false);

				// PlainText
				if (osd.TextString.PlainText != null)
				{
					InitDynGenControl(m_dynGenControlFactory.CreateTextBox(CIDs.PlainText,
						tr("Text"),
						0,
						m_dynGenControlFactory.Controls.Count,
						new string[] { "width='30'" }),
						osd.TextString.PlainText, osd);
				}
			}

			if (osd.ImagePath != null)
			{
				InitDynGenControl(m_dynGenControlFactory.CreateComboBox(CIDs.ImgPath,
					imgPath.GetKeys(Devices.Count()),
					tr("Image path"),
					0,
					m_dynGenControlFactory.Controls.Count,
					null),
					osd.ImagePath, osd);
			}

			// Called after all controls are defined. Then the position X/Y visibility and the
			// add/remove buttons are brought in line with the new controls.
			m_dynGenControlFactory.CreateInitControls();

			CheckEnablePositionControls();

			CheckOSDButtons();
		}

		/// <summary>
		/// Freezing stops a pending reload; unfreezing does not restart it.
		/// </summary>
		public override void Freeze(bool on)
		{
			base.Freeze(on);
			if (on)
			{
				m_reloadTimer.Stop();
			}
		}

		/// <summary>
		/// Offers only OSD types the device still has room for, asks the user for one, and sends
		/// one CreateOSD request per selected device. The counter starts at zero and rises by one
		/// per request, so the reload begins after the last write completes.
		/// </summary>
		private void AddOSD()
		{
			m_addRemoveOsdRunning = 0;
			NumberOfOSDs noo = GetFreeNumberOfOSDs();
			// Without usable maximum counts (no options or no MaximumNumberOfOSDs on the first
			// device) nothing is offered.
			if (!noo.Valid)
			{
				return;
			}

			List<string> items = new List<string>();
			foreach (KeyValuePair<string, string> kv in m_addOsdTypes)
			{
				switch (kv.Value)
				{
					case AddOSDTypes.Image:
						if (noo.FreeImage <= 0)
							continue;
						break;
					case AddOSDTypes.Text:
						if (noo.FreePlainText <= 0)
							continue;
						break;
					// Date and Time additionally need a free DateAndTime slot when the device
					// declares any DateAndTime maximum. Example: MaxDateAndTime 1 with one
					// DateAndTime OSD present gives FreeDateAndTime 0, which hides Date, Time and
					// DateAndTime.
					case AddOSDTypes.Date:
						if (noo.FreeDate <= 0)
							continue;
						if (noo.MaxDateAndTime > 0 && noo.FreeDateAndTime <= 0)
							continue;
						break;
					case AddOSDTypes.Time:
						if (noo.FreeTime <= 0)
							continue;
						if (noo.MaxDateAndTime > 0 && noo.FreeDateAndTime <= 0)
							continue;
						break;
					case AddOSDTypes.DateAndTime:
						if (noo.FreeDateAndTime <= 0)
							continue;
						break;
				}

				items.Add(kv.Key);
			}

			ComboBoxDialog cbd = new ComboBoxDialog(items, tr("Add OSD"), "");
			cbd.TopMost = true;
			// Cancelling the dialog ends the add with the counter left at zero and no request
			// sent.
			if (cbd.ShowDialog() != DialogResult.OK)
			{
				cbd.Dispose();
				return;
			}

			string key = "";
			if (cbd.SelectedItem != null)
				m_addOsdTypes.TryGetValue(cbd.SelectedItem.ToString(), out key);
			cbd.Dispose();

			if (String.IsNullOrEmpty(key))
				return;

			VideoSourceConfigurations vsc = m_treeMap.GetLastSelectedNodeL0Object;
			if (vsc == null)
				return;

			// evaluate AddConfigurationRequest
			Dictionary<IDevice, OSD> osds = new Dictionary<IDevice, OSD>();
			// Devices without a token for the selected configuration, or without cached options
			// for it, get no new OSD.
			foreach (Device device in Devices)
			{
				// Each device gets its own OSD object with its own generated token; the out
				// argument then fills in the device's configuration token.
				OSD osd = new OSD(OnvifTools.CreateUniqueToken("OSD"));
				if (!vsc.TokenByDevice.TryGetValue(device, out osd.VideoSourceConfigurationToken))
					continue;

				OSDOptions osdOptions = m_osdCollection.GetOSDOptions(device, osd.VideoSourceConfigurationToken);
				if (osdOptions == null)
					continue;

				if (key == AddOSDTypes.Image)
					osd.Type = OSD.Types.Image;
				else
					osd.Type = OSD.Types.Text;

				osd.Position = new OSDPosition();

				// The first position option the device reports is used; UpperLeft is the default
				// when none is listed.
				if (osdOptions.PositionOption.Count > 0)
					osd.Position.Type = osdOptions.PositionOption[0];
				else
					osd.Position.Type = OSDPosition.Types.UpperLeft;

				if (key != AddOSDTypes.Image)
				{
					osd.TextString = new OSDTextString();

					switch (key)
					{
						case AddOSDTypes.Text:
							osd.TextString.Type = OSDTextString.Types.Plain;
							break;
						case AddOSDTypes.Date:
							osd.TextString.Type = OSDTextString.Types.Date;
							break;
						case AddOSDTypes.Time:
							osd.TextString.Type = OSDTextString.Types.Time;
							break;
						case AddOSDTypes.DateAndTime:
							osd.TextString.Type = OSDTextString.Types.DateAndTime;
							break;
					}

					if (osd.TextString.Type == OSDTextString.Types.Date ||
					    osd.TextString.Type == OSDTextString.Types.DateAndTime)
					{
						if (osdOptions.TextOption != null && osdOptions.TextOption.DateFormat.Count > 0)
						{
							osd.TextString.DateFormat = osdOptions.TextOption.DateFormat[0];
						}
					}

					if (osd.TextString.Type == OSDTextString.Types.Time ||
					    osd.TextString.Type == OSDTextString.Types.DateAndTime)
					{
						if (osdOptions.TextOption != null && osdOptions.TextOption.TimeFormat.Count > 0)
						{
							osd.TextString.TimeFormat = osdOptions.TextOption.TimeFormat[0];
						}
					}

					// New text OSDs start at the smallest allowed font size and the first listed
					// font color. A fixed default color is used when the options give no color
					// list.
					if (osdOptions.TextOption != null && osdOptions.TextOption.FontSizeRange != null)
					{
						osd.TextString.FontSize = osdOptions.TextOption.FontSizeRange.Min.ToString();
					}

					if (osdOptions.TextOption != null && osdOptions.TextOption.FontColor != null)
					{
						if (osdOptions.TextOption.FontColor.ColorList.Count > 0)
							osd.TextString.FontColor = new OSDColor(osdOptions.TextOption.FontColor.ColorList[0]);
						else
							osd.TextString.FontColor = new OSDColor(new OnvifSchemaColor(250, 128, 128,
								"http://www.onvif.org/ver10/colorspace/YCbCr"));
					}

					if (osd.TextString.Type == OSDTextString.Types.Plain)
					{
						osd.TextString.PlainText = "New OSD";
					}
				}

				if (key == AddOSDTypes.Image)
				{
					osd.ImagePath = "";
				}

				osds.Add(device, osd);
			}

			// create only single SOAP message for all selected devices
			Dictionary<IDevice, List<DeviceValueRequest>> soapRequests =
				new Dictionary<IDevice, List<DeviceValueRequest>>();

			foreach (KeyValuePair<IDevice, OSD> kv in osds)
			{
				List<DeviceValueRequest> soapRequest = new List<DeviceValueRequest>();
				soapRequest.Add(new DeviceValueRequest(
					m_serviceVersionMedia == ServiceEn.Media
						? "onvif:/Media/CreateOSD"
						: "onvif:/Media2/CreateOSD",
					CreateXmlNodeOSD(kv.Value, OnvifServiceCollection.GetPrefix(m_serviceVersionMedia))));
				soapRequests.Add(kv.Key, soapRequest);
				m_addRemoveOsdRunning++;
			}

			// If no device qualified, no write will arrive to trigger the reload, so the timer is
			// started directly.
			if (soapRequests.Count > 0)
			{
				m_onvifBaseControl.SaveValues(soapRequests);
			}
			else
			{
				m_reloadTimer.Start();
			}
		}

		/// <summary>
		/// Asks for confirmation, naming the OSD by its token plus its plain text when present,
		/// then sends a single DeleteOSD. The counter is set to one so the single write completion
		/// starts the reload.
		/// </summary>
		private void RemoveOSD()
		{
			OSD osd = m_treeMap.GetLastSelectedNodeL1Object;
			if (osd == null)
				return;

			string messageText = osd.Token;
			if (osd.TextString != null && !String.IsNullOrEmpty(osd.TextString.PlainText))
				messageText += ", \"" + osd.TextString.PlainText + "\"";

			DialogResult dialogResult = TopMostMessageBox.Show(
				String.Format(tr("Do you want to remove OSD {0}?"), messageText), tr("Remove OSD"),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (dialogResult != DialogResult.Yes)
				return;

			m_addRemoveOsdRunning = 1;
			SaveValue(m_serviceVersionMedia == ServiceEn.Media
					? "onvif:/Media/DeleteOSD"
					: "onvif:/Media2/DeleteOSD",
				new StringPairObject[1]
				{
					new StringPairObject("OSDToken", osd.Token)
				});
		}

		/// <summary>
		/// Free slots are computed for the first selected device only: each maximum from its
		/// OSDOptions minus the number of its existing OSDs of that kind under the selected
		/// configuration. Valid is set once the maximums are known, even if no OSD list exists.
		/// </summary>
		private NumberOfOSDs GetFreeNumberOfOSDs()
		{
			NumberOfOSDs noo = new NumberOfOSDs();

			// evaluate based on OSDOption
			if (Devices.Count() == 0)
				return noo;

			VideoSourceConfigurations vsc = m_treeMap.GetLastSelectedNodeL0Object;
			if (vsc == null)
				return noo;

			string osdToken = "";
			if (!vsc.TokenByDevice.TryGetValue(Devices.First(), out osdToken))
				return noo;

			OSDOptions osdOptions = m_osdCollection.GetOSDOptions(Devices.First(), osdToken);
			if (osdOptions == null || osdOptions.MaximumNumberOfOSDs == null)
				return noo;

			// Example: PlainText maximum 2 with one Plain OSD present gives FreePlainText 1. The
			// Total maximum is not used here.
			noo.MaxImage = noo.FreeImage = osdOptions.MaximumNumberOfOSDs.Image;
			noo.MaxPlainText = noo.FreePlainText = osdOptions.MaximumNumberOfOSDs.PlainText;
			noo.MaxDate = noo.FreeDate = osdOptions.MaximumNumberOfOSDs.Date;
			noo.MaxTime = noo.FreeTime = osdOptions.MaximumNumberOfOSDs.Time;
			noo.MaxDateAndTime = noo.FreeDateAndTime = osdOptions.MaximumNumberOfOSDs.DateAndTime;
			noo.Valid = true;

			Dictionary<string, List<OSD>> osdsByToken = null;
			if (!m_osdCollection.OSDsByDevice.TryGetValue(Devices.First(), out osdsByToken))
				return noo;

			List<OSD> OSDs = null;
			if (!osdsByToken.TryGetValue(osdToken, out OSDs))
				return noo;

			// evaluate current number of OSD's
			foreach (OSD osd in OSDs)
			{
				// Extended OSDs, text OSDs without a text string and unknown text types are not
				// counted against any limit.
				switch (osd.Type)
				{
					case OSD.Types.Text:
						if (osd.TextString == null)
							continue;
						switch (osd.TextString.Type)
						{
							case OSDTextString.Types.Plain:
								noo.FreePlainText--;
								continue;
							case OSDTextString.Types.Date:
								noo.FreeDate--;
								continue;
							case OSDTextString.Types.Time:
								noo.FreeTime--;
								continue;
							case OSDTextString.Types.DateAndTime:
								noo.FreeDateAndTime--;
								continue;
						}

						break;
					case OSD.Types.Image:
						noo.FreeImage--;
						break;
				}
			}

			return noo;
		}

		/// <summary>
		/// Needs a selected configuration and a device in the live video connector. If the first
		/// selected device is not the connector's device, the connector's own GetStreamUrl is
		/// called instead of a lookup by configuration token.
		/// </summary>
		private void GetStreamUri()
		{
			VideoSourceConfigurations vsc = m_treeMap.GetLastSelectedNodeL0Object;
			if (vsc == null)
				return;

			IDevice device = m_liveVideoConnector.Device;
			if (device == null)
				return;

			if ((Devices.Count() > 0) && (Devices.First() != m_liveVideoConnector.Device))
			{
				m_liveVideoConnector.GetStreamUrl();
				return;
			}

			string token = "";
			if (vsc.TokenByDevice.TryGetValue(device, out token))
			{
				m_liveVideoConnector.GetStreamUriByVideoSourceConfigurationToken(token);
			}
		}

		/// <summary>
		/// Builds the color editor for font or background color. A combobox is used when any device
		/// listed discrete colors. Otherwise three decimal spinboxes for X, Y and Z share one row.
		/// A transparency spinbox follows on its own row only when the loaded color had a
		/// Transparent value.
		/// </summary>
		private void CreateTextStringColorControls(OSD osd, OSDColor osdColor,
			ValueMapCreator vmcColorList,
			DecimalValueContainer dvcColorspaceRangeXMin,
			DecimalValueContainer dvcColorspaceRangeXMax,
			DecimalValueContainer dvcColorspaceRangeYMin,
			DecimalValueContainer dvcColorspaceRangeYMax,
			DecimalValueContainer dvcColorspaceRangeZMin,
			DecimalValueContainer dvcColorspaceRangeZMax,
			Int32ValueContainer ivcTransparentMin,
			Int32ValueContainer ivcTransparentMax,
			string label, bool fontColor)
		{
			if (osdColor == null)
				return;

			int currentMaxRowIndex = m_dynGenControlFactory.Controls.Count;

			if (vmcColorList.GetMaxCount() > 0)
			{
				string fingerprint = "";
				if (fontColor)
				{
					fingerprint = osd.TextString.FontColor.Color != null
						? osd.TextString.FontColor.Color.Fingerprint
						: "";
				}
				else
				{
					fingerprint = osd.TextString.BackgroundColor.Color != null
						? osd.TextString.BackgroundColor.Color.Fingerprint
						: "";
				}

				InitDynGenControl(m_dynGenControlFactory.CreateComboBox(
						fontColor ? CIDs.FontColor : CIDs.BackgroundColor,
						vmcColorList.GetKeys(Devices.Count()),
						label,
						0,
						currentMaxRowIndex,
						new string[] { "width='30'" }),
					fingerprint, osd);
			}
			else
			{
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxDecimal(
						fontColor ? CIDs.FontColorX : CIDs.BackgroundColorX,
						dvcColorspaceRangeXMin, dvcColorspaceRangeXMax,
						label + " [X,Y,Z]",
						0,
						currentMaxRowIndex),
					osdColor.Color != null
						? osdColor.Color.X.ToString(CultureInfo.InvariantCulture.NumberFormat)
						: "", osd);
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxDecimal(
						fontColor ? CIDs.FontColorY : CIDs.BackgroundColorY,
						dvcColorspaceRangeYMin, dvcColorspaceRangeYMax,
						"Y",
						1,
						currentMaxRowIndex),
					osdColor.Color != null
						? osdColor.Color.Y.ToString(CultureInfo.InvariantCulture.NumberFormat)
						: "", osd);
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxDecimal(
						fontColor ? CIDs.FontColorZ : CIDs.BackgroundColorZ,
						dvcColorspaceRangeZMin, dvcColorspaceRangeZMax,
						"Z",
						2,
						currentMaxRowIndex),
					osdColor.Color != null
						? osdColor.Color.Z.ToString(CultureInfo.InvariantCulture.NumberFormat)
						: "", osd);
			}

			if (osdColor.IsTransparentSet)
			{
				InitDynGenControl(m_dynGenControlFactory.CreateSpinboxInt(
						fontColor ? CIDs.FontColorTransparent : CIDs.BackgroundColorTransparent,
						ivcTransparentMin, ivcTransparentMax,
						label + " " + tr("transparent"),
						0,
						m_dynGenControlFactory.Controls.Count),
					osdColor.Transparent.ToString(), osd);
			}
		}

		/// <summary>
		/// Fills the color list and range containers from a device's color options. Absent ranges
		/// leave the containers untouched. When the device gives no color options at all, the
		/// components default to 0–255 and transparency to 0–100.
		/// </summary>
		private void InitTextOptionColorValueContainers(ColorOptions colorOptions, ValueMapCreator colorList,
			DecimalValueContainer colorspaceRangeXMin,
			DecimalValueContainer colorColorspaceRangeXMax,
			DecimalValueContainer colorColorspaceRangeYMin,
			DecimalValueContainer colorColorspaceRangeYMax,
			DecimalValueContainer colorColorspaceRangeZMin,
			DecimalValueContainer colorColorspaceRangeZMax,
			Int32ValueContainer transparentMin,
			Int32ValueContainer transparentMax)
		{
			if (colorOptions != null)
			{
				foreach (OnvifSchemaColor sc in colorOptions.ColorList)
				{
					colorList.Add(sc.Fingerprint);
				}

				if (colorOptions.ColorspaceRange != null)
				{
					colorspaceRangeXMin.Value = colorOptions.ColorspaceRange.X.Min;
					colorColorspaceRangeXMax.Value = colorOptions.ColorspaceRange.X.Max;
					colorColorspaceRangeYMin.Value = colorOptions.ColorspaceRange.Y.Min;
					colorColorspaceRangeYMax.Value = colorOptions.ColorspaceRange.Y.Max;
					colorColorspaceRangeZMin.Value = colorOptions.ColorspaceRange.Z.Min;
					colorColorspaceRangeZMax.Value = colorOptions.ColorspaceRange.Z.Max;
				}

				if (colorOptions.Transparent != null)
				{
					transparentMin.Value = colorOptions.Transparent.Min;
					transparentMax.Value = colorOptions.Transparent.Max;
				}
			}
			else
			{
				colorspaceRangeXMin.Value = 0;
				colorColorspaceRangeXMax.Value = 255;
				colorColorspaceRangeYMin.Value = 0;
				colorColorspaceRangeYMax.Value = 255;
				colorColorspaceRangeZMin.Value = 0;
				colorColorspaceRangeZMax.Value = 255;
				transparentMin.Value = 0;
				transparentMax.Value = 100;
			}
		}

		/// <summary>
		/// Sets the control's initial value and links it to its OSD. A null control, when the
		/// factory created none, is skipped.
		/// </summary>
		private void InitDynGenControl(IDynGenControl dynGenControl, string val, OSD osd)
		{
			if (dynGenControl == null)
				return;

			dynGenControl.Value = val;
			((DynGenControl) dynGenControl).OSD = osd;
		}

		/// <summary>
		/// Merges GetVideoSourceConfigurations responses from all devices by configuration Name.
		/// Each name becomes one entry holding a token per device. A device keeps the first token
		/// recorded for a name, and a configuration without a token attribute is stored with an
		/// empty token.
		/// </summary>
		private void ParseGetVideoSourceConfigurations()
		{
			m_videoSourceConfigurations.Clear();

			foreach (Device device in Devices)
			{
				XmlNode nodeConfigurations = device.OnvifDeviceClass.GetServiceOperationNode(
					MediaVersionString + "/GetVideoSourceConfigurations", false, true);
				if (nodeConfigurations == null)
					continue;

				foreach (XmlNode xmlNode in nodeConfigurations.ChildNodes)
				{
					if (xmlNode.LocalName != "Configurations")
						continue;

					VideoSourceConfigurations vsc = null;
					string token = "";
					string name = "";

					// attributes
					XmlNode nodeAttribute = xmlNode.Attributes.GetNamedItem("token");
					if (nodeAttribute != null)
						token = nodeAttribute.Value;

					foreach (XmlNode node in xmlNode.ChildNodes)
					{
						if (node.LocalName == "Name")
							name = node.InnerText;

						foreach (VideoSourceConfigurations v in m_videoSourceConfigurations)
						{
							if (v.Name == name)
							{
								vsc = v;
								break;
							}
						}

						if (vsc == null)
						{
							vsc = new VideoSourceConfigurations(name);
							m_videoSourceConfigurations.Add(vsc);
						}

						if (!vsc.TokenByDevice.ContainsKey(device))
							vsc.TokenByDevice.Add(device, token);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the OSD model from each device's GetOSDs response, grouping OSDs by their video
		/// source configuration token. OSD elements without a token attribute are skipped. A device
		/// is added only if it yielded at least one OSD.
		/// </summary>
		private void ParseGetOSDs()
		{
			m_osdCollection.Clear();

			foreach (Device device in Devices)
			{
				XmlNode nodeGOs = device.OnvifDeviceClass.GetServiceOperationNode(
					MediaVersionString + "/GetOSDs", false, true);
				if (nodeGOs == null)
					continue;

				// because of ONVIF TEST Tool is not able to handle grouping of Onvif>Device>Profile>OSD, 
				// separate data need to be stored here for compatibility with ONVIF TEST Tool
				Dictionary<string, List<OSD>> osdsByToken = new Dictionary<string, List<OSD>>();

				// Get responses
				foreach (XmlNode xmlNodeOSD in nodeGOs.ChildNodes)
				{
					if (xmlNodeOSD.LocalName != "OSDs")
						continue;

					// attributes
					XmlNode nodeAttribute = xmlNodeOSD.Attributes.GetNamedItem("token");
					if (nodeAttribute == null)
						continue;

					OSD osd = new OSD(nodeAttribute.Value);

					foreach (XmlNode xmlNode in xmlNodeOSD.ChildNodes)
					{
						XmlNode searchNode = null;
						switch (xmlNode.LocalName)
						{
							case "VideoSourceConfigurationToken":
								osd.VideoSourceConfigurationToken = xmlNode.InnerText;
								break;
							case "Type":
								osd.Type = xmlNode.InnerText;
								break;
							case "Position":
							{
								osd.Position = new OSDPosition();
								searchNode = OnvifTools.GetNode(xmlNode.ChildNodes, "Type");
								if (searchNode != null) osd.Position.Type = searchNode.InnerText;
								searchNode = OnvifTools.GetNode(xmlNode.ChildNodes, "Pos");
								if (searchNode != null)
								{
									osd.Position.Pos = new StringPoint(
										OnvifTools.GetAttribute(searchNode, "x"),
										OnvifTools.GetAttribute(searchNode, "y"));
								}

								break;
							}
							// Only the text string children known here are read; others are
							// ignored and the corresponding fields keep their defaults.
							case "TextString":
							{
								osd.TextString = new OSDTextString();
								foreach (XmlNode textStringNode in xmlNode.ChildNodes)
								{
									switch (textStringNode.LocalName)
									{
										case "Type":
											osd.TextString.Type = textStringNode.InnerText;
											break;
										case "DateFormat":
											osd.TextString.DateFormat = textStringNode.InnerText;
											break;
										case "TimeFormat":
											osd.TextString.TimeFormat = textStringNode.InnerText;
											break;
										case "FontSize":
											osd.TextString.FontSize = textStringNode.InnerText;
											break;
										case "FontColor":
											osd.TextString.FontColor = ParseOSDColor(textStringNode);
											break;
										case "BackgroundColor":
											osd.TextString.BackgroundColor = ParseOSDColor(textStringNode);
											break;
										case "PlainText":
											osd.TextString.PlainText = textStringNode.InnerText;
											break;
									}
								}

								break;
							}
							case "Image":
							{
								searchNode = OnvifTools.GetNode(xmlNode.ChildNodes, "ImgPath");
								if (searchNode != null)
								{
									osd.ImagePath = searchNode.InnerText;
								}

								break;
							}
						}
					}

					List<OSD> osds = null;
					if (osdsByToken.TryGetValue(osd.VideoSourceConfigurationToken, out osds))
					{
						osds.Add(osd);
					}
					else
					{
						osds = new List<OSD>();
						osds.Add(osd);
						osdsByToken.Add(osd.VideoSourceConfigurationToken, osds);
					}
				}

				if (osdsByToken.Count > 0)
					m_osdCollection.OSDsByDevice.Add(device, osdsByToken);
			}
		}

		/// <summary>
		/// Returns null when there is no Color child. Transparent is read from the attribute of the
		/// colour element itself.
		/// </summary>
		private OSDColor ParseOSDColor(XmlNode root)
		{
			OSDColor osdColor = null;

			XmlNode searchNode = OnvifTools.GetNode(root.ChildNodes, "Color");
			if (searchNode != null)
			{
				osdColor = new OSDColor(ParseOnvifSchemaColor(searchNode));

				// get attribute Transparent
				XmlNode attribute = root.Attributes.GetNamedItem("Transparent");
				if (attribute != null)
				{
					osdColor.Transparent = GuardedConvert.ToInt32(attribute.Value);
					osdColor.IsTransparentSet = true;
				}
			}

			return osdColor;
		}

		/// <summary>
		/// Components are parsed with the invariant culture so a '.' decimal separator is read the
		/// same on every system. Colorspace is set only when the attribute exists.
		/// </summary>
		private OnvifSchemaColor ParseOnvifSchemaColor(XmlNode node)
		{
			if (node == null)
				return null;

			OnvifSchemaColor color = new OnvifSchemaColor(
				GuardedConvert.ToDecimal(OnvifTools.GetAttribute(node, "X"),
					NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat),
				GuardedConvert.ToDecimal(OnvifTools.GetAttribute(node, "Y"),
					NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat),
				GuardedConvert.ToDecimal(OnvifTools.GetAttribute(node, "Z"),
					NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat)
			);

			XmlNode attribute = node.Attributes.GetNamedItem("Colorspace");
			if (attribute != null)
			{
				color.Colorspace = attribute.Value;
			}

			return color;
		}

		/// <summary>
		/// The options are stored under the ConfigurationToken that was sent in the request,
		/// because that is the key CheckInitSelectedOSD and InitSelectedOSD look up. The options
		/// object is registered before its contents are parsed, so even an empty response is cached
		/// and not requested again.
		/// </summary>
		private void ParseOSDOptions()
		{
			foreach (Device device in Devices)
			{
				XmlNode nodeGOOs = device.OnvifDeviceClass.GetServiceOperationNode(
					MediaVersionString + "/GetOSDOptions", false, true);
				if (nodeGOOs == null)
					continue;

				// get ConfigurationToken
				string token = device.OnvifDeviceClass.GetOnvifOperationParamValue(
					MediaVersionString + "/GetOSDOptions", "ConfigurationToken");
				if (String.IsNullOrEmpty(token))
					continue;

				OSDOptions osdOptions = new OSDOptions();
				m_osdCollection.SetOSDOptions(device, token, osdOptions);

				// Get responses
				foreach (XmlNode xmlNodeOSDOptions in nodeGOOs.ChildNodes)
				{
					if (xmlNodeOSDOptions.LocalName != "OSDOptions")
						continue;

					foreach (XmlNode xmlNode in xmlNodeOSDOptions.ChildNodes)
					{
						switch (xmlNode.LocalName)
						{
							case "MaximumNumberOfOSDs":
							{
								osdOptions.MaximumNumberOfOSDs = new MaximumNumberOfOSDs();
								// Each limit is read from an attribute of the MaximumNumberOfOSDs
								// element; limits that are not present stay zero.
								foreach (XmlNode node in xmlNode.Attributes)
								{
									switch (node.Name)
									{
										case "Total":
											osdOptions.MaximumNumberOfOSDs.Total = GuardedConvert.ToInt32(node.Value);
											break;
										case "Image":
											osdOptions.MaximumNumberOfOSDs.Image = GuardedConvert.ToInt32(node.Value);
											break;
										case "PlainText":
											osdOptions.MaximumNumberOfOSDs.PlainText = GuardedConvert.ToInt32(node.Value);
											break;
										case "Date":
											osdOptions.MaximumNumberOfOSDs.Date = GuardedConvert.ToInt32(node.Value);
											break;
										case "Time":
											osdOptions.MaximumNumberOfOSDs.Time = GuardedConvert.ToInt32(node.Value);
											break;
										case "DateAndTime":
											osdOptions.MaximumNumberOfOSDs.DateAndTime = GuardedConvert.ToInt32(node.Value);
											break;
									}
								}

								break;
							}
							case "Type":
							{
								osdOptions.Type = xmlNode.InnerText;
								break;
							}
							case "PositionOption":
							{
								osdOptions.PositionOption.Add(xmlNode.InnerText);
								break;
							}
							case "TextOption":
							{
								ParseOSDOptionsTextOption(osdOptions, xmlNode);
								break;
							}
							case "ImageOption":
							{
								foreach (XmlNode node in xmlNode.ChildNodes)
								{
									if (node.LocalName != "ImagePath")
										continue;
									osdOptions.ImageOptionImagePath.Add(node.InnerText);
								}

								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces any previous text options. Type, DateFormat and TimeFormat values accumulate in
		/// document order, which later decides the defaults picked by AddOSD (index 0).
		/// </summary>
		private void ParseOSDOptionsTextOption(OSDOptions osdOptions, XmlNode rootNode)
		{
			osdOptions.TextOption = new TextOption();
			foreach (XmlNode node in rootNode.ChildNodes)
			{
				switch (node.LocalName)
				{
					case "Type":
						osdOptions.TextOption.Type.Add(node.InnerText);
						break;
					case "FontSizeRange":
						osdOptions.TextOption.FontSizeRange = new RangeInt();
						osdOptions.TextOption.FontSizeRange = ParseRangeInt(node);
						break;
					case "DateFormat":
						osdOptions.TextOption.DateFormat.Add(node.InnerText);
						break;
					case "TimeFormat":
						osdOptions.TextOption.TimeFormat.Add(node.InnerText);
						break;
					case "FontColor":
						osdOptions.TextOption.FontColor = ParseTextOptionColor(node);
						break;
					case "BackgroundColor":
						osdOptions.TextOption.BackgroundColor = ParseTextOptionColor(node);
						break;
				}
			}
		}

		/// <summary>
		/// Reads ColorList entries and ColorspaceRange from the Color child, and the Transparent
		/// range from a sibling element. An element with none of them still yields an empty
		/// ColorOptions rather than null.
		/// </summary>
		private ColorOptions ParseTextOptionColor(XmlNode nodeRoot)
		{
			ColorOptions colorOptions = new ColorOptions();
			foreach (XmlNode node in nodeRoot.ChildNodes)
			{
				if (node.LocalName == "Color")
				{
					foreach (XmlNode nodeColor in node.ChildNodes)
					{
						switch (nodeColor.LocalName)
						{
							case "ColorList":
							{
								OnvifSchemaColor color = ParseOnvifSchemaColor(nodeColor);
								if (color == null)
									break;
								colorOptions.ColorList.Add(color);
								break;
							}
							case "ColorspaceRange":
							{
								colorOptions.ColorspaceRange = new ColorspaceRange();
								colorOptions.ColorspaceRange.X =
									ParseRangeDecimal(
										OnvifTools.GetNode(nodeColor.ChildNodes, "X"));
								colorOptions.ColorspaceRange.Y =
									ParseRangeDecimal(
										OnvifTools.GetNode(nodeColor.ChildNodes, "Y"));
								colorOptions.ColorspaceRange.Z =
									ParseRangeDecimal(
										OnvifTools.GetNode(nodeColor.ChildNodes, "Z"));
								XmlNode nodeA =
									OnvifTools.GetNode(nodeColor.ChildNodes, "Colorspace");
								if (nodeA != null)
								{
									colorOptions.ColorspaceRange.Colorspace = nodeA.InnerText;
								}

								break;
							}
						}
					}

					continue;
				}

				if (node.LocalName == "Transparent")
				{
					colorOptions.Transparent = ParseRangeInt(node);
				}
			}

			return colorOptions;
		}

		/// <summary>
		/// Returns null when the range element itself is missing. A missing Min or Max leaves that
		/// bound at its default.
		/// </summary>
		private RangeInt ParseRangeInt(XmlNode nodeRoot)
		{
			if (nodeRoot == null)
				return null;

			RangeInt ranges = new RangeInt();

			XmlNode searchNode = OnvifTools.GetNode(nodeRoot.ChildNodes, "Min");
			if (searchNode != null)
			{
				ranges.Min = GuardedConvert.ToInt32(searchNode.InnerText);
			}

			searchNode = OnvifTools.GetNode(nodeRoot.ChildNodes, "Max");
			if (searchNode != null)
			{
				ranges.Max = GuardedConvert.ToInt32(searchNode.InnerText);
			}

			return ranges;
		}

		/// <summary>
		/// Same as ParseRangeInt but for decimal bounds, parsed with the invariant culture.
		/// </summary>
		private RangeDecimal ParseRangeDecimal(XmlNode nodeRoot)
		{
			if (nodeRoot == null)
				return null;

			RangeDecimal ranges = new RangeDecimal();

			XmlNode searchNode = OnvifTools.GetNode(nodeRoot.ChildNodes, "Min");
			if (searchNode != null)
			{
				ranges.Min = GuardedConvert.ToDecimal(searchNode.InnerText, NumberStyles.Any,
					CultureInfo.InvariantCulture.NumberFormat);
			}

			searchNode = OnvifTools.GetNode(nodeRoot.ChildNodes, "Max");
			if (searchNode != null)
			{
				ranges.Max = GuardedConvert.ToDecimal(searchNode.InnerText, NumberStyles.Any,
					CultureInfo.InvariantCulture.NumberFormat);
			}

			return ranges;
		}

		/// <summary>
		/// The X and Y spinboxes are shown only when the position type control holds a single value
		/// equal to Custom; with several differing values they stay hidden.
		/// </summary>
		private void CheckEnablePositionControls()
		{
			// enable only if "Custom" selected 
			IDynControl control = GetSlave(CIDs.PositionType);
			bool enable = control.MultipleValue || (control.ValueString != OSDPosition.Types.Custom);
			m_onvifBaseControl.IControlManager.GetSlave(CIDs.PositionX).Visible = !enable;
			m_onvifBaseControl.IControlManager.GetSlave(CIDs.PositionY).Visible = !enable;
		}

		/// <summary>
		/// Add is shown when any OSD kind still has a free slot on the first device; Remove is
		/// shown only while an OSD node is selected.
		/// </summary>
		private void CheckOSDButtons()
		{
			// The checks below can easily be modified to consider number of OSDs per device 
			// by considering the .MultipleValue property of IDynControl:
			bool enable = false;

			NumberOfOSDs noo = GetFreeNumberOfOSDs();
			if (noo.Valid)
			{
				if (noo.FreeImage > 0 ||
				    noo.FreePlainText > 0 ||
				    noo.FreeDate > 0 ||
				    noo.FreeTime > 0 ||
				    noo.FreeDateAndTime > 0)
				{
					enable = true;
				}
			}

			m_onvifBaseControl.IControlManager.GetSlave(CIDs.AddOSD).Visible = enable;

			// Remove button visible
			m_onvifBaseControl.IControlManager.GetSlave(CIDs.RemoveOSD).Visible = m_treeMap.GetLastSelectedNodeL1Object != null;
		}

		/// <summary>
		/// Returns true only when there were unsaved edits and the user chose to save them;
		/// ParentSaveValues is then started. Declining discards the page's changed state so the
		/// prompt is not repeated, and returns false.
		/// </summary>
		private bool ShallSaveValues()
		{
			if (!m_onvifBaseControl.IDynControl.IsValueChanged)
				return false;

			DialogResult dialogResult = TopMostMessageBox.Show(
				tr("Settings for OSD contain unsaved changes.") + "\n"
				+ FormsDynTabPage.InfoText.DoYouWantToSave,
				FormsDynTabPage.InfoText.Warning,
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (dialogResult != DialogResult.Yes)
			{
				m_onvifBaseControl.SetValueChanged(false);
				return false;
			}

			ParentSaveValues();
			return true;
		}

		/// <summary>
		/// A successful Basic response builds the tree. A successful OSDOptions response switches
		/// the stage to None before parsing, so a later response does not re-run control building.
		/// On failure the collected error texts are shown.
		/// </summary>
		public override bool OnValuesReceived(bool successful)
		{
			if (successful)
			{
				switch (m_valuesReceivedStageEn)
				{
					case ValuesReceivedStageEn.Basic:
						SetReceivedValues();
						break;
					case ValuesReceivedStageEn.OSDOptions:
						m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
						ParseOSDOptions();
						InitSelectedOSD();
						break;
				}

				return true;
			}

			SetErrorMessageInAllGroups(m_errorMessage);
			return false;
		}

		public override void OnValuesSaved(bool successful)
		{
			if (!successful)
				SetErrorMessageInAllGroups(m_errorMessage);
		}

		/// <summary>
		/// Collects each non-empty error text; returning false leaves the error to be reported
		/// later from m_errorMessage.
		/// </summary>
		public override bool RWError(string id, ValueOptions vo)
		{
			if (!String.IsNullOrEmpty(vo.ErrorMessage))
				m_errorMessage.Add(vo.ErrorMessage);
			return false;
		}

		/// <summary>
		/// Only create and delete writes count toward the add/remove counter; every write is still
		/// passed to the base class. Example: AddOSD for two devices sets the counter to 2, and the
		/// second completed write brings it to 0, resets it to -1 and starts the reload.
		/// </summary>
		public override void ValueWritten(string id, ValueOptions vo)
		{
			if (id == "onvif:/Media/CreateOSD"
			    || id == "onvif:/Media2/CreateOSD"
			    || id == "onvif:/Media/DeleteOSD"
			    || id == "onvif:/Media2/DeleteOSD")
			{
				if (m_addRemoveOsdRunning > -1)
				{
					m_addRemoveOsdRunning--;
					if (m_addRemoveOsdRunning == 0)
					{
						m_addRemoveOsdRunning = -1;
						m_reloadTimer.Start(); // reload OSD's and thereupon some selected properties
					}
				}
			}

			base.ValueWritten(id, vo);
		}

		/// <summary>
		/// While frozen a tick is ignored without stopping the timer. Otherwise the timer is
		/// stopped so the reload runs once, and the page is fully reset and reloaded to show the
		/// new OSD list.
		/// </summary>
		private void ReloadTimerEventProcessor(object myObject, ElapsedEventArgs myEventArgs)
		{
			if (m_onvifBaseControl.IDynControl.State == ControlState.Freeze)
				return;

			if (m_reloadTimer != null)
			{
				m_reloadTimer.Stop();
			}

			Reset();
			LoadValues();
		}

		#region Classes

		/// <summary>
		/// None is the state after options were handled, so a later successful response triggers no
		/// further parsing until Reset sets Basic again.
		/// </summary>
		public enum ValuesReceivedStageEn
		{
			None,
			Basic,
			OSDOptions
		}

		/// <summary>
		/// One configuration name with the token it has on each selected device; the tree lists it
		/// only when every device has an entry.
		/// </summary>
		public class VideoSourceConfigurations
		{
			public string Name = "";
			public Dictionary<IDevice, string> TokenByDevice = new Dictionary<IDevice, string>();

			public VideoSourceConfigurations(string name)
			{
				Name = name;
			}
		}

		/// <summary>
		/// Cache of parsed OSDs and OSD options, both keyed first by device and then by video
		/// source configuration token. Lookups return null when either key is missing.
		/// </summary>
		public class OSDCollection
		{
			public Dictionary<IDevice, Dictionary<string, List<OSD>>> OSDsByDevice
			{
				get { return m_osdsByDevice; }
			}

			public void Clear()
			{
				m_osdsByDevice.Clear();
				m_osdOptionsByDevice.Clear();
			}

			public List<OSD> GetOSDs(IDevice device, string videoSourceConfigurationToken)
			{
				Dictionary<string, List<OSD>> osdsByToken = null;
				if (!m_osdsByDevice.TryGetValue(device, out osdsByToken))
					return null;

				List<OSD> osds = null;
				if (!osdsByToken.TryGetValue(videoSourceConfigurationToken, out osds))
					return null;

				return osds;
			}

			public OSDOptions GetOSDOptions(IDevice device, string videoSourceConfigurationToken)
			{
				Dictionary<string, OSDOptions> osdOptionsByToken = null;
				if (!m_osdOptionsByDevice.TryGetValue(device, out osdOptionsByToken))
					return null;

				OSDOptions osdOptions = null;
				if (!osdOptionsByToken.TryGetValue(videoSourceConfigurationToken, out osdOptions))
					return null;

				return osdOptions;
			}

			/// <summary>
			/// Adds or replaces the options for one device and token, creating the device's inner
			/// dictionary when needed.
			/// </summary>
			public void SetOSDOptions(IDevice device, string videoSourceConfigurationToken, OSDOptions osdOptions)
			{
				Dictionary<string, OSDOptions> osdOptionsByToken = null;
				if (!m_osdOptionsByDevice.TryGetValue(device, out osdOptionsByToken))
				{
					osdOptionsByToken = new Dictionary<string, OSDOptions>();
					osdOptionsByToken.Add(videoSourceConfigurationToken, osdOptions);
					m_osdOptionsByDevice.Add(device, osdOptionsByToken);
					return;
				}

				if (osdOptionsByToken.ContainsKey(videoSourceConfigurationToken))
					osdOptionsByToken[videoSourceConfigurationToken] = osdOptions;
				else
					osdOptionsByToken.Add(videoSourceConfigurationToken, osdOptions);
			}

			private Dictionary<IDevice, Dictionary<string, List<OSD>>>
				m_osdsByDevice = new Dictionary<IDevice, Dictionary<string, List<OSD>>>();

			private Dictionary<IDevice, Dictionary<string, OSDOptions>>
				m_osdOptionsByDevice = new Dictionary<IDevice, Dictionary<string, OSDOptions>>();
		}

		public class OSD
		{
			public class Types
			{
				public const string Text = "Text";
				public const string Image = "Image";
				public const string Extended = "Extended";
			}

			public string Token = "";
			public string VideoSourceConfigurationToken = "";
			public string Type = "";
			public OSDPosition Position;
			public OSDTextString TextString;
			public string ImagePath;

			public OSD(string token)
			{
				Token = token;
			}
		}

		public class OSDPosition
		{
			public class Types
			{
				public const string UpperLeft = "UpperLeft";
				public const string UpperRight = "UpperRight";
				public const string LowerLeft = "LowerLeft";
				public const string LowerRight = "LowerRight";
				public const string Custom = "Custom";
			}

			public string Type = "";
			public StringPoint Pos = new StringPoint();
		}

		public class OSDTextString
		{
			public class Types
			{
				public const string Plain = "Plain";
				public const string Date = "Date";
				public const string Time = "Time";
				public const string DateAndTime = "DateAndTime";
			}

			public string Type = "";
			public string DateFormat = "";
			public string TimeFormat = "";
			public string FontSize;
			public OSDColor FontColor;
			public OSDColor BackgroundColor;
			public string PlainText;
		}

		/// <summary>
		/// IsTransparentSet separates "no Transparent value" from a value of zero, which the int
		/// field alone cannot express.
		/// </summary>
		public class OSDColor
		{
			public OnvifSchemaColor Color;
			public int Transparent;
			public bool IsTransparentSet;

			public OSDColor(OnvifSchemaColor color)
			{
				Color = color;
			}
		}

		public class OSDOptions
		{
			public string Type = "";
			public List<string> PositionOption = new List<string>();
			public MaximumNumberOfOSDs MaximumNumberOfOSDs = null;
			public TextOption TextOption = null;
			public List<string> ImageOptionImagePath = new List<string>();
		}

		public class MaximumNumberOfOSDs
		{
			public int Total;
			public int Image;
			public int PlainText;
			public int Date;
			public int Time;
			public int DateAndTime;
		}

		public class TextOption
		{
			public List<string> Type = new List<string>();
			public RangeInt FontSizeRange;
			public List<string> DateFormat = new List<string>();
			public List<string> TimeFormat = new List<string>();
			public ColorOptions FontColor;
			public ColorOptions BackgroundColor;
		}

		public class ColorOptions
		{
			public List<OnvifSchemaColor> ColorList = new List<OnvifSchemaColor>();
			public ColorspaceRange ColorspaceRange;
			public RangeInt Transparent;
		}

		public class ColorspaceRange
		{
			public RangeDecimal X = new RangeDecimal();
			public RangeDecimal Y = new RangeDecimal();
			public RangeDecimal Z = new RangeDecimal();
			public string Colorspace = "";
		}

		/// <summary>
		/// Carries the OSD whose value the control edits, set by InitDynGenControl.
		/// </summary>
		public class DynGenControl : DynGenControlBase
		{
			public OSD OSD;
		}

		public class CIDs
		{
			public const string VideoSources = "VideoSources";
			public const string AddOSD = "AddOSD";
			public const string RemoveOSD = "RemoveOSD";
			public const string PositionType = "PositionType";
			public const string PositionX = "PositionX";
			public const string PositionY = "PositionY";
			public const string DateFormat = "DateFormat";
			public const string TimeFormat = "TimeFormat";
			public const string FontSize = "FontSize";
			public const string FontColor = "FontColor";
			public const string FontColorX = "FontColorX";
			public const string FontColorY = "FontColorY";
			public const string FontColorZ = "FontColorZ";
			public const string FontColorTransparent = "FontColorTransparent";
			public const string BackgroundColor = "BackgroundColor";
			public const string BackgroundColorX = "BackgroundColorX";
			public const string BackgroundColorY = "BackgroundColorY";
			public const string BackgroundColorZ = "BackgroundColorZ";
			public const string BackgroundColorTransparent = "BackgroundColorTransparent";
			public const string PlainText = "PlainText";
			public const string ImgPath = "ImgPath";
			public const string LiveVideo = "LiveVideo";
		}

		/// <summary>
		/// Max values are the device's limits, Free values those limits minus existing OSDs. Valid
		/// is false when the limits could not be determined, and then all counts are zero.
		/// </summary>
		public class NumberOfOSDs
		{
			public bool Valid;
			public int FreeImage;
			public int FreePlainText;
			public int FreeDate;
			public int FreeTime;
			public int FreeDateAndTime;
			public int MaxImage;
			public int MaxPlainText;
			public int MaxDate;
			public int MaxTime;
			public int MaxDateAndTime;
		}

		public class AddOSDTypes
		{
			public const string Text = "Text";
			public const string Date = "Date";
			public const string Time = "Time";
			public const string DateAndTime = "DateAndTime";
			public const string Image = "Image";
		}

		#endregion
	}
}
