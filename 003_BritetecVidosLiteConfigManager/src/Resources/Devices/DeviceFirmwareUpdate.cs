/*
 * Runs one device's firmware update as a state machine: it starts uploads through the device and
 * reacts to the device's upload-status and initial-values events. Init checks the device and
 * queues it, and StartUpdate prepares and starts the upload of one version from the sorted
 * FirmwareFiles list. Status events then move State through Running and Booting to Available,
 * where HandleAvailable either chains the next newer file or finishes. The State setter holds most
 * of the logic: it counts errors, schedules a retry after 5 s, starts a 10 s boot poll and
 * schedules a reconnect 3 s after Done, Aborted or a final Error. Listeners are told of changes
 * through the events and the notifyChanged callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	class DeviceFirmwareUpdate : IFirmwareUpdate, IDisposable
	{
		#region Events

		public event Action<IFirmwareUpdate, FirmwareUpdateState, FirmwareUpdateState> stateChanged;
		public event Action<IFirmwareUpdate, Version> uploadVersionChanged;
		public event Action<IFirmwareUpdate, FirmwareUpdateState, string, string> updateMessage;
		public event Action<IFirmwareUpdate, int> uploadProgressChanged;
		public event Action<IFirmwareUpdate> retry;

		#endregion

		#region Constructor

		/// <summary>
		/// Subscribes to two device events; Dispose removes them again, so every instance has to be
		/// disposed to stop reacting to the device.
		/// </summary>
		public DeviceFirmwareUpdate(IDevice device, Action<FirmwareUpdateState, int, string> action)
		{
			this.notifyChanged = action;
			this.Device = device;
			this.Device.initialValuesReceived += OnInitialValuesReceived;
			this.Device.firmwareUploadStatusChanged += OnFirmwareUploadStatusChanged;
		}

		#endregion

		#region Properties

		public IDevice Device { get; private set; }

		/// <summary>
		/// The error count is compared with the configured retry count (default 3). With 3, the
		/// first and second errors of an interrupted upload start a retry, and the third one ends
		/// the update.
		/// </summary>
		public bool MaxErrorCountReached => m_errorCount >= m_retryCount;

		public Version MinVersion { get; set; } = null;

		public CancellationToken CancellationToken { get; set; }

		public Version CurrentUpload
		{
			get => m_currentUpload;
			private set
			{
				m_currentUpload = value;
				uploadVersionChanged?.Invoke(this, value);
			}
		}

		/// <summary>
		/// Each assignment raises both the event and the callback, even if the value is unchanged.
		/// The callback also receives the current state and the stored error message.
		/// </summary>
		public int Progress
		{
			get => m_progress;
			private set
			{
				m_progress = value;
				uploadProgressChanged?.Invoke(this, value);
				this.notifyChanged?.Invoke(this.State, value, m_errorMessage);
			}
		}

		/// <summary>
		/// Any state ordered at or after Done counts as finished. With a known upload and a file
		/// list, Booting or Available only count as finished when the upload is the newest file,
		/// because an older file is followed by a chained upload. Otherwise, anything from Booting
		/// onward counts.
		/// </summary>
		public bool Finished
		{
			get
			{
				if (State >= FirmwareUpdateState.Done) return true;
				Version version = CurrentUpload;
				if (null != version && 0 != version.Major && FirmwareFiles.Count > 0)
				{
					if (FirmwareUpdateState.Booting == State || FirmwareUpdateState.Available == State)
					{
						return FirmwareFiles.Last().Key.Equals(version);
					}
				}
				return State >= FirmwareUpdateState.Booting;
			}
		}

		public FirmwareUpdateState State
		{
			get => m_fwUpdateStatus;
			// Acts only on a real change. The boot poll timer is dropped on every change, so a
			// poll left over from Booting cannot fire in the new state.
			set
			{
				if (m_fwUpdateStatus != value)
				{
					DeleteBootStateTimer();
					switch (value)
					{
						case FirmwareUpdateState.Error:
							// Codes of 101 and above, as set by Init's failures, use up all
							// retries at once, so no retry follows.
							if (m_errorCode >= ERROR_CODE_START)
							{
								m_errorCount = m_retryCount;
							}
							else
							{
								m_errorCount++;
							}
							m_errorTime = DateTime.Now;
							if (!MaxErrorCountReached)
							{
								// Only an interrupted upload is retried. The early return keeps
								// the old Running or Queued state and skips the notifications.
								// After 5 s, the continuation uploads CurrentUpload again.
								if (m_fwUpdateStatus == FirmwareUpdateState.Running || m_fwUpdateStatus == FirmwareUpdateState.Queued)
								{
									Device.TerminateFirmwareUpload();
									Device.Disconnect();
									Device.Ping();
									retry?.Invoke(this);
									Task.Delay(5000).ContinueWith((t) =>
									{
										StartUpdate(CurrentUpload);
									});
									return;
								}
							}
							break;
						case FirmwareUpdateState.Booting:
							Device.ResetCapabilities();
							// System.Timers.Timer repeats by default, so the device is polled
							// every 10 s until the timer is deleted.
							m_bootStateTimer = new System.Timers.Timer(10000);
							m_bootStateTimer.Elapsed += OnBootStateTimerElapsed;
							m_bootStateTimer.Start();
							break;
						// Available is never stored. HandleAvailable itself moves the state on to
						// Running, Done or Error, and at that point the old value is still
						// Booting.
						case FirmwareUpdateState.Available:
							HandleAvailable();
							return;
						case FirmwareUpdateState.Aborted:
							Device.TerminateFirmwareUpload();
							break;
					}
					if (value == FirmwareUpdateState.Done || value == FirmwareUpdateState.Aborted || (value == FirmwareUpdateState.Error && MaxErrorCountReached))
					{
						m_runtime?.Dispose();
						m_runtime = null;
						Task.Delay(3000).ContinueWith((t) => {
							Device.CleanupFirmwareUpload();
							Device.Reconnect();
							Device.Ping();
						});
					}
					// The new value is stored before the notifications, so handlers that read
					// State see it.
					FirmwareUpdateState oldState = m_fwUpdateStatus;
					m_fwUpdateStatus = value;
					this.notifyChanged?.Invoke(value, Progress, m_errorMessage);
					stateChanged?.Invoke(this, oldState, value);
				}
			}
		}

		public string StateMessage
		{
			get
			{
				switch (State)
				{
					case FirmwareUpdateState.None: return FirmwareUploadDialog.tr("Not initialized");
					case FirmwareUpdateState.Inited: return FirmwareUploadDialog.tr("Initialized");
					case FirmwareUpdateState.Queued: return FirmwareUploadDialog.tr("Queued for update");
					case FirmwareUpdateState.Running: return FirmwareUploadDialog.tr("Updating firmware");
					case FirmwareUpdateState.Booting: return FirmwareUploadDialog.tr("Rebooting device");
					case FirmwareUpdateState.Available: return FirmwareUploadDialog.tr("Firmware update available");
					case FirmwareUpdateState.Done: return FirmwareUploadDialog.tr("Firmware update completed.");
					case FirmwareUpdateState.Aborted: return FirmwareUploadDialog.tr("Firmware update aborted");
					case FirmwareUpdateState.Error:
						{
							string msg = FirmwareUploadDialog.tr("Firmware update error");
							if (!String.IsNullOrEmpty(m_errorMessage))
							{
								msg += "\r\n\r\n";
								msg += m_errorMessage;
							}
							return msg;
						}
					default: return FirmwareUploadDialog.tr("Unknown state");
				}
			}
		}
		#endregion

		#region member variables

		//compatible firmware files
		public SortedList<Version, TargetFile> FirmwareFiles { get; set; } = new SortedList<Version, TargetFile>();

		Action<FirmwareUpdateState, int, string> notifyChanged;
		private DateTime m_errorTime = DateTime.MinValue;
		/// <summary>
		/// Read from the application config, with 3 as the default.
		/// </summary>
		private int m_retryCount = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/FirmwareUpload/Retry", 3);
		private const int ERROR_CODE_START = 101;
		/// <summary>
		/// Set when the checks in Init refuse an upload. It is at least ERROR_CODE_START, so it
		/// also prevents retries.
		/// </summary>
		private const int ERROR_CODE_IMMPOSIBILE_UPLOAD = 101 + 98;
		private FirmwareUpdateState m_fwUpdateStatus = FirmwareUpdateState.None;
		private int m_errorCount = 0;
		private int m_errorCode = 0;
		private string m_errorMessage = null;
		private int m_progress = 0;
		/// <summary>
		/// The client returned by StartFirmwareUpload, kept until a final state or Dispose releases
		/// it.
		/// </summary>
		private IDisposable m_runtime = null;
		private Version m_currentUpload = null;
		#endregion

		#region member functions

		private System.Timers.Timer m_bootStateTimer = null;
		private readonly object m_bootStateLock = new object();

		/// <summary>
		/// Runs on a timer thread. For Rcpp devices it returns early while the boot progress is
		/// below 100, so the next tick tries again. After booting it reconnects and rereads the
		/// software version.
		/// </summary>
		private async void OnBootStateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if ( Device.DeviceClassType == DeviceClassType.Rcpp )
			{
				Device.Reconnect();
				BootState bstate = await GetBootState();
				if (bstate == null || !bstate.Booted) return;

				Device.Reconnect();
				await GetCurrentFwVersion();
				Device.ResetCapabilities();
			}

			if (Device.InitialValuesState == InitialValuesState.Complete || Device.InitialValuesState == InitialValuesState.PartialComplete)
			{
				// Shares a lock with OnInitialValuesReceived, and the check inside the lock means
				// only one of the two paths moves Booting to Available.
				lock (m_bootStateLock)
				{
					DeleteBootStateTimer();
					if (State == FirmwareUpdateState.Booting)
					{
						State = FirmwareUpdateState.Available;
					}
				}
			}
			else
			{
				// The values are requested here; their completion event can make the switch, or a
				// later tick sees them complete.
				Device.LoadInitialValues(LoadInitialValuesMode.All);
			}
		}

		private void DeleteBootStateTimer()
		{
			if (m_bootStateTimer != null)
			{
				m_bootStateTimer.Elapsed -= OnBootStateTimerElapsed;
				m_bootStateTimer.Stop();
				m_bootStateTimer.Dispose();
				m_bootStateTimer = null;
			}
		}

		/// <summary>
		/// Checks, if it is device upload state, or a chained upload state
		/// </summary>
		void HandleAvailable()
		{
			bool finished = false;
			// For CPPx cameras, the installed version has to be one of the listed files. If it is
			// not, the update did not take effect, and the state becomes Error.
			int last = FirmwareFiles.Count - 1;
			if (Device.RcppDeviceClass != null && Device.TypeInfo.IsCPPxCamera && Version.TryParse(Device.RcppDeviceClass.SWVersionHR, out Version current))
			{
				int curIndex = FirmwareFiles.IndexOfKey(current);
				if (curIndex == -1)
				{
					updateMessage?.Invoke(this, FirmwareUpdateState.Error,
						FirmwareUploadDialog.tr("Update not applied"),
						String.Format(FirmwareUploadDialog.tr("Update to version {0} requested, but current version is {1}."),
							CurrentUpload, current));
					State = FirmwareUpdateState.Error;
					return;
				}
				finished = curIndex == last;
			}
			// For example, with files 1.0, 2.0 and 3.0 and an upload of 1.0, the index is 0, which
			// is below 2, so 2.0 is uploaded next. After 3.0 the index equals last, and the state
			// becomes Done.
			int index = FirmwareFiles.IndexOfKey(CurrentUpload);
			if (!finished && index < last)
			{
				Version nextVersion = FirmwareFiles.Keys[index + 1];
				// Progress and state are reset before the next upload starts.
				Progress = 0;
				State = FirmwareUpdateState.Running;
				StartUpdate(nextVersion);
			}
			else
			{
				State = FirmwareUpdateState.Done;
			}
		}

		private void OnInitialValuesReceived(IDevice sender, bool succeeded)
		{
			// Only matters while Booting. A failed load is ignored, which leaves the boot timer to
			// try again.
			if (State != FirmwareUpdateState.Booting || CancellationToken.IsCancellationRequested) return;

			if (succeeded)
			{
				lock (m_bootStateLock)
				{
					if (State == FirmwareUpdateState.Booting)
					{
						State = FirmwareUpdateState.Available;
					}
				}
			}
		}


		void OnFirmwareUploadStatusChanged(FirmwareUploadEventArgs args)
		{
			// if upload has been aborted, do not notify running or done states
			if (CancellationToken.IsCancellationRequested) return;

			switch (args.FirmwareUploadStatus)
			{
				// DivarAN3k5k devices go straight to Booting when the file upload reaches 100.
				case FirmwareUploadStatusEn.UploadingFile:
					State = FirmwareUpdateState.Running;
					Progress = args.Progress;
					if (Device.DeviceClassType == DeviceClassType.DivarAN3k5k && args.Progress == 100)
					{
						State = FirmwareUpdateState.Booting;
					}
					break;
				case FirmwareUploadStatusEn.UpdatingDevice:
					Progress = args.Progress;
					break;
				// Only Onvif devices enter Booting at this point; other device types get there
				// through Completed.
				case FirmwareUploadStatusEn.Reboot:
					Device.ResetCapabilities();
					if (Device.DeviceClassType == DeviceClassType.Onvif)
					{
						State = FirmwareUpdateState.Booting;
					}
					break;
				case FirmwareUploadStatusEn.Completed:
					DateTime now = DateTime.Now;
					// A completion that arrives within 5 s of an error is ignored. This includes
					// errors that started a retry, because those also set m_errorTime. For
					// example, an error at t and a completion at t+3 s leave the state unchanged.
					if (State != FirmwareUpdateState.Error)
					{
						if (now.Subtract(m_errorTime).TotalSeconds > 5)
						{
							State = FirmwareUpdateState.Booting;
						}
					}
					break;
				case FirmwareUploadStatusEn.Failed:
					SetErrorMessage(args.Message, args.TooltipText, args.ErrorCode);
					break;
			}
			// In Error, SetErrorMessage has already sent its own message. Otherwise, the device's
			// message is forwarded, with "Rebooting" as the default text while booting.
			if (State != FirmwareUpdateState.Error)
			{
				if (!args.MessageIsSet && State == FirmwareUpdateState.Booting)
				{
					args.Message = FirmwareUploadDialog.tr("Rebooting");
				}
				updateMessage?.Invoke(this, State, args.MessageIsSet ? args.Message : null, args.TooltipTextIsSet ? args.TooltipText : null);
			}
		}

		private void OnFwVersion(string cmd, object value, ValueOptions vo)
		{
			// Used for both software-version and minimum-version reads. The TaskCompletionSource
			// arrives through the ValueOptions tag, and an error or a value that cannot be parsed
			// completes it with null.
			TaskCompletionSource<System.Version> tcs = vo.Tag as TaskCompletionSource<System.Version>;
			if (vo.Error || value == null)
			{
				tcs?.SetResult(null);
				return;
			}
			System.UInt32 val = Convert.ToUInt32(value);
			System.Version version = null;
			// The 32-bit value is turned into ASCII bytes and then into human-readable version
			// text before parsing.
			string v = VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, ConvertArray.ToBinAscii(val), true, false);
			if (System.Version.TryParse(v, out version))
			{
				if (cmd.ToLower().Contains("0bab0830".ToLower()))
				{
					// cmd for the minimum firmware version command
					this.MinVersion = version;
				}
				if (tcs != null)
				{
					tcs.SetResult(version);
				}
			}
			else
			{
				tcs?.SetResult(null);
			}
		}

		private void OnValueResponseBootStatus(string cmd, object value, ValueOptions vo)
		{
			TaskCompletionSource<BootState> tcs = vo.Tag as TaskCompletionSource<BootState>;
			if (vo.Error || value == null)
			{
				// An error gives a BootState with progress 0, so Booted is false and the timer
				// keeps polling.
				tcs?.SetResult(new BootState());
				return;
			}
			tcs?.SetResult(new BootState { Progress = (ulong)value });
		}

		public void Init(Components.FirmwareUpload.FirmwareHelper helper, bool checkFirmwareCompatibility)
		{
			// Runs only outside an active update, either before Queued or from Done onward.
			if (State < FirmwareUpdateState.Queued || State >= FirmwareUpdateState.Done)
			{
				Components.FirmwareUpload.Message message;
				// Cleared so that a stale message does not appear on success.
				m_errorMessage = null;
				try
				{
					helper.InitFirmwareList(Device, this, checkFirmwareCompatibility);
				}
				catch (Exception ex)
				{
					// An exception here returns before the counters are reset below.
					SetErrorMessage(FirmwareUploadDialog.tr("Failed to initialize firmware update: ") + ex.Message, null, ERROR_CODE_START);
					return;
				}
				if (!helper.IsPossibleFirmwareUpload(checkFirmwareCompatibility, Device, MinVersion, out message))
				{
					SetErrorMessage(message.Short, message.ToolTip, ERROR_CODE_IMMPOSIBILE_UPLOAD);
				}
				else
				{
					State = FirmwareUpdateState.Queued;
				}
				// Counters are cleared after the checks, so an Error set above keeps its state and its
				// reason but does not use up the retries of the next run.
				m_errorCount = 0;
				m_errorCode = 0;
				Progress = 0;
				CurrentUpload = null;
			}
		}

		/// <summary>
		/// Aborting a finished update is ignored. Otherwise, the setter terminates the upload and
		/// schedules cleanup.
		/// </summary>
		public void Abort()
		{
			if (!Finished)
			{
				State = FirmwareUpdateState.Aborted;
			}
		}

		public void StartUpdate(Version version = null)
		{
			// When no version is given, the lowest version in the sorted list is used.
			if (version == null && FirmwareFiles.Count > 0)
			{
				version = FirmwareFiles.FirstOrDefault().Key;
			}
			TargetFile targetFile = null;
			if (FirmwareFiles.Count == 0 || !FirmwareFiles.TryGetValue(version, out targetFile))
			{
				State = FirmwareUpdateState.Error;
				updateMessage?.Invoke(this, FirmwareUpdateState.Error, FirmwareUploadDialog.tr("Firmware image not found."), null);
				return;
			}
			// Stored before preparing, so that a retry from the State setter uploads the same
			// version.
			CurrentUpload = version;
			var args = new StartFirmwareUploadArgs(targetFile);

			CMMethodReturnValue ret = Device.PrepareToFirmwareUpload(args);
			if (ret.Error)
			{
				State = FirmwareUpdateState.Error;
				updateMessage?.Invoke(this, FirmwareUpdateState.Error, ret.ErrorMessage, null);
				return;
			}
			// Cancellation is checked between preparing and starting the upload.
			if (CancellationToken.IsCancellationRequested)
			{
				State = FirmwareUpdateState.Aborted;
				updateMessage?.Invoke(this, FirmwareUpdateState.Error, FirmwareUploadDialog.tr("Firmware update cancelled."), null);
				return;
			}
			ret = Device.StartFirmwareUpload(args);
			if (ret.Error)
			{
				// The client is released on a failed start; on success it is kept in m_runtime.
				args.Client?.Dispose();
				State = FirmwareUpdateState.Error;
				updateMessage?.Invoke(this, FirmwareUpdateState.Error, ret.ErrorMessage, null);
			}
			else
			{
				m_runtime = args.Client;
				State = FirmwareUpdateState.Running;
			}
		}

		/// <summary>
		/// Returns a finished device to Inited and empties its file list. m_currentUpload is
		/// written directly, so no uploadVersionChanged event is raised.
		/// </summary>
		public void ResetFinishedStates()
		{
			if (State >= FirmwareUpdateState.Done)
			{
				DeleteBootStateTimer();
				State = FirmwareUpdateState.Inited;
				Progress = 0;
				m_errorCode = 0;
				m_errorCount = 0;
				m_errorMessage = null;
				m_currentUpload = null;
				FirmwareFiles.Clear();
			}
		}

		public void ExcludeFromUplaod()
		{
			// Only an Inited device can be dropped back to None.
			if (State == FirmwareUpdateState.Inited)
			{
				State = FirmwareUpdateState.None;
			}
		}

		public void SetErrorMessage(string message, string tooltip = null, int errorCode = 0)
		{
			// The logged text includes the device ID and the tooltip details; the stored message
			// does not.
			string errorMsg = "Firmware update error for device " + Device.URL.ID;
			if (!String.IsNullOrEmpty(message))
			{
				errorMsg += ": " + message;
				if (!String.IsNullOrEmpty(tooltip))
				{
					errorMsg += "\tDetails: (" + tooltip + ")";
				}
			}
			CmLog.Log(LoggingCategory.FirmwareUpload, errorMsg);
			// The code and message are stored before State is set, so the setter sees the code
			// when deciding on retries, and StateMessage shows the message.
			m_errorCode = errorCode;
			m_errorMessage = message;
			State = FirmwareUpdateState.Error;
			updateMessage?.Invoke(this, FirmwareUpdateState.Error, message, tooltip);
		}

		/// <summary>
		/// Releases the upload client and unsubscribes from the device.
		/// </summary>
		public void Dispose()
		{
			m_runtime?.Dispose();
			this.Device.initialValuesReceived -= OnInitialValuesReceived;
			this.Device.firmwareUploadStatusChanged -= OnFirmwareUploadStatusChanged;
			FirmwareFiles.Clear();
		}

		private Task<BootState> GetBootState()
		{
			// OnValueResponseBootStatus completes the task through the ValueOptions tag.
			TaskCompletionSource<BootState> tcs = new TaskCompletionSource<BootState>();
			Device.ReadDeviceValue(RcppOpCodes.CONF_BOOT_STATE, 0, new ValueOptions(OnValueResponseBootStatus, tcs));
			return tcs.Task;
		}

		public Task<Version> GetCurrentFwVersion()
		{
			TaskCompletionSource<System.Version> tcs = new TaskCompletionSource<System.Version>();
			// Non-Rcpp devices get null at once.
			if (Device.DeviceClassType == DeviceClassType.Rcpp)
			{
				Device.ReadDeviceValue(RcppOpCodes.CONF_SOFTWARE_VERSION, 0, new ValueOptions(OnFwVersion, tcs));
			}
			else
			{
				tcs.SetResult(null);
			}
			return tcs.Task;
		}

		public Task<Version> GetLatestMinFwVersion()
		{
			TaskCompletionSource<System.Version> tcs = new TaskCompletionSource<System.Version>();
			if (Device.TypeInfo.IsCPPxCamera)
			{
				// Read only for CPPx cameras and outside an active update. OnFwVersion also stores
				// the result in MinVersion.
				if (State <= FirmwareUpdateState.Inited || State >= FirmwareUpdateState.Done)
				{
					Device.ReadDeviceValue(RcppOpCodes.CONF_FW_MIN_VERSION, 0, new ValueOptions(OnFwVersion, tcs));
				}
				else
				{
					tcs.SetResult(null);
				}
			}
			else
			{
				tcs.SetResult(null);
			}
			return tcs.Task;
		}

		/// <summary>
		/// Holds the boot progress from the device; Booted is true once the progress reaches 100.
		/// </summary>
		class BootState
		{
			public ulong Progress { get; set; }

			public bool Booted => Progress >= 100;

		}

		#endregion
	}
}
