/*
 * Tracks and drives one camera's VCA profile lock over RCP+. Lock records a target profile. If
 * another profile is held, it sends STOP for that profile and, in the reply's continuation, START
 * for the target. Unlock clears the target and sends STOP, and Continue re-sends the held profile
 * as a keep-alive. Device replies arrive in onLock, are moved onto the SynchronizingObject thread,
 * and update CurrentProfile there; that update raises LockManager.lockChanged and re-locks if the
 * reply does not match the target. Release removes owners, and when the last owner leaves it
 * resets the camera's VCA data and unlocks.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	public class ProfileLock
	{
		/// <summary>
		/// Only these three opcodes are logged by name in UpdateLock and onLockInternal.
		/// </summary>
		static readonly Dictionary<OpCode, string> Commands = new Dictionary<OpCode, string>()
		{
			{ OpCode.CH_VCA_STOP_CONFIGURED, "Stop" },
			{ OpCode.CH_VCA_CONTINUE_CONFIGURED, "Continue" },
			{ OpCode.CH_VCA_START_UNCONFIGURED, "Start" },
		};
      private static void Log(string msg)
      {
         CmLog.Log(LoggingCategory.VCA, msg);
      }

		const int UnknownState = -1;
		/// <summary>
		/// m_profileIndex is -1 when unknown, -2 when another client holds the lock, and 0 or more
		/// for the profile this instance holds.
		/// </summary>
		public const int LockByOtherState = -2;

		/// <summary>
		/// Set by Lock when it sends commands and cleared by the START reply. While it is set,
		/// State reads Unknown and Lock refuses to start another sequence.
		/// </summary>
		volatile bool m_locking = false;
		int m_profileIndex = UnknownState;
		int m_targetProfile = UnknownState;
		Camera m_camera;
		/// <summary>
		/// Stamped on every sent request; LockManager's timer compares it with the current time to
		/// decide when to send a keep-alive.
		/// </summary>
		DateTime timeOfLastCommand;

		public bool Pending
		{
			get { return m_locking; }
		}
		public DateTime TimeOfLastCommand
		{
			get { return timeOfLastCommand; }
		}

		public int TargetProfile
		{
			get { return m_targetProfile; }
		}


		public UInt16 Line
		{
			get { return (UInt16)m_camera.ID; }
		}

		public Camera Camera
		{
			get { return m_camera; }
		}

		public LockState State
		{
			// For example, m_profileIndex 2 while not locking gives LockedByMe, and -2 gives
			// LockedByOther.
			get
			{
				if (m_locking || m_profileIndex == UnknownState)
					return LockState.Unknown;
				if (m_profileIndex == LockByOtherState)
					return LockState.LockedByOther;
				return LockState.LockedByMe;
			}
		}
		public int CurrentProfile
		{
			get { return m_profileIndex; }
			private set
			{
				bool hasChanged = (m_profileIndex != value);
				m_profileIndex = value;
				// The event fires only on an actual change and reports State after the update.
				if (hasChanged)
					LockManager.SendProfileLockChanged(this, State);
			}
		}
		public HashSet<object> Owners = new HashSet<object>();
		internal ProfileLock(Camera cam)
		{
			m_camera = cam;
		}
		/// <summary>
		/// Returns true only when the owner was present and was the last one. An unknown owner
		/// leaves everything unchanged and returns false.
		/// </summary>
		internal bool Release(object owner)
		{
			lock (this)
			{
				if (Owners.Contains(owner))
				{
					Owners.Remove(owner);
					if (Owners.Count == 0)
					{
						m_camera.VcaConfigReset();
						m_camera.VcaProfileNameMap = "";
						m_camera.VCAAlgorithm = "";
						Unlock();
						return true;
					}
				}
			}
			return false;
		}
		internal void onProfile(string id, object val, ValueOptions vo)
		{
			const byte NullProfile = 0xF0;
			byte convertedProfile = NullProfile;
			// Only a successfully decoded value other than NullProfile is posted to the UI thread,
			// where onProfileSync locks it.
			bool error = vo.Error;
			if (!vo.Error)
			{
				try
				{
					if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.CH_VCA_ACTIVE_PROFILE))
					{
						// The active-profile reply must be a boxed UInt64 and the setup-mode reply
						// a boxed byte; any other type fails to unbox and is caught. A reported
						// 170 is locked as profile 1.
						UInt64 p = (UInt64)val;
						convertedProfile = (byte)p;
						if (convertedProfile == 170)
							convertedProfile = 1;
					}
					else if (RcppTools.RcppUtil.IsEqualTag(id, OpCode.CH_VCA_SETUP_MODE))
						convertedProfile = (byte)val;
				}
				catch
				{
					error = true;
				}
			}
			if (convertedProfile != NullProfile)
				DeviceManager.SynchronizingObject.BeginInvoke(new Action(
					() =>
					{
						onProfileSync(error, convertedProfile);
					}
					), null);
		}
		void onProfileSync(bool error, byte val)
		{
			if (error)
			{
				Unlock();
				return;
			}
			Lock(val);
		}

		private void onLockInternal(OpCode opCode, Britetec.RcpPlus.Action action, int targetIndex)
		{
			// A START reply clears pending. A GET action records targetIndex as held, and any
			// other action records LockByOtherState. If the target changed meanwhile (target 3,
			// reply for 2), the lock is re-requested, or released when the target was cleared. A
			// STOP reply, or any other opcode's FAIL, makes the profile unknown.
			int oldCurrentProfile = m_profileIndex;
			if (opCode == OpCode.CH_VCA_START_UNCONFIGURED)
			{
				m_locking = false;
				CurrentProfile = (action == Britetec.RcpPlus.Action.GET) ? targetIndex : LockByOtherState;
				int targetProfile = m_targetProfile;
				if (targetIndex != targetProfile)
				{
					if (targetProfile == UnknownState)
						Unlock();
					else
						Lock(targetProfile);
				}
			}
			else if (opCode == OpCode.CH_VCA_STOP_CONFIGURED)
			{
				CurrentProfile = UnknownState;
			}
			else if (action == Britetec.RcpPlus.Action.FAIL)
			{
				CurrentProfile = UnknownState;
			}

			if (Commands.TryGetValue(opCode, out string s))
			{
				CmLog.Log(LoggingCategory.VCA, "1VCA LockManager.onLock " + s + ": old profile " + oldCurrentProfile + " new profile: "
					+ this.m_profileIndex + " State: " + this.State
					);

			}
		}


		/// <summary>
		/// obj is the profile index given to sendRequest as user data. Replies are ignored at
		/// shutdown and, when they arrive off-thread, re-posted to the SynchronizingObject before
		/// any state is touched.
		/// </summary>
		private void onLock(object obj, RcpHeader hdr, RcpInputStream payload)
		{
			if (GlobalState.Instance.IsShutdown)
				return;
			if (DeviceManager.SynchronizingObject.InvokeRequired)
			{
				DeviceManager.SynchronizingObject.BeginInvoke(new Action(
					() =>
					{
						onLock(obj, hdr, payload);
					}), null);
				return;
			}
			lock (this)
			{
				int length = payload.available();
				int idx = Convert.ToInt32(obj);
				onLockInternal(hdr.opCode, (Britetec.RcpPlus.Action)hdr.action, idx);
			}
		}

		internal void Unlock()
		{
			lock (this)
			{
				// The target is cleared first so the timer stops re-locking. STOP is sent only
				// while this instance holds the profile.
				m_targetProfile = UnknownState;
				if (State != LockState.LockedByMe)
					return;
				UpdateLock(OpCode.CH_VCA_STOP_CONFIGURED, m_profileIndex);
			}
		}

		internal void Continue()
		{
			lock (this)
			{
				int targetProfile = m_targetProfile;
				// A keep-alive is sent only when the held profile equals the target.
				if (State != LockState.LockedByMe || targetProfile != m_profileIndex)
					return;
				if (targetProfile == UnknownState)
				{
					Unlock();
					return;
				}
				UpdateLock(OpCode.CH_VCA_CONTINUE_CONFIGURED, targetProfile);
			}
		}
		internal bool Lock(int profile)
		{
			// Example: holding 1, Lock(2) sets the target to 2, marks pending and sends STOP 1.
			// After that reply, the continuation sends START 2 unless profile 2 is already
			// current. The camera's VCA config is reset whenever the call gets past the first two
			// checks.
			lock (this)
			{
				if (profile < 0)
					return false;
				if (TargetProfile == profile)
				{
					if (m_locking || CurrentProfile == profile)
						return false;
				}

				m_camera.VcaConfigReset();
				m_targetProfile = profile;
				if (Equals(m_profileIndex, profile) || m_locking)
					return false;
				m_locking = true;

				if (m_profileIndex >= 0)
				{
					UpdateLock(OpCode.CH_VCA_STOP_CONFIGURED, m_profileIndex,
						() =>
						{
							if (m_profileIndex == profile)
								m_locking = false;
							else
								UpdateLock(OpCode.CH_VCA_START_UNCONFIGURED, profile);
						}
					);
					return true;
				}

				UpdateLock(OpCode.CH_VCA_START_UNCONFIGURED, profile);

				return true;
			}
		}

		/// <summary>
		/// Negative indices are ignored. 0xFD is not sent; it is applied locally as a GET reply.
		/// STOP or CONTINUE with nothing held, and START while something is held, skip the request
		/// and run the continuation at once. PTZ devices get a 30000 ms timeout and others get 0.
		/// Without a device client the method returns without sending and without continuing.
		/// </summary>
		internal void UpdateLock(OpCode opcode, int profileindex, Action continueWith = null)
		{
			if (profileindex < 0)
				return;
			lock (this)
			{
				UInt32 p = (UInt32)profileindex;
				if (p == 0xFD)
				{
					onLockInternal(opcode, Britetec.RcpPlus.Action.GET, profileindex);
					continueWith?.Invoke();
					return;
				}
				if (opcode == OpCode.CH_VCA_STOP_CONFIGURED && m_profileIndex < 0)
				{
					continueWith?.Invoke();
					return;
				}

				if (opcode == OpCode.CH_VCA_CONTINUE_CONFIGURED && m_profileIndex < 0)
				{
					continueWith?.Invoke();
					return;
				}


				if (opcode == OpCode.CH_VCA_START_UNCONFIGURED && m_profileIndex >= 0)
				{
					continueWith?.Invoke();
					return;
				}

				int timeOut = 0;
				if (m_camera.Device != null && m_camera.Device.IsPTZCamera)
					timeOut = 30000;

				if (m_camera.Device == null || m_camera.Device.RcppDeviceClass == null || m_camera.Device.RcppDeviceClass.Client == null)
				{
					return;
				}

				RcpOutputStream payload = new RcpOutputStream();
				payload.writeULong(p);
				if(Commands.TryGetValue(opcode, out string s))
				{
					Log("1VCA LockManager.UpdateLock " + s + ": " + p + " State: " + this.State);

				}

				timeOfLastCommand = DateTime.Now;
				RcpCallback callback = null;
				// The continuation is posted after the reply is handled. onLock posts its own work
				// first when called off-thread, so the continuation sees the updated profile.
				if (continueWith != null)
					callback = new RcpCallback((object o, RcpHeader r, RcpInputStream input) =>
					{
						onLock(o, r, input);
						DeviceManager.SynchronizingObject.BeginInvoke((Action)continueWith, null);
					}
					);
				else
					callback = new RcpCallback(onLock);
				m_camera.Device.RcppDeviceClass.Client.sendRequest(timeOut, opcode, 0, Line, payload, callback, profileindex);
			}
		}
	}
}
