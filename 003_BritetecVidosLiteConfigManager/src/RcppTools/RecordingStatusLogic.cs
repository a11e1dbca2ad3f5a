/*
 * Tracks the recording state of a set of video devices and turns it into an icon, an LED grid and
 * tooltip text shown by an IRecordingStatusControl parent. SetParent must come first, as most
 * members call the parent; Initiate then sizes a per-device LED matrix, takes the grid layout from
 * the first device and, when Fw40 is set, subscribes to a new RecordingStatus. CheckStatus gathers
 * hard-disk error bitmasks and scheduler state; with Fw40 it calls Read, whose StatusRead event
 * runs OnStatusRead and then OnStatusReadBase to rebuild tooltip and LEDs. Without Fw40 the icon
 * comes from per-partition storage-used values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class RecordingStatusLogic
	{
		/// <summary>
		/// Per-device LED matrix of LedStatusEn values stored as bytes, indexed [recording index -
		/// 1, camera - 1]; Initiate allocates two rows by VideoInputCount columns. Code here locks
		/// on the dictionary object itself, so replacing it through LedBarStatus also changes the
		/// lock object.
		/// </summary>
		private Dictionary<IDevice, byte[,]>	m_ledBarStatus		= new Dictionary<IDevice, byte[,]>();
		private DisplayModeEn					m_displayMode;
		private string							m_toolTipText		= "";
		private string							m_toolTipNotifier	= "";
		private bool							m_cumulativeLED;
		private bool							m_toolTipEnabled	= true;
		/// <summary>
		/// Colour for each LED state, indexed by the LedStatusEn value and filled in the
		/// constructor.
		/// </summary>
		private Color[]							m_ledColor			= new Color[7];
		/// <summary>
		/// Grid size handed to the parent by Initiate: columns are recording streams and rows are
		/// video inputs, except that a recorder gets a single row.
		/// </summary>
		private int								m_ledCols			= 2;
		private int								m_ledRows			= 4;
		private string							m_currentIconName	= "";
		private string							m_currentIconExt	= "";
		private RecordingStatus					m_recStatus;
		private ImageId							m_id;
		/// <summary>
		/// Set in CheckStatus when any camera has a recording enabled by m_recordingMask running;
		/// it picks the icon and, without Fw40, triggers the partition storage reads.
		/// </summary>
		private bool							m_schedulerRunning;
		/// <summary>
		/// Counts RUNNING records seen by OnStatusReadBase; it is reset only in Initiate and before
		/// each Fw40 read in CheckStatus, so it sums over the StatusRead calls of all devices in
		/// one pass.
		/// </summary>
		private int								m_recordingsRunning;
		private bool							m_update;
		private bool							m_fw40;
		/// <summary>
		/// Bit mask over recording indices: a record whose index value ANDs to zero with it is only
		/// counted, not listed, in the tooltip; CheckStatus tests the 1 bit for recording 0 and the
		/// 2 bit for recording 1.
		/// </summary>
		private int								m_recordingMask		= 3;
		
		/// <summary>
		/// Hard-disk error bitmask per device from CheckStatus, passed to
		/// StorageStatus.GetErrorString when a recording reports an error.
		/// </summary>
		private Dictionary<IDevice, int>                  m_mediums                    = new Dictionary<IDevice, int>();
		/// <summary>
		/// Latest target, status text and data rate per device and camera, grouped by recording
		/// index; entries are found by TargetInfo equality and updated in place rather than added
		/// again.
		/// </summary>
		public  Dictionary<RecordingStatus.RecStatus.RecordingIndex, List<TargetInfo>> TargetInfosForRecordings = new Dictionary<RecordingStatus.RecStatus.RecordingIndex, List<TargetInfo>>();
		/// <summary>
		/// Last non-null multipath state received for each device, kept so a StatusRead without one
		/// still uses the earlier state.
		/// </summary>
		private Dictionary<IDevice, ConfIscsiMultipathState>                           m_iscsiMultipathState        = new Dictionary<IDevice, ConfIscsiMultipathState>();

		public int Cnt;
		/// <summary>
		/// Current target set; ReferenceEquals against it lets Initiate skip repeated setup, and
		/// null makes CheckStatus do nothing.
		/// </summary>
		private IIoTarget					m_devices;
		/// <summary>
		/// Camera IDs shown in the tooltip and LED bar; an empty list lets every camera pass.
		/// </summary>
		private List<int>					m_cameraFilter;
		private IRecordingStatusControl		m_parentControl;

		public ImageId ImageId
		{
			get => m_id;
			set => m_id = value;
		}
		
		public string CurrentIconName
		{
			get => m_currentIconName;
			set => m_currentIconName = value;
		}
		
		public string CurrentIconExt
		{
			get => m_currentIconExt;
			set => m_currentIconExt = value;
		}
		
		public DisplayModeEn DisplayMode
		{
			get => m_displayMode;
			// The value is also forwarded to the parent, so SetParent must have run before this is
			// assigned.
			set
			{
				m_displayMode = value;
				m_parentControl.DisplayModeParent = m_displayMode;
			}
		}

		public Dictionary<IDevice, byte[,]>	LedBarStatus
		{
			get => m_ledBarStatus;
			set => m_ledBarStatus = value;
		}

		public string ToolTipText
		{
			get => m_toolTipText;
			set => m_toolTipText = value;
		}
		
		/// <summary>
		/// False when Initiate saw more than 32 cameras; then neither the tooltip nor the
		/// span-switch notifier text is built.
		/// </summary>
		public bool ToolTipEnabled  => m_toolTipEnabled;

		public string ToolTipNotifier
		{
			get => m_toolTipNotifier;
			set => m_toolTipNotifier = value;
		}
		
		public Color[] LedColor => m_ledColor;

		public int LedCols
		{
			get => m_ledCols;
			set => m_ledCols = value;
		}
		
		public int LedRows
		{
			get => m_ledRows;
			set => m_ledRows = value;
		}
		
		public bool CumulativeLED
		{
			get => m_cumulativeLED;
			set => m_cumulativeLED = value;
		}
		
		public RecordingStatus RecStatus
		{
			get => m_recStatus;
			set => m_recStatus = value;
		}

		public bool Update
		{
			get => m_update;
			set => m_update = value;
		}
		
		/// <summary>
		/// Fw40 selects the RecordingStatus event path in CheckStatus and RestartRecording; without
		/// it the icon comes from CheckRunningStatus. Together with Update and the target reference
		/// it decides whether Initiate must rebuild.
		/// </summary>
		public bool Fw40
		{
			get => m_fw40;
			set => m_fw40 = value;
		}
		
		public List<int> CameraFilter
		{
			get => m_cameraFilter;
			set => m_cameraFilter = value;
		}

		public void SetParent(IRecordingStatusControl parent)
		{
			m_parentControl = parent;
		}
		
		/// <summary>
		/// One row of recording-target information for a device and camera pair; identity is only
		/// the device plus camera, so List.IndexOf finds an earlier entry for the same pair
		/// whatever its text fields hold.
		/// </summary>
		public class TargetInfo
		{
			public enum Property
			{
			    Target = 0,
			    Status = 1,
			    Datarate = 2
			}
	        
			private string  m_target   = string.Empty;

			public string Target
			{
				get => m_target;
				set => m_target = value;
			}

			private string  m_status   = string.Empty;

			public string Status
			{
				get => m_status;
				set => m_status = value;
			}

			private uint    m_dataRate = 0;
			public  byte    Camera;

			public uint Datarate
			{
				get => m_dataRate;
				set => m_dataRate = value;
			}
	        
			public IDevice Device;

			public TargetInfo(IDevice dev, byte cam)
			{
				Device = dev;
				Camera = cam;
			}

			public override bool Equals(object obj)
			{
                if(!(obj is TargetInfo))
					return false;
                
				return (obj as TargetInfo).Device == Device && (obj as TargetInfo).Camera == Camera;
			}

			public override int GetHashCode()
			{
				// Sum of the device hash and camera number, consistent with Equals since both use
				// only these two fields.
				return Device.GetHashCode() + Camera;
			}
        }

		/// <summary>
		/// Fills the colour table and starts with the idle GIF icon name, matching what SetIcon
		/// picks for ImageId.IDLE.
		/// </summary>
		public RecordingStatusLogic()
		{
			m_ledColor[(int)LedStatusEn.Unknown]         = Color.FromArgb(255, 191, 191, 191);
			m_ledColor[(int)LedStatusEn.Inactive]        = Color.FromArgb(255, 191, 191, 191);
			m_ledColor[(int)LedStatusEn.Recording]       = Color.FromArgb(255, 36, 179, 100);
			m_ledColor[(int)LedStatusEn.Error]           = Color.Red;
			m_ledColor[(int)LedStatusEn.Multiple]        = Color.Yellow;
			m_ledColor[(int)LedStatusEn.SchedulerActive] = Color.DarkOrange;
			m_ledColor[(int)LedStatusEn.MultiPath]       = Color.Brown;
			m_cameraFilter                               = new List<int>(8);

			m_currentIconName = "recstate_idle";
			m_currentIconExt = ".gif";
		}
		
		/// <summary>
		/// Returns before any work, including OnStatusReadBase, when the device has no recording
		/// manager or capabilities.
		/// </summary>
		private void OnStatusRead(RecordingStatus.RequestTag rt)
		{
			if (rt.device.RecordingManager == null)
				return;
            if (rt.device.Capabilities == null)
                return;
			
			// Scheduler state decides below whether a RUNNING record with data is shown as
			// Recording or only as Scheduler active.
			bool	scheduler    = rt.device.RecordingManager.RecordingRunning();
			bool	blackboxMode = rt.device.Capabilities.RecordingStreamCount < 2;
			
			foreach (RecordingStatus.RecStatus rs in rt.recStatus)
			{
				RecordingStatus.RecStatus s = rs;// For changing the RecStatus structure
				
                // Camera 0 and 255 get no target row; OnStatusReadBase reports 255 as an
                // unreadable camera.
                if (s.camera == 0 || s.camera == 255)
	                continue;
                
                TargetInfo ti = new TargetInfo(rt.device, s.camera);
				// Reuses the stored entry for the same device and camera so its fields are
				// overwritten below; a new entry is added only for an unseen pair.
				if (TargetInfosForRecordings.ContainsKey(s.recIdx))
				{
                    // Wenn vom gleichen Gerät -> überschreiben, damit ältere Einträge verschwinden
                    int  ind = TargetInfosForRecordings[s.recIdx].IndexOf(ti);

					if (ind != -1)
						ti = TargetInfosForRecordings[s.recIdx][ind];
                    else
						TargetInfosForRecordings[s.recIdx].Add(ti);
				}
				else
				{
					TargetInfosForRecordings.Add(s.recIdx, new List<TargetInfo>());
					TargetInfosForRecordings[s.recIdx].Add(ti);
				}

				bool showTarget = true;

				// Statuses outside these five cases leave Status as it was, which for a reused
				// entry keeps its earlier text.
				switch (s.status)
				{
					case RecordingStatus.RecStatus.Status.RUNNING:
						// Example: RUNNING with datarate 0, or with the scheduler stopped, gives
						// Scheduler active.
						if (scheduler && s.datarate > 0)
							ti.Status = "Recording";
						else
							ti.Status = "Scheduler active";
						break;
					case RecordingStatus.RecStatus.Status.ERROR:
						ti.Status = "Error";
						if (s.error != 0)
						{
							int medium = -1;
							m_mediums.TryGetValue(rt.device, out medium);

							ti.Status += ": " + StorageStatus.GetErrorString(s.error, medium);
						}

						showTarget = false;
						break;
					case RecordingStatus.RecStatus.Status.IDLE:
						ti.Status = "Idle";
						break;
					case RecordingStatus.RecStatus.Status.PENDING:
						RecordingStatus.RecStatus.CurrentRecSpan crsTemp = s.currentRecSpan;
						if (crsTemp.IsZero()) //Nullwerte bedeuten nicht verbunden
						{
							ti.Status = "Off";
							showTarget = false;
						}
						else
							ti.Status = "Pending";
						break;
					case RecordingStatus.RecStatus.Status.OFFLINE:
						ti.Status = "Offline";
						showTarget = false;
						break;
				}

				// Target text is IP, target index and LUN joined by backslashes, so target index 2
				// and LUN 5 give the IP followed by \2\5; hidden targets get Unknown and a zero
				// data rate.
				if (showTarget)
				{
					ti.Target = string.Format("{0}\\{1}\\{2}", 
                        NetUtil.GetIpAddressString(s.currentRecSpan.ip), 
                        s.currentRecSpan.targetIdx, 
                        s.currentRecSpan.lun);
					ti.Datarate = s.datarate;
				}
				else
				{
					ti.Target = "Unknown";
					ti.Datarate = 0;
				}
			}

			OnStatusReadBase(rt);
		}

		/// <summary>
		/// Builds the per-device tooltip, writes this device's records into the LED matrix, merges
		/// the matrices of all devices into either one cumulative state or a row-by-column grid,
		/// and passes both to OnStatusReadGUI.
		/// </summary>
		private void OnStatusReadBase(RecordingStatus.RequestTag rt)
		{
			// newErrors counts every recording written to the tooltip plus each unreadable camera;
			// firstErrors counts records with data or errors whose index is outside
			// m_recordingMask. Both are only counted while tooltips are enabled.
			int newErrors   = 0;
			int firstErrors = 0;
			LedStatusEn	ledTotal = LedStatusEn.Unknown;
			int[,]	ledStatus = new int[m_ledRows, m_ledCols];
			
			if (rt.device.RecordingManager == null)
				return;
                        
			// A read that brings multipath state replaces the stored one for the device.
			if(rt.iscsiMultipathState != null)
            {
				if (!m_iscsiMultipathState.ContainsKey(rt.device))
					m_iscsiMultipathState.Add(rt.device, rt.iscsiMultipathState);
				else
					m_iscsiMultipathState[rt.device] = rt.iscsiMultipathState;
			}
			
            if (!m_iscsiMultipathState.TryGetValue(rt.device, out var multipathState))
	            multipathState = null;

			if (m_toolTipEnabled)
			{
				StringBuilder s = new StringBuilder();
				bool scheduler = rt.device.RecordingManager.RecordingRunning();
			
				s.Append("\n");
				s.Append(RecordingStatus.tr("Device:"));
				s.Append(" ");
				s.Append(rt.device.URL.ID);
				if (scheduler)
				{
					s.Append(" ");
					s.Append(RecordingStatus.tr("(scheduler active)"));
				}
				s.Append("\n");

				bool	blackboxMode = rt.device.Capabilities.RecordingStreamCount < 2;
			
				foreach (RecordingStatus.RecStatus rs in rt.recStatus)
				{
					RecordingStatus.RecStatus r = rs;// For changing the RecStatus structure

					// With fewer than two recording streams only the primary recording, or another
					// one that is running, is considered.
					if (blackboxMode && r.recIdx != RecordingStatus.RecStatus.RecordingIndex.PRIMARY && r.status != RecordingStatus.RecStatus.Status.RUNNING)
					{
						continue;
					}
				
					// Camera 0 is skipped silently; camera 255 adds a could-not-read line and
					// counts toward newErrors, which suppresses the Not recording summary.
					if (r.camera == 0)
					{
						continue;
					}
					else if (r.camera == 255)
					{
						s.Append(" ");
						s.Append(RecordingStatus.tr("Could not read state of a camera.\n"));
						newErrors++;
						continue;
					}

					string ipAddress = NetUtil.GetIpAddressString(r.currentRecSpan.ip);
	                ConfIscsiMultipathStateGroup multipath = null;

		            // Picks the first group that supports multipath, has this recording's IP as
		            // main path and is connected through a different IP; a match turns a Recording
		            // LED into MultiPath and adds a multipath part to the tooltip.
		            if (multipathState != null)
		            {
			            foreach (var mpGrp in multipathState.Groups)
			            {
				            if (mpGrp.MultipathSupport && mpGrp.MainPathIP == ipAddress && mpGrp.ConnectedIP != ipAddress)
				            {
					            multipath = mpGrp;
								break;
				            }
			            }
		            }

	                //Für das LED Bar auch Cam filtern
					if (m_cameraFilter.Count != 0 && !m_cameraFilter.Contains(r.camera))
						continue;
				
					LedStatusEn st = LedStatusEn.Inactive;

					// Records of any status not listed here keep the Inactive default.
					switch (r.status)
					{
						case RecordingStatus.RecStatus.Status.RUNNING:
							if (scheduler && r.datarate > 0)
							{
								if (multipath == null)
									st = LedStatusEn.Recording;
								else
									st = LedStatusEn.MultiPath;
							}
							else
								st = LedStatusEn.SchedulerActive;
							break;
						case RecordingStatus.RecStatus.Status.ERROR:
							st = LedStatusEn.Error;
							break;
						case RecordingStatus.RecStatus.Status.OFFLINE:
						case RecordingStatus.RecStatus.Status.IDLE:
						case RecordingStatus.RecStatus.Status.PENDING:
							st = LedStatusEn.Inactive;
							break;
					}

					lock (m_ledBarStatus)
					{
						// A cell is written only for a device set up by Initiate and a camera
						// within its input count; the matrix has two rows, so a recording index
						// value above 2 falls out at the bounds check.
						if (m_ledBarStatus.ContainsKey(rt.device) &&
						    r.camera <= rt.device.Capabilities.VideoInputCount)
						{
							int x = (int)r.recIdx - 1;
							int y = r.camera - 1;
							// continue here leaves the lock and skips the rest of this record,
							// including its tooltip lines.
							if (m_ledBarStatus[rt.device].GetLength(0) <= x) continue;
							if (m_ledBarStatus[rt.device].GetLength(1) <= y) continue;
							m_ledBarStatus[rt.device][x, y] = (byte)st;
						}
					}

					// OFFLINE records end here and add nothing to the tooltip; RUNNING ones raise
					// the running count used for the REC icon.
					if (r.status == RecordingStatus.RecStatus.Status.RUNNING)
					{
						m_recordingsRunning++;
					}
					else if (r.status == RecordingStatus.RecStatus.Status.OFFLINE)
					{
						continue;
					}

					// Only records with a data rate or an error code are listed. Example with mask
					// 1: an index value of 2 gives 2 & 1 = 0, so the record only raises
					// firstErrors.
					if (r.datarate != 0 || r.error != 0)
					{
						if (((int)r.recIdx & m_recordingMask) == 0)
						{
							firstErrors++;
						}
						else
						{
							RecordingStatus.RecStatus.CurrentRecSpan crsTemp = r.currentRecSpan;
							bool noTarget     = crsTemp.IsZero();
							bool showNoTarget = r.status == RecordingStatus.RecStatus.Status.PENDING && noTarget;
							
							
							// A header line is written for the primary recording, with the ANR
							// state when the device supports buffered recording, and for any
							// recording on a multipath group, showing its connection state.
							if( r.recIdx == RecordingStatus.RecStatus.RecordingIndex.PRIMARY || multipath != null)
							{
								if (rt.device.Camera.Count() > 1)
								{
									s.Append(" ");
									s.Append(RecordingStatus.tr("Camera"));
									s.Append(" ");
									s.Append(r.camera);
								}
								if (r.recIdx == RecordingStatus.RecStatus.RecordingIndex.PRIMARY &&
                                    rt.device.RcppDeviceClass?.ConfDeviceCapabilities?.Recorder.BufferedRecording == true)
								{
									s.Append(" \t");
									s.Append(RecordingStatus.BackupRecStatus.ANRstatus(rt.backupRecStatus, r.camera));
								}

								// The multipath part is left out when the recording has an error,
								// shows Off or is offline.
								if (multipath != null && r.error == 0 && !showNoTarget && r.status != RecordingStatus.RecStatus.Status.OFFLINE)
								{
									s.Append(" \t");
									s.Append(RecordingStatus.tr("Multipath: "));
									s.Append(string.Format(" {0} {1}", multipath.ConnectionStateString(), multipath.ConnectedIP));
								}
								s.Append(" \n");
							}

							if (rt.device.Camera.Count() > 1)
							{
								s.Append(" ");
								s.Append(RecordingStatus.tr("Camera"));
								s.Append(" ");
								s.Append(r.camera);
							}

							s.Append(" \t[");
							s.Append(RecordingStatus.RecStatus.RecordingIdxToString(r));
							s.Append("] \t");

							// The detail is the error text for the device's disk error bitmask,
							// Off for a pending record without a target, or else the status
							// followed by IP, target and LUN and the data rate. The LUN is padded
							// to three digits, so LUN 7 prints as 007.
							if (r.error != 0)
							{
								s.Append(RecordingStatus.tr("Error:"));
								s.Append(" ");

								int medium = -1;
								m_mediums.TryGetValue(rt.device, out medium);

								s.Append(StorageStatus.GetErrorString(r.error, medium));
							}
							else if (showNoTarget)
							{
								s.Append(RecordingStatus.tr("Off"));
							}
							else
							{
								s.Append(RecordingStatus.RecStatus.StatusToString(r.status));
								if (r.status != RecordingStatus.RecStatus.Status.OFFLINE)
								{
									if (!noTarget)
										s.Append(" ");
									s.Append(ipAddress);
									s.Append("\\");
									s.Append(r.currentRecSpan.targetIdx);
									s.Append("\\");
									s.Append(r.currentRecSpan.lun.ToString().PadLeft(3, '0'));
									s.Append(" \t(");
									s.Append(string.Format(RecordingStatus.tr("Data rate: {0} kbps"), r.datarate));
									s.Append(")");
								}
							}
							s.Append("\n");

							newErrors++;
						}
					}
				}
			
				// When nothing was listed, the summary says Other recording only if a masked-out
				// recording had data or errors, else Not recording.
				if (newErrors == 0)
				{
					s.Append("  ");
					if (firstErrors == 0)
						s.Append(RecordingStatus.tr("Not recording"));
					else
						s.Append(RecordingStatus.tr("Other recording only"));
					s.Append("\n");
				}
			
				m_toolTipText = s.ToString();
			}

			// This method only ever sets REC; the icon is otherwise chosen in CheckStatus. With
			// tooltips disabled newErrors stays 0 and this branch is not taken.
			if (m_recordingsRunning > 0 && newErrors > 0)
			{
				SetIcon(ImageId.REC);
			}

			if (m_displayMode == DisplayModeEn.LedBar)
			{
				// Cumulative mode folds every cell of every device into ledTotal and leaves the
				// grid all zero; otherwise ledTotal stays Unknown and each grid cell holds the
				// merged state of that cell across devices.
				if (m_cumulativeLED)
				{
					LedStatusEn cumulative = LedStatusEn.Unknown;
					for (int x = 0; x < m_ledCols; x++)
					{
						// Rows here run over this device's input count rather than m_ledRows.
						for (int y = 0; y < rt.device.Capabilities.VideoInputCount; y++)
						{
							// Merge rule for one cell: Unknown counts as Inactive, the first value
							// is taken and any differing value makes Multiple, which ends the
							// scan. Example: Recording on one device and Inactive on another gives
							// Multiple.
							LedStatusEn accu = LedStatusEn.Unknown;
							lock (m_ledBarStatus)
							{
								foreach (KeyValuePair<IDevice, byte[,]> e in m_ledBarStatus)
								{
									if (e.Value.GetLength(0) <= x) continue;
									if (e.Value.GetLength(1) <= y) continue;
									LedStatusEn cur = (LedStatusEn)e.Value[x, y];
									if (cur == LedStatusEn.Unknown) cur = LedStatusEn.Inactive;
									if (cur != accu) if (accu == LedStatusEn.Unknown) accu = cur; else accu = LedStatusEn.Multiple;
									if (accu == LedStatusEn.Multiple) break;
								}
							}
							// Cells fold into one state the same way: the first cell's state is
							// kept, and any different one gives Multiple.
							if (cumulative == LedStatusEn.Unknown)
								cumulative = accu;
							else if (cumulative != accu)
								cumulative = LedStatusEn.Multiple;
						}
					}
					ledTotal = cumulative;
				}
				else
				{
					for (int x = 0; x < m_ledCols; x++)
						for (int y = 0; y < m_ledRows; y++)
						{
							LedStatusEn accu = LedStatusEn.Unknown;
							lock (m_ledBarStatus)
							{
								foreach (KeyValuePair<IDevice, byte[,]> e in m_ledBarStatus)
								{
									if (e.Value.GetLength(0) <= x) continue;
									if (e.Value.GetLength(1) <= y) continue;
									LedStatusEn cur = (LedStatusEn)e.Value[x, y];
									if (cur == LedStatusEn.Unknown) cur = LedStatusEn.Inactive;
									if (cur != accu) if (accu == LedStatusEn.Unknown) accu = cur; else accu = LedStatusEn.Multiple;
									if (accu == LedStatusEn.Multiple) break;
								}
							}
							// Matrix cells are [recording, camera] but the grid is [row, column],
							// hence the swapped indices.
							ledStatus[y, x] = (int)accu;
						}
				}
			}

			// The parent is called even when the display mode is not LedBar, then with ledTotal
			// Unknown and an all-zero grid.
			m_parentControl.OnStatusReadGUI(ledTotal, ledStatus);
		}
		
		private void OnReadDone(object sender, EventArgs e)
		{
			m_parentControl.OnReadDoneParent();
		}

		/// <summary>
		/// Does nothing when the id is unchanged, so the parent's SetIcon runs only on a change.
		/// Icon file names change only in AdvancedStatus mode; in other modes m_id moves but name
		/// and extension stay as before. Any id outside the four listed ones selects the error PNG.
		/// </summary>
		private void SetIcon(ImageId id)
		{
			if( id == m_id) 
				return;
			
			m_id = id;

			if (DisplayMode == DisplayModeEn.AdvancedStatus)
			{
				switch ( id)
				{
					case ImageId.IDLE:
						m_currentIconName = "recstate_idle";
						m_currentIconExt = ".gif";
						break;
					case ImageId.OFF:
						m_currentIconName = "recstate_off";
						m_currentIconExt = ".gif";
						break;
					case ImageId.ON:
						m_currentIconName = "recstate_on";
						m_currentIconExt = ".gif";
						break;
					case ImageId.REC:
						m_currentIconName = "recstate_rec";
						m_currentIconExt = ".gif";
						break;
					default:
						m_currentIconName = "error";
						m_currentIconExt = ".png";
						break;
				}
			}
			
			m_parentControl.SetIcon();
		}
		
		/// <summary>
		/// Replaces the filter; an empty array lets every camera through again.
		/// </summary>
		public void SetCameraFilter(int[] visibleCameraIds)
		{
			CameraFilter.Clear();
			CameraFilter.AddRange(visibleCameraIds);
		}

		public void AddCameraToFilter(int cameraId)
		{
			CameraFilter.Add(cameraId);
		}

		public void ClearCameraFilter()
		{
			CameraFilter.Clear();
		}

		/// <summary>
		/// Resets the LED matrix, tooltip and flags. A non-null target is swapped for an empty
		/// IoTarget, so CheckStatus walks no devices and the next Initiate no longer matches by
		/// reference and sets everything up again. RecStatus and its handlers are not touched here.
		/// </summary>
		public void Clear()
		{
			lock (LedBarStatus)
				LedBarStatus.Clear();
			ToolTipText = "";
			if (m_devices != null)
				m_devices = new IoTarget();
			Update = false;
			Fw40 = false;			
			m_parentControl.ClearParent();
		}

		/// <summary>
		/// Only empties the tooltip text and lets the parent clear its controls; the LED matrix and
		/// targets are kept.
		/// </summary>
		public void ClearControls()
		{
			ToolTipText = "";
			
			m_parentControl.ClearParentControls();
		}

		/// <summary>
		/// Counts matrix cells across all devices that equal the given state, looking only at the
		/// first LedCols recording rows and LedRows camera columns of each matrix. Example: two
		/// devices each with one Error cell in range give 2.
		/// </summary>
		public int GetLedStatusCount(LedStatusEn ledStatus)
		{
			int cnt = 0;
			for (int x = 0; x < LedCols; x++)
				for (int y = 0; y < LedRows; y++)
				{
					lock (LedBarStatus)
					{
						foreach (KeyValuePair<IDevice, byte[,]> e in LedBarStatus)
						{
							if (e.Value.GetLength(0) <= x) continue;
							if (e.Value.GetLength(1) <= y) continue;
							if ((byte)ledStatus == e.Value[x, y]) ++cnt;
						}
					}
				}
			return cnt;
		}

		/// <summary>
		/// Wraps an ArrayList of devices in an IoTarget and uses recording mask 3; every element
		/// must be an IDevice, or Cast throws.
		/// </summary>
		public void Initiate(ArrayList devices, bool autoUpdate, bool firmware40, bool start = true)
		{
			Initiate(new IoTarget(new List<IDevice>(devices.Cast<IDevice>())), autoUpdate, firmware40, start, 3);
		}

		/// <summary>
		/// Starts the parent and uses recording mask 3.
		/// </summary>
		public void Initiate(IIoTarget targets, bool autoUpdate, bool firmware40)
		{
			Initiate(targets, autoUpdate, firmware40, true, 3);
		}

		public void Initiate(IIoTarget targets, bool autoUpdate, bool firmware40, bool start, int recordingMask)
		{
			// The tooltip flag and mask are updated before the early return below, so they apply
			// even when nothing else changes.
			m_toolTipEnabled = targets.Cameras.Count() <= 32;
			m_recordingMask = recordingMask;
			// Same target object and same flags: the matrix, subscription and parent stay as they
			// are and Start is not called.
			if (ReferenceEquals(m_devices, targets) &&
			    autoUpdate == Update &&
				Fw40 == firmware40) return;

			lock(LedBarStatus)
			{
				// Each device gets a fresh 2 by VideoInputCount matrix; a device listed twice
				// keeps one entry.
				LedBarStatus.Clear();
				foreach (IDevice d in targets.Devices)
				{
					if (!LedBarStatus.ContainsKey(d))
						LedBarStatus.Add(d, new byte[2, d.Capabilities.VideoInputCount]);
				}
			}

			// Layout follows the first device only: a recorder gets one row and a cumulative LED,
			// others one row per video input. Columns come from the first device's recording
			// stream count in both cases.
			if (DisplayMode == DisplayModeEn.LedBar && targets.Devices.Count() > 0)
			{
				IDevice first = targets.Devices.First();
				switch (first.Type)
				{
					case DeviceType.Recorder:
						LedCols = 1;
						LedRows = 1;
						CumulativeLED = true;
						break;
					default:
						LedRows = first.Capabilities.VideoInputCount;
						CumulativeLED = false;
						break;
				}

				LedCols = first.Capabilities.RecordingStreamCount;
				
				m_parentControl.InitLEDs(LedCols, LedRows);
			}

			// Icon falls back to idle unless it already is idle, in which case the parent is not
			// told.
			SetIcon(ImageId.IDLE);

			// The old RecordingStatus is read once more if a span switch is still outstanding,
			// while the handlers are still attached, and then detached, so only the instance
			// created below reports to this object.
			if (RecStatus != null)
			{
				if (RecStatus.HasOutstandingSpanSwitch())
					RecStatus.Read();
				RecStatus.ReadDone -= OnReadDone;
				RecStatus.StatusRead -= OnStatusRead;
				RecStatus.SpanSwitchDone -= OnSpanSwitchDone;
				RecStatus.SpanSwitch -= OnSpanSwitch;
			}

			m_parentControl.SetToolTipTitle(RecordingStatus.tr("Recording Status"));

            // Flags and target are stored only after the old subscription is gone; they form the
            // key for the early return above.
            Fw40 = firmware40;
			Update = autoUpdate;
			m_devices = targets;
			
            m_recordingsRunning = 0;
			// Without Fw40, RecStatus keeps the previous, now detached instance, which CheckStatus
			// does not use on that path.
			if (Fw40)
			{
				RecStatus = new RecordingStatus(targets);

				RecStatus.ReadDone += OnReadDone;
				RecStatus.StatusRead += OnStatusRead;
				RecStatus.SpanSwitchDone += OnSpanSwitchDone;
				RecStatus.SpanSwitch += OnSpanSwitch;
			}
            
			if ( start )
				m_parentControl.Start();
		}

		/// <summary>
		/// Resets scheduler flag, tooltip and disk bitmasks, gathers fresh values from every
		/// device, then picks the icon; with Fw40 it starts a status read whose events deliver the
		/// detailed state.
		/// </summary>
		public void CheckStatus()
		{
			if ( m_devices == null)
				return;
			
			m_schedulerRunning = false;
			m_toolTipText = "";
			m_mediums.Clear();

			foreach (IDevice dev in m_devices.Devices)
			{
				if (dev.RecordingManager == null)
                    continue;
				
				dev.RecordingManager.UpdateHdMgr();
				// The HD error reply is a byte list; each byte p sets bit p of the device's
				// bitmask, so bytes 0 and 3 give 1 | 8 = 9.
				RcpPlusValue val = dev.GetDeviceValue(DeviceOpCodes.RCP_STORAGE_MANAGEMENT_HD_ERRORS);
				if (val != null)
				{
					byte[] gg = val.GetByteArray(0);
					if (gg != null && gg != null)
					{
						int tt = 0;
						foreach (byte p in gg)
						{
							tt |= 1 << p;
						}

						if (!m_mediums.ContainsKey(dev))
							m_mediums.Add(dev, tt);
						else
							m_mediums[dev] = tt;
					}
				}
			}
			
			// m_schedulerRunning turns true when any camera has an enabled recording running and
			// then stays true for the rest of the loop.
			foreach (Camera cam in m_devices.Cameras)
			{
				if (cam.Device.RecordingManager == null)
					continue;
				
				// Der Rec-Status für fw40 wird im Read() bestimmt (Rest des Codes für die <40 Firmware in CheckRunningStatus() verwenden).
				if (((m_recordingMask & 1) != 0 && 
				     cam.Device.RecordingManager.RecordingRunning(0, cam.ID)) ||
					((m_recordingMask & 2) != 0 &&
					 cam.Device.RecordingManager.RecordingRunning(1, cam.ID)))
					m_schedulerRunning = true;
				
				// Prüfe ob es ein aktives Storage in einer RecordingSetting-Partition gibt
				if (!m_fw40 && m_schedulerRunning && cam.Device.RecordingSettingsDump != null)
				{
					// Requests the storage-used value of every recording partition, numbered from
					// 1; PartitionCount 2 gives requests for 1 and 2.
					for (int i = 0; i < cam.Device.RecordingSettingsDump.PartitionCount; i++)
					{
						cam.Device.ReadDeviceValue(DeviceOpCodes.RCP_RECORDING_MANAGEMENT_V_STORAGE_USED,
							(ushort)(i+1), Utility.ValueOptions.ReadValueOptions());
					}
				}
			}
			
			// With Fw40 the icon only says whether the scheduler runs; the running count is reset
			// before Read so OnStatusReadBase can raise REC from the new results.
			if (m_fw40)
			{
				if (!m_schedulerRunning)
				{
					SetIcon(ImageId.OFF);
				}
				else
				{
					SetIcon(ImageId.ON);
				}
				m_recordingsRunning = 0;
				m_recStatus.Read();
			}
			else
			{
				if (!m_schedulerRunning)
				{
					SetIcon(ImageId.OFF);
				}
				else
				{
					CheckRunningStatus();
				}
			}
		}

		/// <summary>
		/// Sets REC as soon as any partition of any device reports the value 1, IDLE when none
		/// does. The break leaves only the partition loop, so later devices are still read, but
		/// SetIcon ignores a repeated REC.
		/// </summary>
		private void CheckRunningStatus()
		{
			bool recording = false;
			foreach (IDevice dev in m_devices.Devices)
			{
				RcpPlusValue val = dev.GetDeviceValue(RecordMgmt.CFG_VALUE_STORAGE_USED_NO_PARTS);
				if (val != null && dev.RecordingSettingsDump != null)
				{
					for (int i = 0; i < dev.RecordingSettingsDump.PartitionCount; i++)
					{
						int item = val.GetInt((ushort)(i + 1));
						if (item == 1)
						{
							SetIcon(ImageId.REC);
							recording = true;
							break;
						}
					}
				}
			}

			if (!recording)
			{
				SetIcon(ImageId.IDLE);
			}
		}

		/// <summary>
		/// Works only with Fw40: clears the notifier so it collects the OnSpanSwitch results of
		/// this restart, and asks RecStatus to switch spans after its next read; otherwise returns
		/// false without doing anything.
		/// </summary>
		public bool RestartRecording(byte recording)
		{
			if (m_fw40)
			{
				m_toolTipNotifier = "";
				m_recStatus.ForceSpanSwitchAfterRead(recording);
				return true;
			}
			return false;
		}

		public bool RestartRunningRecordings()
		{
			return RestartRecording(0xFF);
		}

		private void OnSpanSwitchDone(object sender, EventArgs e)
		{
			m_parentControl.OnSpanSwitchDoneParent();
		}

		/// <summary>
		/// Adds one line per device reporting the span switch outcome; skipped when tooltips are
		/// disabled.
		/// </summary>
		private void OnSpanSwitch( IDevice d, bool success)
		{
			if (!m_toolTipEnabled) return;
            
			m_toolTipNotifier += "\n" + RecordingStatus.tr("Device:") + " " + d.URL.ID + " \t";
			if (success)
				m_toolTipNotifier += RecordingStatus.tr("Recordings restarted, settings updated");
			else
				m_toolTipNotifier += RecordingStatus.tr("Not all recordings could be restarted");
		}
	}
}
