/*
 * Runs a settings page for a trained object detector on one camera. It reads the detector
 * configuration blob and the snapshot resolution from the device, hands the blob to a snapshot
 * video control, and edits it there through string options such as "learn", "roi" and "changeTab".
 * On save it writes the blob back. Each detector is shown as a tab keyed by a 32-bit id: the upper
 * 16 bits are a profile number and the lower bits a sub-index. Names and ids come from the
 * configuration's profile-name tags and are kept in two maps. Renames and deletions are queued and
 * applied in SaveValues before the write. Sample images are edited in one temporary folder and
 * copied to a per-camera, per-detector folder on load and after a confirmed save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine;
using System.IO;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Runtime.InteropServices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	/// <summary>
	/// Manager with no visual of its own; it coordinates the slave controls registered under the
	/// keys "Name", "Samples" and "Video", plus one index tab control recognised by attribute name.
	/// </summary>
	public class VcaSod : DynControlManager<object>
	{


		/// <summary>
		/// Message number sent through SendMessage in SetOption after the display is invalidated
		/// while the timeline is stopped.
		/// </summary>
		const int WM_SETREDRAW = 0x0111;


		/// <summary>
		/// Win32 SendMessage import; the bool wParam is marshalled as a 32-bit BOOL.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

		
		/// <summary>
		/// Attribute names set on the tab control: the value map string ("id=name" pairs joined by
		/// '|'), the caption and key offered for a new tab, and "true"/"false" for whether adding
		/// is allowed.
		/// </summary>
		private static string s_valueMap = "valuemap";
		private static string s_newTabName = "newTabName";
		private static string s_newValueMapKey = "newValueMapKey";
		private static string s_canAddTab = "canAddTab";

		//Detector properties
		private static string s_newDetectorName = "";
		/// <summary>
		/// Limit on the total number of detector ids across all profiles. InitTabNames stops
		/// offering new tabs at this count, and SetNextTabName and Rename search at most this many
		/// slots.
		/// </summary>
		private static int s_maxDetectors = 16;

		/// <summary>
		/// Profile 1, sub-index 1, which is 65537. DefaultDetectorName(65537 &gt;&gt; 16) therefore
		/// yields the translated "Detector" followed by 1.
		/// </summary>
		private static uint DefaultDetectorID = (1 << 16) + 1;
		/// <summary>
		/// Captions toggled on the "ROI" button; they are built by tr during type initialisation.
		/// </summary>
		private static string s_editRoi = tr("Edit ROI");
		private static string s_editSamples = tr("Edit Samples");
		/// <summary>
		/// The tab control registers under one of these attribute names rather than a key, so
		/// RegisterControl and DeregisterControl match on this list.
		/// </summary>
		private static string[] s_tabControlAttributes = new string[] { s_valueMap, s_newTabName, s_newValueMapKey, s_canAddTab };
		//end

		#region Getter/Setter
		public override ClassInfo ClassInfo
		{
			// Created once and shared by every instance; the factory ignores the attributes it is
			// given.
			get
			{
				if (m_classInfo == null)
				{
					m_classInfo = new ClassInfo();

					m_classInfo.SetName("vcaSod");
					m_classInfo.SetProperties(DCProperties.UserPrivileges);

					m_classInfo.createControl = delegate(Attributes a)
					{
						return new VcaSod();
					};
				}
				return m_classInfo;
			}
		}

		private static void Log(string msg)
		{
			CmLog.Log(Logging.LoggingCategory.VCA, msg);
		}

		private static void Error(string msg)
		{
			CmLog.Log(LoggingType.Error, msg);
		}
		#endregion

		#region Construction/Init
		private static string tr(string text)
		{
			return Translator.Translate("VCA detectors", text);
		}

		private static ClassInfo m_classInfo = null;
		#endregion


		#region Class Variables
		private DynSnapshotViewControl m_video;
		private TimeLineControl m_timeline;
		private DynIndexTab m_tab;
		private int m_width = 100;
		/// <summary>
		/// Counters for asynchronous reads. AddValue and RWError increment m_valuesLoaded, and the
		/// load completes when it equals m_valuesToLoad.
		/// </summary>
		private int m_valuesToLoad = 0;
		private int m_valuesLoaded = 0;

		/// <summary>
		/// Resolution decoded from the resolution read and passed to SetSnapshot as "XxY".
		/// </summary>
		private int m_resX;
		private int m_resY;

		private IDynControl m_samples;
		private IDynControl m_detectorName;
		/// <summary>
		/// Full id of the selected detector tab, parsed from the tab control's ValueString.
		/// </summary>
		private uint m_detectorid = DefaultDetectorID;
		/// <summary>
		/// True when InitTabNames found no detector ids and fell back to the single placeholder
		/// tab; LoadSamples is skipped in that case.
		/// </summary>
		private bool m_isDefaultDetector = false;
		private bool m_roimode = false;
		/// <summary>
		/// Previous VCA connection state, compared in OnVcaStateChanged. TransitingOn is never
		/// stored, so a transition through it compares against the state before it.
		/// </summary>
		private VcaConfigStates m_lastState;


		/// <summary>
		/// Pending rename or delete per detector id. A later task for the same id replaces the
		/// earlier one, and SaveValues runs them in ascending id order.
		/// </summary>
		private SortedDictionary<uint, PreSaveTask> m_tasks = new SortedDictionary<uint, PreSaveTask>();


		/// <summary>
		/// Profile number (id &gt;&gt; 16) to its name tag, plus the reverse name-to-profile map.
		/// For duplicate names, the last tag read wins in m_namemap.
		/// </summary>
		private SortedDictionary<uint, VcaSODDetectorName> m_idmap = new SortedDictionary<uint, VcaSODDetectorName>();
		private SortedDictionary<string, uint> m_namemap = new SortedDictionary<string, uint>();
		/// <summary>
		/// Key offered for the next new tab. SetNextTabName moves it to the first free profile, and
		/// Rename uses it when splitting a detector out of a shared profile.
		/// </summary>
		private uint m_newProfileKey = (1 << 16) + 1;

		string nextProfileName;
		#endregion

		// Construction/destruction


		public VcaSod()
		{
			// The generic base is instantiated with object, so a plain object is enough as the
			// control.
			m_control = new object();
		}


		#region Vidos ValueMap
		/// <summary>
		/// Rebuilds the tabs. With currentMap given, its entries except the "+" add tab are first
		/// pushed to the plugin as the "namelist" option ("id=name|id=name"). Next it reads the
		/// name tags from the configuration, refills both maps, builds the tab value map, selects a
		/// tab and resets ROI mode. With no ids found, a single placeholder tab with the default id
		/// is used and a rename to the default name is queued, so that name reaches the device on
		/// save.
		/// </summary>
		private void InitTabNames(ValueMap currentMap = null, bool updateValueMap = true)
		{
			if (currentMap != null)
			{
				try
				{
					StringBuilder map = new StringBuilder();
					foreach (ValueMapItem vmi in currentMap)
					{
						if (vmi.Value != "+")
						{
							if (map.Length > 0)
							{
								map.Append('|');
							}

							uint mapItemID;
							// A non-numeric value leaves 0, giving an entry "0=name".
							UInt32.TryParse(vmi.Value, out mapItemID);
							map.Append(mapItemID.ToString());
							map.Append('=');
							map.Append(vmi.DisplayString);
						}
					}
					SetOption("namelist", map.ToString());
				}
				catch (Exception) { }
			}


			try
			{
				VcaConfiguration currentConfig = null;
				// m_vcaConfig is used only when the video holds a configuration and it is a camera
				// trainer one; otherwise the external buffer is parsed.
				if (m_video != null && m_video.Vca.Config != null && m_video.Vca.Config.Configuration != null)
				{
					currentConfig = m_vcaConfig;
				}
				if (currentConfig == null || !currentConfig.IsCameraTrainer())
				{
					currentConfig = new VcaConfiguration(GetExternalConfiguration());
				}
				bool hasNext = true;
				bool emptyConfig = true;
				string mapdef = string.Format("{0}={1}", (1 << 16) + 1, s_newDetectorName);
				m_isDefaultDetector = true;
				// An Id of 0 is handled like an empty configuration: only the placeholder rename
				// task is queued and the maps are left as they were.
				if (currentConfig.Id != 0)
				{
					m_namemap.Clear();
					m_idmap.Clear();
					uint detectorsCount = 0;
					var profileNameTag = currentConfig.GetTags((int)VcaConfig.PluginTag.TAG_PLUGIN_PROFILE_NAME_GRP, (int)VcaConfig.Tags.TAG_CMN_DATA);
					if (profileNameTag != null)
					{
						foreach (var innerTag in profileNameTag)
						{
							var detectorName = (VcaSODDetectorName)innerTag;
							// The first id of a tag fixes the profile for all its ids. For
							// example, ids 131073 and 131074 both file under profile 2.
							uint id = detectorName.DetectorId.First() >> 16;
							m_namemap[detectorName.Name] = id;
							m_idmap[id] = detectorName;

							foreach (uint uid in detectorName.DetectorId)
							{
								detectorsCount++;
							}
						}
					}
					// hasNext is true below 16 ids in total; emptyConfig is true when no id was
					// found.
					hasNext = detectorsCount < s_maxDetectors;
					emptyConfig = detectorsCount == 0;
					StringBuilder map = new StringBuilder();
					int index = 1;
					// m_idmap is sorted, so tabs appear by ascending profile number, with one tab
					// per id.
					foreach (var entry in m_idmap)
					{
						var value = entry.Value;
						if (value != null)
						{
							foreach (uint uid in value.DetectorId)
							{
								if (map.Length > 0)
								{
									map.Append('|');
								}
								StringBuilder mapItem = new StringBuilder();
								mapItem.Append(uid);
								mapItem.Append('=');
								// An unnamed tag gets the default name of its profile, e.g. uid
								// 196609 gives "Detector 3". That tab is also selected and
								// announced with "changeTab" so the plugin receives the name.
								if (value.Name == "")
								{
									mapItem.Append(DefaultDetectorName(uid >> 16));
									string item = mapItem.ToString();
									map.Append(item);

									SetTabPage(uid);
									SetOption("changeTab", item);
								}
								else
								{
									mapItem.Append(value.Name);
									map.Append(mapItem.ToString());
								}
								++index;
							}
						}
					}
					if (map.Length > 0)
					{
						mapdef = map.ToString();
						m_isDefaultDetector = false;
					}
					else
					{
						// No ids in a non-empty configuration: return to the default id and queue
						// its default name.
						m_detectorid = DefaultDetectorID;
						m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, DefaultDetectorName(m_detectorid >> 16));
					}
				}
				else
				{
					m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, DefaultDetectorName(m_detectorid >> 16));
				}
				if (m_tab != null)
				{
					if (currentMap == null& updateValueMap)
					{
						m_tab.SetAttribute(s_valueMap, mapdef);
					}
					// A new tab is offered only when at least one detector exists and fewer than
					// 16 ids are used.
					hasNext &= !emptyConfig;
					if (updateValueMap& updateValueMap)
					{
						// Reading the value back makes m_detectorid follow whatever the tab
						// control actually selected.
						m_tab.ValueString = m_detectorid.ToString();
					}
					UInt32.TryParse(m_tab.ValueString, out m_detectorid);
					SetTabPage(m_detectorid);

					SetNextTabName(hasNext);
				}
				// Each rebuild leaves sample-editing mode with the button captioned "Edit ROI".
				m_roimode = false;
				GetSlave("ROI").ValueString = s_editRoi;
				SetOption("roi", m_roimode.ToString());
			}
			catch (Exception ex)
			{
				Log("InitTabNames Error: " + ex.Message);
			}
		}
		#endregion

		/// <summary>
		/// Fills the optional "Description" and "Link" slaves with translated texts; a slave that
		/// is not registered is skipped.
		/// </summary>
		private void UpdateDescription()
		{
			IDynControl idc = GetSlave("Description");
			if (idc != null)
			{
				idc.Reset();
				idc.AddValue(idc.Info.ID, tr(
				"Train the Camera Trainer detector to distinguish between objects to detect (positive samples, green) and irrelevant parts of the region of interest (negative samples, red). Training includes the following steps:" +
				"\n\n(1) Edit the region of interest (ROI)." +
				"\n(2) Define positive samples." +
				"\n(3) Add negative samples." +
				"\n(4) Check until samples are sufficient for desired detector performance." +
				"\n(5) Save the configuration to upload it into the camera."
				), null);
			}

			IDynControl idclink = GetSlave("Link");
			if (idclink != null)
			{
				idclink.Reset();
				idclink.AddValue(idclink.Info.ID, tr("Camera Trainer how-to videos|https://www.youtube.com/playlist?list=PLz97rFi-OzLfnkBiTZoSpOk5nT6AMDe1k"), null);
			}
		}

		#region Overrides

		/// <summary>
		/// Unhooks the tab handlers, disposes the timeline slave, clears the resolution and removes
		/// the temporary sample folder before the base cleanup.
		/// </summary>
		public override void Dispose()
		{
			if (m_tab != null)
			{
				m_tab.valueChanged -= OnValueChanged;
				m_tab.indexValueChanged -= Tab_indexValueChanged;
				m_tab = null;

				GetSlave("Timeline").Dispose();
			}

			m_samples = null;
			m_resX = 0;
			m_resY = 0;

			DeleteTmp();
			base.Dispose();
		}

		/// <summary>
		/// The base handles the attribute first. "width" is matched case-insensitively, and an
		/// unparsable value sets m_width to 0.
		/// </summary>
		public override void SetAttribute(string key, string val)
		{
			base.SetAttribute(key, val);

			string key_low = key.ToLower();

			if (key_low == "width")
			{
				Int32.TryParse(val, out m_width);
			}
		}

		/// <summary>
		/// VCA settings of the video captured on unfreeze and restored on freeze.
		/// </summary>
		LiveVideoBackup backup;

		/// <summary>
		/// Needs exactly one camera whose common capabilities are known and which has at least one
		/// video input; otherwise the control is locked with a message. It then starts two
		/// asynchronous reads, configuration and resolution, whose answers come back through
		/// AddValue or RWError.
		/// </summary>
		public override void LoadValues()
		{
			if (State == ControlState.Freeze)
			{
				return;
			}
			SetState(ControlState.Loading);

			IIoTarget targets = this.Info.IDynParentControl.IResourceView.Targets;
			GetSlave("Video").SetAttribute("ptzButtonVisible", false.ToString());
			if (targets.Devices == null || targets.Devices.Count() == 0)
			{
				LockControl(tr("No device selected."));
				SendEventValueReceived();
				return;
			}
			if (targets.Cameras.Count() > 1)
			{
				LockControl(tr("Multiselection"));
				return;
			}

			m_camera = targets.Cameras.First() as Britetec.VidosLite.ConfigManager.Resources.Devices.Camera;
			RcppTools.ConfCapabilityList caps;
			if (!m_camera.Device.Capabilities.TryGetCommon(out caps))
			{
				LockControl(tr("Device capability unknown."));
				SendEventValueReceived();
				return;
			}

			// Passes the control's disabled state on to the samples and tab slaves before loading.
			m_samples.AlwaysDisabled = AlwaysDisabled;
			if (m_tab != null)
			{
				m_tab.AlwaysDisabled = AlwaysDisabled;
			}

			//start loading camera trainer configuration
			if (m_camera.Device.Capabilities.VideoInputCount <= 0)
			{
				LockControl("Video input count is 0.");
				SendEventValueReceived();
				return;
			}
			m_valuesLoaded = 0;
			m_valuesToLoad = 2; // get live video and get VCA configuration

			var rcpp = m_camera.Device;

			rcpp.ReadDeviceValue(OpCode.T_VCA_CONFIG_SOD, (ushort)m_camera.ID, GetValueOptions());
			rcpp.ReadDeviceValue(OpCode.T_READ_SOD_RESOLUTION, (ushort)m_camera.ID, GetValueOptions());

			//end loading camera trainer configuration
		}

		/// <summary>
		/// Writes content to the named file, replacing it. Any exception is logged and false is
		/// returned.
		/// </summary>
		public bool ToFile(string name, byte[] content)
		{
			try
			{
				using (FileStream fs = new FileStream(name, FileMode.Create, FileAccess.Write))
				{
					fs.Write(content, 0, content.Length);
					fs.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				Error(ex.ToString());
			}
			return false;
		}

		/// <summary>
		/// True only when the VCA is Configured or Ready and its plugin id is the object detection
		/// plugin id built the same way as in CheckLoadedStatus and CreateSODConfig.
		/// </summary>
		private bool PluginAttached()
		{
			bool isAttached = false;
			if (m_video != null)
			{
				VcaConfigStates state = m_video.Vca.ConnectionState;
				isAttached = (state == VcaConfigStates.Configured || state == VcaConfigStates.Ready) && m_video.Vca.PluginId == (1 << 25 | (int)VcaConfig.PluginGroup.PLUGIN_SIMPLE_OBJECT_DETECTION);
			}
			return isAttached;
		}

		/// <summary>
		/// Runs after each read and on some VCA state transitions. Once both reads succeed but the
		/// plugin is not attached, it switches the video's VCA to the detector plugin and returns;
		/// the later state change calls back here through OnVcaStateChanged. Once attached,
		/// m_valuesToLoad is set to 0 while m_valuesLoaded stays at 2, so neither branch fires
		/// again until the counters are reset.
		/// </summary>
		private void CheckLoadedStatus()
		{
			Log(string.Format("SOD: Loaded Values: {0}/{1} - PluginAttached {2}", m_valuesLoaded, m_valuesToLoad, PluginAttached()));
			if (m_valuesToLoad == m_valuesLoaded && !ReadWriteError)
			{
				if (!PluginAttached())
				{
					if (m_video.Vca.PluginId != (1 << 25 | (int)VcaConfig.PluginGroup.PLUGIN_SIMPLE_OBJECT_DETECTION))
					{
						m_video.Vca.ViprocId = 0;
						m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll;
						m_video.Vca.VcaConfigDetectorMode = VcaConfig.DetectorModes.SodMode;
						m_video.Vca.SupportVcaConfig = true;
						if (m_video.LiveVideo != null)
						{
							m_video.LiveVideo.ContextMenuEnabled = true;
						}
						m_video.Vca.PluginId = 1 << 25 | (int)VcaConfig.PluginGroup.PLUGIN_SIMPLE_OBJECT_DETECTION;
						return;
					}
				}
				else
				{
					m_valuesToLoad = 0;
					// The size string is built from the decoded resolution, e.g. 1280 and 720 give
					// "1280x720"; SetSnapshot runs when the task ends.
					var task = m_video.Vca.SetSnapshot(m_video.LiveVideo, m_timeline, m_resX + "x" + m_resY);
					task.ContinueWith(SetSnapshot);
					InitTabNames();
					UpdateDescription();
					SetTabPage(this.m_detectorid);
					if (!m_isDefaultDetector)
					{
						LoadSamples();
					}
					m_video.Vca.PropertyPanel = m_video.Handle;
					SetState(ControlState.Loaded);
					m_timeline?.Play(0, false);
				}
			}
			else if (m_valuesToLoad > 0 && m_valuesToLoad == m_valuesLoaded)
			{
				m_valuesToLoad = 0;
				LockControl(NoReferenceImage);
			}
		}
		/// <summary>
		/// Receives the two read results. The configuration blob goes to SetConfiguration. The
		/// resolution is two big-endian 32-bit integers, e.g. bytes 00 00 05 00 00 00 02 D0 give
		/// 1280 by 720. Any id still triggers CheckLoadedStatus.
		/// </summary>
		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			if (State == ControlState.Freeze)
			{
				return;
			}

			Log("VCASod: " + id + " loaded");
			if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.T_VCA_CONFIG_SOD))
			{
				byte[] b = (byte[])val;
				SetConfiguration(b);

				m_valuesLoaded++;
			}
			else if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.T_READ_SOD_RESOLUTION))
			{
				byte[] r = (byte[])val;
				m_resX = (r[0] << 24) + (r[1] << 16) + (r[2] << 8) + (r[3]);
				m_resY = (r[4] << 24) + (r[5] << 16) + (r[6] << 8) + (r[7]);
				m_valuesLoaded++;
			}

			CheckLoadedStatus();
		}

		async private void Stop()
		{
			await System.Threading.Tasks.Task.Delay(400);
			m_timeline?.Play(0, false);
		}
		/// <summary>
		/// Queued tasks run first so renames and deletions reach the plugin and the sample folders
		/// before the configuration is read for writing. A delete task only removes the stored
		/// sample folder, because the tab was removed when it was queued. The confirmed write calls
		/// OnSaved.
		/// </summary>
		public override void SaveValues()
		{
			foreach (var task in m_tasks.Values)
			{
				switch (task.action)
				{
					case PreSaveTask.ActionType.Delete:
						DeleteSamples(task.id);
						break;
					case PreSaveTask.ActionType.Rename:
						Rename(task.id, task.name);
						break;
				}
			}
			m_tasks.Clear();
			var rcpp = m_camera.Device;


			rcpp.WriteDeviceValue(OpCode.T_VCA_CONFIG_INPUT_SOD, (ushort)m_camera.ID, GetConfiguration(), GetValueOptions(OnSaved));
			
			// The configuration is fetched again only to log its parsed form.
			var cfg = new VcaConfiguration(GetConfiguration());
			Log("Save: " + cfg.Print(10));
		}

		/// <summary>
		/// After the write is confirmed, the temporary samples are copied to the selected
		/// detector's stored folder and the changed flag is cleared.
		/// </summary>
		private void OnSaved(string id, object val, ValueOptions vo)
		{
			SaveSamples();
			IsValueChanged = false;
			SendEventValueSaved();
		}
		public override void ValueWritten(string id, ValueOptions vo)
		{
			if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.T_VCA_CONFIG_INPUT_SOD))
			{
				SetValueChanged();
				SendEventValueSaved();
			}
		}
		/// <summary>
		/// A failed read still counts as finished so the counters can meet. ReadWriteError blocks
		/// the success branch of CheckLoadedStatus.
		/// </summary>
		public override void RWError(string id, ValueOptions vo)
		{
			if (State == ControlState.Freeze)
			{
				return;
			}
			ReadWriteError = true;

			Log("SOD: RW Error: " + id);
			if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.T_VCA_CONFIG_SOD) || RcppTools.RcppUtil.IsEqualTag(id, OpCode.T_READ_SOD_RESOLUTION))
			{
				m_valuesLoaded++;
			}
			if (m_valuesLoaded == m_valuesToLoad)
			{
				m_valuesToLoad = 0;
				LockControl(NoReferenceImage);
			}
		}

		/// <summary>
		/// Clears pending tasks, tabs, samples, both maps and the counters. The "Not loaded." state
		/// is posted through Info.Sync rather than set directly.
		/// </summary>
		public override void Reset()
		{
			if (this.Control != null)
			{
				this.Control.Enabled = true;
			}
			m_tasks.Clear();
			m_tab?.Reset();
			ClearSamples();
			m_idmap.Clear();
			m_namemap.Clear();
			m_valuesLoaded = 0;
			m_valuesToLoad = 0;
			Info.Sync.BeginInvoke(new Action(() => SetErrorState("Not loaded.")));
			base.Reset();
		}

		/// <summary>
		/// After the base call, the handlers are detached first so a repeated unfreeze does not
		/// subscribe twice. Unfreezing captures the VCA settings into backup and hooks video and
		/// timeline events. Freezing restores the settings from backup, so freezing without an
		/// earlier unfreeze changes nothing. Without a live video, an error message is shown
		/// instead.
		/// </summary>
		public override void Freeze(bool on)
		{
			base.Freeze(on);
			if (m_video == null)
			{
				return; //unregistered
			}
			m_timeline = m_video.TimeLineControl;

			if (m_video.LiveVideo != null)
			{
				m_video.Vca.vcaStateChanged -= OnVcaStateChanged;
				m_video.LiveVideo.playbackChanged -= OnPlayback;
			}
			m_video.configurationChanged -= OnConfigurationChanged;
			if (m_timeline != null)
			{
				m_timeline.valueChanged -= OnTLControlEvent;
				m_timeline.beforeFreeze = null;
				m_timeline.afterFreeze = null;
				m_timeline.CameraTrainerSpecials = false;
			}

			if (m_video.LiveVideo == null)
			{
				AddErrorMessage(tr("Please change mode of displaying video."));
				SetErrorMessageInGroup(ParentControl);
			}
			else if (!on)
			{
				m_timeline?.Play(100, false);
				backup = new LiveVideoBackup(m_video.Vca);
				backup.ContextMenuEnabled = m_video.LiveVideo.ContextMenuEnabled;

				m_video.configurationChanged += OnConfigurationChanged;
				if (m_video.LiveVideo != null)
				{
					backup.FreezeFrame = m_video.LiveVideo.FreezeFrame;
					m_video.Vca.vcaStateChanged += OnVcaStateChanged;
					m_video.LiveVideo.playbackChanged += OnPlayback;
					m_video.LiveVideo.Vca.UseSnapshot = true;
				}
				if (m_timeline != null)
				{
					m_timeline.CameraTrainerSpecials = true;

					m_timeline.valueChanged += OnTLControlEvent;

					m_timeline.beforeFreeze = OnBeforeFreeze;
					m_timeline.afterFreeze = OnAfterFreeze;
				}
			}
			else if (backup != null)
			{
				m_video.Vca.ExternalConfig = null;
				m_video.Vca.PluginId = backup.PluginId;
				m_video.Vca.VcaConfigDetectorMode = backup.DetectorModes;
				m_video.Vca.UseSnapshot = backup.UseSnapshot;
				m_video.Vca.ViprocId = backup.ViprocID;
				m_video.Vca.SupportVcaConfig = backup.SupportVcaConfig;
				m_video.Vca.PropertyPanel = backup.PropertyPanel;
				m_video.Vca.VcaDisplayModes = backup.VcaDisplayModes;
				if (m_video.LiveVideo != null)
				{
					m_video.LiveVideo.FreezeFrame = backup.FreezeFrame;
					m_video.LiveVideo.ContextMenuEnabled = backup.ContextMenuEnabled;
				}
				backup = null;
			}
		}

		/// <summary>
		/// Only the first tab control registered is kept. Its handlers are removed before being
		/// added so that registering again does not double them.
		/// </summary>
		public override void RegisterControl(IDynControl iDynControl, string attributeName, string key)
		{
			base.RegisterControl(iDynControl, attributeName, key);
			if (key == "Name")
			{
				m_detectorName = iDynControl;
				if (m_detectorName.Control is Design.IxdalinStyle2018.TextBox)
				{
					(m_detectorName.Control as Design.IxdalinStyle2018.TextBox).ButtonClicked += DeleteDetectorClicked;
				}
			}
			else if (key == "Samples")
			{
				m_samples = iDynControl;
				m_samples.valueChanged += M_samples_valueChanged;
			}
			else if (key == "Video")
			{
				m_video = iDynControl.Control as DynSnapshotViewControl;
				if (m_video.LiveVideo == null)
				{
					m_video.Initialize(MonitorEncoder.MPEG, iDynControl, false);
				}
			}
			else if (s_tabControlAttributes.Contains(attributeName))
			{
				if (m_tab == null)
				{
					m_tab = (DynIndexTab)iDynControl;
					m_tab.valueChanged -= OnValueChanged;
					m_tab.valueChanged += OnValueChanged;
					m_tab.indexValueChanged -= OnTabChanged;
					m_tab.indexValueChanged += OnTabChanged;
					m_tab.indexValueChanged -= Tab_indexValueChanged;
					m_tab.indexValueChanged += Tab_indexValueChanged;
					m_tab.DControl.GetTabIcon = GetIcon;
				}
			}
		}
		/// <summary>
		/// Each slot is cleared only when the deregistered control is the one stored there.
		/// </summary>
		public override void DeregisterControl(IDynControl iDynControl, string attributeName, string key)
		{
			base.DeregisterControl(iDynControl, attributeName, key);

			if (key == "Name" && m_detectorName == iDynControl)
			{
				if (m_detectorName.Control is Design.IxdalinStyle2018.TextBox)
				{
					(m_detectorName.Control as Design.IxdalinStyle2018.TextBox).ButtonClicked -= DeleteDetectorClicked;
				}
				m_detectorName = null;
			}
			else if (key == "Samples" && m_samples == iDynControl)
			{
				m_samples.valueChanged -= M_samples_valueChanged;
				m_samples = null;
			}
			else if (key == "Video" && m_video == iDynControl.Control)
			{
				m_video = null;
			}
			else if (s_tabControlAttributes.Contains(attributeName) && m_tab == iDynControl)
			{
				m_tab.valueChanged -= OnValueChanged;
				m_tab.indexValueChanged -= Tab_indexValueChanged;
				m_tab.DControl.GetTabIcon = null;
				m_tab = null;
			}
		}
		#endregion

		/// <summary>
		/// The "+" add tab has no icon. A numeric key picks a colour by profile number minus one
		/// and shows the number, e.g. key 196609 gives profile 3 and colour index 2. A key below
		/// 65536 gives profile 0, and the unsigned subtraction wraps past the colour table length,
		/// so it falls through to the white-on-blue text icon.
		/// </summary>
		private DynIndexTabControl.TabIcon GetIcon(int index, string key, string displayValue)
		{
			if (key == "+")
			{
				return null;
			}
			uint keyint;
			if (UInt32.TryParse(key, out keyint))
			{
				var id = keyint >> 16;
				var colorIndex = id - 1;
				if (colorIndex < DynIndexTabControl.IxdalinIconColors.Length)
				{
					return new DynIndexTabControl.TabIcon(DynIndexTabControl.IxdalinIconColors[colorIndex], id.ToString(), false);
				}
			}
			return new DynIndexTabControl.TabIcon(Color.White, Design.IxdalinColors2.IxdalinDarkBlue, displayValue, false);
		}

		/// <summary>
		/// Tells the plugin which tab is active and copies that tab's display name into the name
		/// slave, or clears the slave when the id is not in the value map.
		/// </summary>
		private void SetTabPage(uint id)
		{
			SetOption("tabpage", id.ToString());
			if (m_detectorName != null)
			{
				if (m_tab != null)
				{
					ValueMap vm = m_tab.ValueMap;
					if (vm != null)
					{
						ValueMapItem vmi = vm.GetItem(id.ToString());
						if (vmi != null)
						{
							m_detectorName.ValueString = vmi.DisplayString;
							return;
						}
					}
				}
				m_detectorName.ValueString = String.Empty;
			}
		}


		/// <summary>
		/// After "learn", GetConfiguration copies the plugin's updated buffer into
		/// ExternalConfiguration; its return value is not needed here.
		/// </summary>
		private void Learn()
		{
			SetOption("learn", m_detectorid.ToString());
			GetConfiguration();
		}

		/// <summary>
		/// Re-selects the current tab in the plugin before it imports the edited samples.
		/// </summary>
		private void M_samples_valueChanged(IDynControl idc)
		{
			SetTabPage(m_detectorid);
			ImportSamples();
		}
		/// <summary>
		/// Ignored while the parent is frozen. Stopped video shows the full overlay mask. Playing
		/// video removes the listed flags by XOR against the full mask, and live mode also removes
		/// the timestamp and forensics level.
		/// </summary>
		private void OnPlayback(bool active)
		{
			if (m_video.ParentDynControl != null && m_video.ParentDynControl.State == ControlState.Freeze)
			{
				return;
			}
			if (m_video.LiveVideo != null)
			{
				m_video.LiveVideo.FreezeWithVCA = false;
			}
			if (!active)
			{
				m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll;
			}
			else
			{
				var status = m_timeline?.GetStatus();
				if (status.Mode == TLModeEn.LiveVideo)
				{
					m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll ^ VcaDisplayModes.GridOverlay ^ VcaDisplayModes.FrameNumber ^ VcaDisplayModes.Timestamp ^ VcaDisplayModes.ForensicsLevel;
				}
				else
				{
					m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll ^ VcaDisplayModes.GridOverlay ^ VcaDisplayModes.FrameNumber;
				}
			}
		}

		private void OnConfigurationChanged(bool valueChanged)
		{
			if (State == ControlState.Loaded)
			{
				SetValueChanged();
			}
		}


		/// <summary>
		/// These four transitions into Ready or Configured retry CheckLoadedStatus, which completes
		/// a load waiting for the plugin switch.
		/// </summary>
		private void OnVcaStateChanged(Ixdalin.VideoSDK.Live.VcaConfigStates state)
		{
			if (m_lastState == VcaConfigStates.TransitingOff && state == VcaConfigStates.Ready ||
				m_lastState == VcaConfigStates.Configured && state == VcaConfigStates.Configured ||
				m_lastState == VcaConfigStates.Ready && state == VcaConfigStates.Configured ||
				m_lastState == VcaConfigStates.Configured && state == VcaConfigStates.Ready
				)
			{
				CheckLoadedStatus();
			}
			if (state != VcaConfigStates.TransitingOn)
				m_lastState = state;
		}

		/// <summary>
		/// An unparsable tab value gives id 0.
		/// </summary>
		private void Tab_indexValueChanged(IDynControl idc, ValueChangedAction action, System.ComponentModel.CancelEventArgs cancelEventArgs)
		{
			UInt32.TryParse(idc.ValueString, out m_detectorid);
			SetTabPage(m_detectorid);
			if (!m_isDefaultDetector)
			{
				LoadSamples();
			}
		}

		/// <summary>
		/// Queues a delete for the selected id, replacing any pending rename, tells the plugin, and
		/// removes the whole profile (id &gt;&gt; 16) from m_idmap. When the plugin then returns no
		/// name list, a placeholder tab with the default id replaces the tabs, the samples are
		/// cleared and "Save needed." is shown.
		/// </summary>
		private void DeleteDetectorClicked(Design.IxdalinStyle2018.TextBox.ButtonInfo obj)
		{
			m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Delete, m_detectorid, "");
			SetOption("deleteTab", m_detectorid.ToString());
			string namelist = GetOption("nameList");
			m_idmap.Remove(m_detectorid >> 16);
			bool emptyConfig = namelist == null;
			if (emptyConfig)
			{
				m_detectorid = (1 << 16) + 1;
				namelist = string.Format("{0}={1}", m_detectorid, s_newDetectorName);
				SetOption("reset", m_detectorid.ToString());
				m_detectorName.ValueString = s_newDetectorName;
				ClearSamples();
				Info.Sync.BeginInvoke(new Action(() => SetErrorState("Save needed.")));
			}
			m_tab.SetAttribute(s_valueMap, namelist);
			SetNextTabName(!emptyConfig);
			IsValueChanged = true;
		}

		/// <summary>
		/// Removed behaves like the delete button. Added selects and announces the new tab,
		/// rebuilds tab state without replacing the value map, then resets and clears samples.
		/// TextChanged queues a rename only when the name differs from the one read from the
		/// configuration. Changed returns before SetValueChanged; for the other actions, exceptions
		/// are swallowed and the page is marked changed.
		/// </summary>
		private void OnTabChanged(IDynControl idc, ValueChangedAction action, System.ComponentModel.CancelEventArgs cancelEventArgs)
		{
			ValueMap vm = m_tab.ValueMap;
			ValueMapItem vmi = vm?.GetItem(m_tab.ValueString);
			if (vm == null)
			{
				return;
			}
			try
			{
				switch (action)
				{
					case ValueChangedAction.Changed:
						return;
					case ValueChangedAction.Removed:
						DeleteDetectorClicked(null);
						break;
					case ValueChangedAction.Added:
						Info.Sync.BeginInvoke(new Action(() => SetErrorState("")));
						SetTabPage(vmi.ValueAsUInt);
						SetOption("changeTab", string.Format("{0}={1}", vmi.Value, vmi.DisplayString));
						InitTabNames(null, false);
						SetOption("reset", m_detectorid.ToString());
						ClearSamples();
						break;
					case ValueChangedAction.TextChanged:
						var name = vm.DisplayString(m_detectorid.ToString());
						var origName = m_idmap.ContainsKey(m_detectorid >> 16) ? m_idmap[m_detectorid >> 16].Name : "";
						if (name != origName)
						{
							m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, name);
						}
						break;
				}
			}
			catch (Exception)
			{
			} 
			SetValueChanged();
		
		}

		/// <summary>
		/// Edits to the name slave queue a rename when they differ from the tab's current caption.
		/// The key then selects the button action.
		/// </summary>
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			string key = GetKey(iDynControl);
			base.OnValueChanged(iDynControl);
			if (iDynControl == m_detectorName)
			{
				string name = iDynControl.ValueString;
				string origValue = String.Empty;
				if (m_tab.ValueMap.GetItem(m_tab.ValueString) != null)
				{
					origValue = m_tab.ValueMap.GetItem(m_tab.ValueString).DisplayString;
				}

				if (name != origValue)
				{
					m_tasks[m_detectorid] = new PreSaveTask(PreSaveTask.ActionType.Rename, m_detectorid, name);
					SetValueChanged();
				}
			}

			Log("VCAPlugin: OnValueChanged(" + key + ")");
			string value = iDynControl.ValueString;
			switch (key)
			{
				case "AddNeg":
					SetOption("generate", "0");
					break;
				case "MarkNeg":
					SetOption("markAll", "0");
					break;
				// Clears the view, imports the edited samples, condenses and relearns the current
				// detector, then exports so the samples slave shows the result.
				case "Condense":
					SetOption("clear", "");
					ImportSamples();
					SetOption("condense", m_detectorid.ToString());
					Learn();
					ExportSamples();
					break;
				case "Learn":
					ImportSamples();
					Learn();
					ExportSamples();
					break;
				// Each press flips between ROI editing and sample editing; the caption names the
				// mode the next press switches to.
				case "ROI":
					IDynControl slave = GetSlave("ROI");
					m_roimode = !m_roimode;
					SetOption("roi", m_roimode.ToString());
					if (m_roimode)
					{
						slave.Control.Text = s_editSamples;
					}
					else
					{
						slave.Control.Text = s_editRoi;
					}
					break;
				case "Reset":
					SetOption("reset", m_detectorid.ToString());
					ClearSamples();
					SetValueChanged();
					break;
				// Writes the current configuration blob to the chosen file; a null or empty blob
				// writes nothing.
				case "Save":
					SaveFileDialog saveFileDialog = new SaveFileDialog();
					saveFileDialog.Filter = "configuration files (*.sod)|*.sod|All files (*.*)|*.*";
					saveFileDialog.FileName = "vca_config.sod";
					if (saveFileDialog.ShowDialog() == DialogResult.OK)
					{
						string file = saveFileDialog.FileName;
						byte[] config = GetConfiguration();
						if (config != null && config.Length != 0)
						{
							try
							{
								FileStream fs = new FileStream(file, FileMode.Create);
								fs.Write(config, 0, config.Length);
								fs.Close();
							}
							catch (Exception ex)
							{
								Logger.LogError("Save SOD configuration: " + ex.Message);
							}
						}
					}
					break;
				// Reads the whole file. A file whose configuration Id differs from the current one
				// is rejected with a message. Otherwise the blob is applied, the tabs rebuilt and
				// the samples view refreshed.
				case "Load":
					OpenFileDialog od = new OpenFileDialog();
					od.Filter = "configuration files (*.sod)|*.sod|All files (*.*)|*.*";
					if (od.ShowDialog() != DialogResult.OK)
					{
						break;
					}
					string filename = od.FileName;
					byte[] loaded = null;
					try
					{
						FileStream fs = new FileStream(filename, FileMode.Open);
						loaded = new byte[fs.Length];
						fs.Read(loaded, 0, (int)fs.Length);
						fs.Close();
					}
					catch (Exception ex)
					{
						var response = Dialogs.TopMostMessageBox.Show(tr("Loading of the SOD configuration file failed.") + "\n"
							+ ex.Message + "\n" + tr("Click 'OK' to continue."), tr("SOD Configuration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						loaded = null;

						Logger.LogError("Load SOD configuration: " + ex.Message);
					}
					if (loaded != null)
					{
						try
						{
							VcaConfiguration currentConfig = new VcaConfiguration(GetConfiguration());
							VcaConfiguration newConfig = new VcaConfiguration(loaded);
							uint newConfigId = newConfig.Id;
							uint currentConfigId = currentConfig.Id;
							if (newConfigId != currentConfigId)
							{
								var response = Dialogs.TopMostMessageBox.Show(tr("Loading of the SOD configuration file failed.") + "\n"
									+ tr("The selected file is SOD configuration file.") + "\n" + tr("Click 'OK' to continue."), tr("SOD Configuration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
								// Thrown so the catch below logs both ids in hex and skips
								// applying the file.
								throw new Exception(currentConfigId.ToString("X") + ": Cannot load config id " + newConfigId.ToString("X") + "!");
							}
							SetConfiguration(loaded);
							InitTabNames();
							GetSamples();
							SetValueChanged();
						}
						catch (Exception ex)
						{
							Logger.LogError("Load SOD configuration: " + ex.Message);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Before the timeline freezes a frame, the grid and frame-number overlays are removed.
		/// </summary>
		private void OnBeforeFreeze(bool freeze, TLStatus status, TLControlEventArgs controlEventArgs)
		{
			if (freeze)
			{
				m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll ^ VcaDisplayModes.GridOverlay ^ VcaDisplayModes.FrameNumber;
			}
		}

		/// <summary>
		/// A frozen frame shows the full mask. Resuming live play also drops the timestamp and
		/// forensics overlays; other resumes drop only the grid and frame number.
		/// </summary>
		private void OnAfterFreeze(bool freeze, TLStatus status, TLControlEventArgs controlEventArgs)
		{
			if (freeze)
			{
				m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll;
			}
			else
			{
				if (status.Mode == TLModeEn.LiveVideo && controlEventArgs.Control == ControlEn.Play)
				{
					m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll ^ VcaDisplayModes.GridOverlay ^ VcaDisplayModes.FrameNumber ^ VcaDisplayModes.Timestamp ^ VcaDisplayModes.ForensicsLevel;
				}
				else
				{
					m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll ^ VcaDisplayModes.GridOverlay ^ VcaDisplayModes.FrameNumber;
				}
			}
		}


		/// <summary>
		/// liveVideo is true when a timeline status exists and reports not playing. A recording
		/// change saves the page if it has changed values, otherwise reloads it when values differ.
		/// While stopped, a mouse-down clears the drawing and a mouse-up or Stop takes a new
		/// snapshot. While playing, ROI and AddNeg are disabled.
		/// </summary>
		private void OnTLControlEvent(TLControlEventArgs controlEventArgs)
		{
			if (controlEventArgs == null)
			{
				return;
			}
			Log(controlEventArgs.Control.ToString() + " " + controlEventArgs.Action.ToString() + ", Mode:" + controlEventArgs.Status.Mode.ToString() + ", Play:" + controlEventArgs.Status.Play.ToString() + ", BackFwStatus:" + controlEventArgs.Status.BackFwStatus.ToString());

			var status = m_timeline?.GetStatus();
			bool liveVideo = (status != null) ? !status.Play : false;

			if (controlEventArgs.Control == ControlEn.Recording && controlEventArgs.Action == ControlActionEn.Change)
			{
				SetTabPage(m_detectorid);
				LogicDynTabPage ldtp = (this.Info.IDynParentControl as LogicDynTabPage);
				bool loadValues = State != ControlState.Loading && ldtp != null && ldtp.ValuesChanged();
				bool saveValues = State != ControlState.Loading && ldtp != null && ldtp.CheckChangedValues(true);
				if (saveValues)
				{
					ldtp.SaveValues(null);
				}
				else if (loadValues)
				{
					ldtp.LoadValues(null);
				}
			}

			if (controlEventArgs.Control == ControlEn.LiveVideo && controlEventArgs.Action == ControlActionEn.MouseDown)
			{
				// Restarts the load counters expecting one value.
				m_valuesToLoad = 1;
				m_valuesLoaded = 0;
			}

			if (liveVideo)
			{
				if (controlEventArgs.Action == ControlActionEn.MouseDown)
				{
					SetOption("clear", "");
				}

				if (controlEventArgs.Action == ControlActionEn.MouseUp || controlEventArgs.Control == ControlEn.Stop)
				{
					var task = m_video.Vca.SetSnapshot(m_video.LiveVideo, m_timeline, m_resX + "x" + m_resY);
					task.ContinueWith(SetSnapshot);
				}
			}
			else
			{
				this.GetSlave("ROI").AlwaysDisabled = true;
				this.GetSlave("AddNeg").AlwaysDisabled = true;
			}
			if (controlEventArgs.Control == ControlEn.Play)
			{
				SetOption("clear", "");
			}
		}

		/// <summary>
		/// An empty name does nothing. If another profile already has the name, the detector joins
		/// it with the first free sub-index, e.g. profile 2 holding 131073 and 131074 gives 131075.
		/// Otherwise a detector that shares its profile with other ids moves to m_newProfileKey. A
		/// changed id moves the stored sample folder and the selection with it, and "changeTab"
		/// sends the final id and name.
		/// </summary>
		private void Rename(uint id, string name)
		{
			uint new_id = id;
			if (!string.IsNullOrEmpty(name))
			{
				uint profileKey;
				VcaSODDetectorName detectorName = null;
				if (m_namemap.TryGetValue(name, out profileKey) && m_idmap.TryGetValue(profileKey, out detectorName))
				{
					var ids = new List<uint>(detectorName.DetectorId);
					new_id = (profileKey << 16) + 1;
					for (int j = 0; j < s_maxDetectors; ++j)
					{
						if (!ids.Contains(new_id))
						{
							break;
						}
						new_id++;
					}
				}
				else
				{
					profileKey = id >> 16;
					if (m_idmap.TryGetValue(profileKey, out detectorName))
					{
						if (detectorName.DetectorId.Length > 1)
						{
							new_id = m_newProfileKey;
						}
					}
				}
				if (new_id != id)
				{
					MoveSamples(id, new_id);
					if (m_detectorid == id)
					{
						m_detectorid = new_id;
					}
				}

				SetOption("changeTab", new_id.ToString() + '=' + name);
			}
		}


		/// <summary>
		/// Wraps a configuration blob for the video control with the detector plugin id and mode.
		/// The full overlay mask is set only when a timeline exists and is stopped.
		/// </summary>
		private LiveVideoConfig CreateSODConfig(byte[] config)
		{
			LiveVideoConfig cfg = new LiveVideoConfig();
			cfg.Options = new Dictionary<string, string>();
			cfg.PluginID = 1 << 25 | (int)VcaConfig.PluginGroup.PLUGIN_SIMPLE_OBJECT_DETECTION;
			if (m_timeline != null && !m_timeline.IsPlaying)
			{
				cfg.VcaDisplayModes = VcaDisplayModes.MaskAll;
			}
			cfg.DetectorModes = VcaConfig.DetectorModes.SodMode;
			cfg.SupportVcaConfig = true;
			cfg.ContextMenuEnabled = true;
			cfg.ByteConfig = config;

			return cfg;
		}

		/// <summary>
		/// Returns null when there is no video or the call throws.
		/// </summary>
		private string GetOption(string key)
		{
			try
			{
				if (m_video != null)
				{
					return m_video.Vca.Config.GetOption(key);
				}
				return null;
			}
			catch (Exception ex)
			{
				Error("GetOption (" + key + ") : " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Does nothing until both video and timeline are set; m_timeline is assigned in Freeze.
		/// While stopped, the display is invalidated and a redraw is requested so the change shows
		/// on the still frame.
		/// </summary>
		private void SetOption(string key, string value)
		{
			try
			{
				if (m_video != null && m_timeline != null)
				{
					Log("SetOption (" + key + ") : " + value);
					m_video.Vca.Config.SetOption(key, value);
					if (!m_timeline.IsPlaying)
					{
						LiveVideo liveVideo = m_video.LiveVideo as LiveVideo;
						if (liveVideo != null && liveVideo.Display != null)
						{
							liveVideo.Display.Invalidate();
							SendMessage(liveVideo.Display.Handle, WM_SETREDRAW, true, 0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Error("SetOption (" + key + ") : " + ex.Message);
			}
		}

		/// <summary>
		/// Copies the plugin's current configuration buffer into ExternalConfiguration and returns
		/// it. If reading fails, the previous ExternalConfiguration is returned.
		/// </summary>
		private byte[] GetConfiguration()
		{
			if (m_video == null)
			{
				Error("Video not available");
				return null;
			}

			try
			{
				var resultCfg = m_video.Vca.Config.Configuration;
				if (m_video != null && resultCfg != null)
				{
					m_video.Vca.ExternalConfiguration = resultCfg.Buffer;
				}
			}
			catch (Exception ex)
			{
				Error("Cannot get config: " + ex.Message);
			}

			return m_video.Vca.ExternalConfiguration;
		}

		/// <summary>
		/// Returns the stored buffer without refreshing it from the plugin.
		/// </summary>
		private byte[] GetExternalConfiguration()
		{
			if (m_video == null)
			{
				Error("Video not available");
				return null;
			}

			return m_video.Vca.ExternalConfiguration;
		}

		/// <summary>
		/// A null blob, one shorter than 8 bytes or one of all zeros is replaced by a fixed 8-byte
		/// blob before parsing. The parsed result is kept in m_vcaConfig and passed on to the video
		/// control.
		/// </summary>
		private void SetConfiguration(byte[] value)
		{
			if (m_video == null)
			{
				return;
			}
			try
			{
				if (value == null || value.Length < 8 || value.All(x => x == 0))
				{
					Log("Info: Empty Camera Trainer configuration!");
					value = new byte[] { 0x02, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00 };
				}
				m_vcaConfig = new VcaConfiguration(value);
				Log("SetConfiguration: " + m_vcaConfig.Print(40));

				m_video.SetValue("", CreateSODConfig(value), null);
			}
			catch (Exception ex)
			{
				var cfg = new VcaConfiguration(value);
				Error("SetConfiguration : " + ex.ToString() + "\n" + cfg.Print(10));
			}
		}

		/// <summary>
		/// Translated "Detector", a space and the number, e.g. 3 gives "Detector 3".
		/// </summary>
		private string DefaultDetectorName(uint id)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(tr("Detector"));
			sb.Append(" ");
			sb.Append(id);
			return sb.ToString();
		}

		/// <summary>
		/// Runs on the UI thread after a successful snapshot. ROI and AddNeg are enabled only when
		/// the timeline reports not playing; a missing timeline or status compares null with false
		/// and leaves them disabled.
		/// </summary>
		private void SetSnapshotDelegate()
		{
			SetErrorState(null);

			if (!AlwaysDisabled)
			{
				bool stopped = m_timeline?.GetStatus()?.Play == false;
				GetSlave("ROI").AlwaysDisabled = !stopped;
				GetSlave("AddNeg").AlwaysDisabled = !stopped;
				this.SetOption("roi", m_roimode.ToString());
			}
		}

		/// <summary>
		/// The snapshot task's continuation is not bound to the UI thread, so both outcomes are
		/// posted through Info.Sync.
		/// </summary>
		private void SetSnapshot(System.Threading.Tasks.Task<bool> taskResult)
		{
			if (taskResult.Result)
			{
				this.Info.Sync.BeginInvoke(new Action(SetSnapshotDelegate));
			}
			else
			{
				this.Info.Sync.BeginInvoke(new Action(() => SetErrorState(tr("No video snapshot available!"))));
			}
		}

		/// <summary>
		/// A non-empty error disables every registered DynButton and the samples slave, unless the
		/// control is disabled anyway. While stopped, it also hides all overlays (0) on error or
		/// shows the full mask otherwise.
		/// </summary>
		private void SetErrorState(string error)
		{
			bool disabled = !String.IsNullOrEmpty(error);
			if (!AlwaysDisabled)
			{
				foreach (var dc in this.m_registeredControlsByKey)
				{
					IDynControl idc = dc.Value;
					if (idc is DynButton)
					{
						idc.AlwaysDisabled= disabled; 
					}
				}
				if (m_samples != null)
				{
					m_samples.AlwaysDisabled = disabled;
				}
			}



			if (m_video != null && m_timeline != null && m_video != null && !m_timeline.IsPlaying)
			{
				if (disabled)
				{
					m_video.Vca.VcaDisplayModes = 0;
				}
				else
				{
					m_video.Vca.VcaDisplayModes = VcaDisplayModes.MaskAll;
				}
			}
		}
		/// <summary>
		/// Offers the lowest profile number from 1 to 16 not in m_idmap, e.g. with profiles 1 and 2
		/// used: "Detector 3" and key 196609. With hasNext false or no free profile, the caption is
		/// empty and the key keeps its last value.
		/// </summary>
		private void SetNextTabName(bool hasNext)
		{
			nextProfileName = string.Empty;
			if (m_tab != null)
			{
				nextProfileName = string.Empty;
				if (hasNext)
				{
					
					for (uint i = 1; i < s_maxDetectors+1; ++i)
					{
						if (!m_idmap.ContainsKey(i))
						{
							nextProfileName = DefaultDetectorName(i);
							m_newProfileKey = (i << 16) + 1;
							break;
						}
					}
				}
				m_tab.SetAttribute(s_canAddTab, hasNext.ToString().ToLowerInvariant());
				m_tab.SetAttribute(s_newTabName, nextProfileName);
				m_tab.SetAttribute(s_newValueMapKey, m_newProfileKey.ToString());
			}
		}

		#region Camera Trainer 
		private void ClearSamples()
		{
			m_samples?.Reset();
			DeleteTmp();
		}

		/// <summary>
		/// Resets the samples view and recreates the temporary folder empty. The plugin then writes
		/// its samples there, and the view is pointed at it.
		/// </summary>
		private void ExportSamples()
		{
			m_samples.Reset();
			string epath = GetImagePath();
			DeleteTmp();
			try
			{
				Directory.CreateDirectory(epath);
				SetOption("export", epath);
			}
			catch (Exception ex)
			{
				Error("Exception while export samples: " + ex.Message);
			}

			GetSamples();
		}

		/// <summary>
		/// Points the samples slave at the temporary folder.
		/// </summary>
		private void GetSamples()
		{
			string path = GetImagePath();
			if (m_samples != null)
			{
				m_samples.Set("images", path);
			}
		}

		/// <summary>
		/// The samples slave saves its edits first, then the plugin reads the samples from the
		/// temporary folder.
		/// </summary>
		private void ImportSamples()
		{
			if (m_samples != null)
			{
				m_samples.SaveValues();
			}
			SetOption("import", GetImagePath());
			SetValueChanged();
		}

		Camera m_camera;

		/// <summary>
		/// Replaces the temporary folder with a copy of the selected detector's stored folder. If
		/// no stored folder exists, the temporary folder is left absent. Target paths come from
		/// text replacement of the source path prefix.
		/// </summary>
		private void LoadSamples()
		{
			string path_src = GetOrigPath();
			string path_dest = GetImagePath();
			try
			{
				if (Directory.Exists(path_dest))
				{
					Directory.Delete(path_dest, true);
				}
			}
			catch (Exception ex)
			{
				Error("LoadSamples(): " + ex.Message);
			}
			try
			{
				if (Directory.Exists(path_src))
				{
					foreach (string dirPath in Directory.GetDirectories(path_src, "*", SearchOption.AllDirectories))
					{
						Directory.CreateDirectory(dirPath.Replace(path_src, path_dest));
					}

					//Copy all the files & Replaces any files with the same name
					foreach (string newPath in Directory.GetFiles(path_src, "*.*", SearchOption.AllDirectories))
					{
						File.Copy(newPath, newPath.Replace(path_src, path_dest), true);
					}
				}
			}
			catch (Exception ex)
			{
				Error("LoadSamples(): " + ex.Message);
			}
			GetSamples();
		}

		/// <summary>
		/// Mirror of LoadSamples: the stored folder of the selected detector is replaced by a copy
		/// of the temporary folder.
		/// </summary>
		private void SaveSamples()
		{
			string path_src = GetImagePath();
			string path_dest = GetOrigPath();
			try
			{
				if (Directory.Exists(path_dest))
				{
					Directory.Delete(path_dest, true);
				}
			}
			catch (Exception ex)
			{
				Error("SaveSamples(): " + ex.Message);
			}
			try
			{
				if (Directory.Exists(path_src))
				{
					foreach (string dirPath in Directory.GetDirectories(path_src, "*", SearchOption.AllDirectories))
					{
						Directory.CreateDirectory(dirPath.Replace(path_src, path_dest));
					}

					//Copy all the files & Replaces any files with the same name
					foreach (string newPath in Directory.GetFiles(path_src, "*.*", SearchOption.AllDirectories))
					{
						File.Copy(newPath, newPath.Replace(path_src, path_dest), true);
					}
				}
			}
			catch (Exception ex)
			{
				Error("SaveSamples(): " + ex.Message);
			}
		}

		private void DeleteSamples(uint detectorid)
		{
			string path = GetOrigPath(detectorid);
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
			catch (Exception ex)
			{
				Error("DeleteSamples(): " + ex.Message);
			}
		}

		private void DeleteTmp()
		{
			string path = GetImagePath();
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
			catch (Exception ex)
			{
				Error("DeleteTmp(): " + ex.Message);
			}
		}

		/// <summary>
		/// Directory.Move fails when the destination already exists; that error is only logged.
		/// </summary>
		private void MoveSamples(uint detectorid, uint newdetectorid)
		{
			string src_path = GetOrigPath(detectorid);
			string dest_path = GetOrigPath(newdetectorid);
			try
			{
				if (Directory.Exists(src_path))
				{
					Directory.Move(src_path, dest_path);
				}
			}
			catch (Exception ex)
			{
				Error("MoveSamples(): " + ex.Message);
			}
		}

		private string GetOrigPath()
		{
			return GetOrigPath(m_detectorid);
		}

		private string GetOrigPath(uint detectorid)
		{
			return GetOrigPath(m_camera, detectorid);
		}

		/// <summary>
		/// Camera folder, target profile, then the detector id in lowercase hex, e.g. 65537 gives
		/// "10001".
		/// </summary>
		public static string GetOrigPath(Camera cam, uint detectorid)
		{
			var builder = GetOrigPath(cam);
			builder.Append('\\');
			builder.Append(detectorid.ToString("x"));
			string fpath = builder.ToString();
			return fpath;
		}

		public static StringBuilder GetOrigPath(Camera cam)
		{
			StringBuilder builder = SnapshotUtil.FindCamPath(cam);
			builder.Append('\\');
			builder.Append(cam.Lock.TargetProfile);
			return builder;
		}

		/// <summary>
		/// The same "tmp" folder is used for every detector, which is why LoadSamples and
		/// ExportSamples empty it first.
		/// </summary>
		private string GetImagePath()
		{
			string fpath = Config.CameraTrainerPath + '\\' + "tmp";
			return fpath;
		}
		#endregion


		private static string NoReferenceImage = tr("No raw image can be loaded");
		/// <summary>
		/// One queued rename or delete; name is unused for deletes.
		/// </summary>
		public class PreSaveTask
		{
			public ActionType action;
			public uint id;
			public string name;

			public PreSaveTask(ActionType action, uint id, string name)
			{
				this.action = action;
				this.id = id;
				this.name = name;
			}
			public enum ActionType { Delete, Rename };
		}

		/// <summary>
		/// VCA settings taken at unfreeze. FreezeFrame and ContextMenuEnabled are filled in by
		/// Freeze from the live video.
		/// </summary>
		private class LiveVideoBackup
		{
			public uint PluginId;
			public VcaConfig.DetectorModes DetectorModes;
			public bool UseSnapshot;
			public uint ViprocID;
			public bool SupportVcaConfig;
			public bool FreezeFrame;
			public IntPtr PropertyPanel;
			public bool ContextMenuEnabled;
			public VcaDisplayModes VcaDisplayModes;

			public LiveVideoBackup(ConfigHelper cfg)
			{
				this.PluginId = cfg.PluginId;
				this.DetectorModes = cfg.VcaConfigDetectorMode;
				this.VcaDisplayModes = cfg.VcaDisplayModes;
				this.UseSnapshot = cfg.UseSnapshot;
				this.ViprocID = cfg.GetViprocID();
				this.SupportVcaConfig = cfg.SupportVcaConfig;
				this.PropertyPanel = cfg.PropertyPanel;
			}
		}
		/// <summary>
		/// Last configuration parsed by SetConfiguration; InitTabNames prefers it when it is a
		/// camera trainer configuration.
		/// </summary>
		VcaConfiguration m_vcaConfig;
	}
}
