/*
 * Keeps at most one live video dialog per sender device in a static dictionary, creating it on the
 * first request and reusing it afterwards. One Load overload shows and focuses the dialog at once,
 * then brings it to the front half a second later. The other adds it to a pending list and starts
 * a 50 ms WinForms timer, whose single tick shows and focuses every queued dialog. Closing a
 * dialog removes its dictionary entry through the FormClosed handler. Init must run before the
 * timer-based Load or Shutdown, because both use the timer it creates.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class LiveVideoDialogLoader
	{
		private static System.Windows.Forms.Timer m_dialogTimer;

		public static void Init()
		{
			m_dialogTimer = new System.Windows.Forms.Timer();
			// The tick handler stops the timer straight away, so each Start yields exactly one
			// tick about 50 ms later.
			m_dialogTimer.Interval = 50; 
			m_dialogTimer.Tick += new EventHandler(DialogTimerEventProcessor);
		}

		public static void Shutdown()
		{
			m_shutdown = true;
			m_dialogTimer.Stop();

			// Dialogs are copied out under the lock and closed afterwards, because Close raises
			// FormClosed and that handler removes entries from the same dictionary, which would
			// break the enumeration.
			List<LiveVideoDialog> liveDialogList = new List<LiveVideoDialog>();
			
			lock(m_liveVideoDialogByDevice)
			{
				foreach(KeyValuePair<IDevice, LiveVideoDialog> item in m_liveVideoDialogByDevice)
				{
					liveDialogList.Add(item.Value);
				}
			}

			foreach(LiveVideoDialog dialogue in liveDialogList)
			{
				dialogue.Close();
			}
		}

		public static void Load(IDevice device, int videoInput, LiveVideoDialog.EncoderType encoder, bool _1to1View)
		{
			// Devices that are not senders return here without creating, showing or queuing a
			// dialog.
			if (!DeviceTools.IsSender(device))
				return;							// no decoder dialogues

			lock(m_liveVideoDialogByDevice)
			{
				if (!m_liveVideoDialogByDevice.ContainsKey(device))
				{
					// no dialogue present yet
					LiveVideoDialog dialogue = new LiveVideoDialog(device, videoInput, encoder, _1to1View);
					dialogue.TopMost = Settings.Settings.LiveVideoDialogTopMost;
					dialogue.FormClosed += new System.Windows.Forms.FormClosedEventHandler(LiveVideoDialogClosed);
					m_liveVideoDialogByDevice.Add(device, dialogue);
				}

				LiveVideoDialog dialogue2 = m_liveVideoDialogByDevice[device];
				dialogue2.Show();
				dialogue2.Focus();

				// The continuation runs off the UI thread after 500 ms, so it checks that the
				// dialog still has a live handle and marshals BringToFront back to the UI thread
				// with BeginInvoke.
				System.Threading.Tasks.Task.Delay(500).ContinueWith(t => {

					if (dialogue2.IsHandleCreated && !dialogue2.IsDisposed)
					{
						dialogue2.BeginInvoke(new Action(dialogue2.BringToFront));
					}
				});
			}
		}

		public static void Load(IDevice device, int videoInput, LiveVideoDialog.EncoderType encoder, bool timer, bool _1to1View, bool _temporaryPTZControl)
		{
			if (!DeviceTools.IsSender(device))
				return;						// no decoder dialogues

			lock(m_liveVideoDialogByDevice)
			{
				LiveVideoDialog dialogue = null;

				if (!m_liveVideoDialogByDevice.ContainsKey(device))
				{
					// no dialogue present yet
					dialogue = new LiveVideoDialog(device, videoInput, encoder, _1to1View);
					dialogue.TopMost = Settings.Settings.LiveVideoDialogTopMost;
					// The flag is applied only when a new dialog is created; a dialog that already
					// exists keeps its current setting.
					if(_temporaryPTZControl)
						dialogue.TemporaryPTZControl = true;
					dialogue.FormClosed += new System.Windows.Forms.FormClosedEventHandler(LiveVideoDialogClosed);
					m_liveVideoDialogByDevice.Add(device, dialogue);
				}
				else
				{
					dialogue = m_liveVideoDialogByDevice[device];
				}

				lock(m_liveVideoDialogTimer)
				{
					// The Contains check queues a dialog only once, even if Load is called several
					// times before the tick.
					if (dialogue != null && !m_liveVideoDialogTimer.Contains(dialogue))
						m_liveVideoDialogTimer.Add(dialogue);
				}
			}

			// Started outside both locks; the tick then runs on the UI thread, where Show and
			// Focus are made.
			m_dialogTimer.Start();
		}

		private static void LiveVideoDialogClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			LiveVideoDialog dialogue = (LiveVideoDialog) sender;
			if (dialogue == null)
				return;

			lock(m_liveVideoDialogByDevice)
			{
				// The entry is found by the dialog's Device first; if that is not a key, the
				// dictionary is scanned for the dialog by reference, so the entry still goes away.
				if (m_liveVideoDialogByDevice.ContainsKey(dialogue.Device))
				{
					m_liveVideoDialogByDevice.Remove(dialogue.Device);
					// A newly built delegate for the same static method compares equal to the one
					// added in Load, so this unsubscribes the handler.
					dialogue.FormClosed -= new System.Windows.Forms.FormClosedEventHandler(LiveVideoDialogClosed);
				}
				else
				{
					IDevice deviceToRemove = null;

					foreach (KeyValuePair<IDevice, LiveVideoDialog> kvp in m_liveVideoDialogByDevice)
					{
						if (System.Object.ReferenceEquals(kvp.Value, dialogue))
						{
							deviceToRemove = kvp.Key;
							break;
						}
					}

					if (deviceToRemove != null)
					{
						m_liveVideoDialogByDevice.Remove(deviceToRemove);
						dialogue.FormClosed -= new System.Windows.Forms.FormClosedEventHandler(LiveVideoDialogClosed);
					}
				}
			}
		}

		/// <summary>
		/// Each sender device maps to its single dialog; the dictionary also serves as the lock for
		/// every access to it.
		/// </summary>
		private static Dictionary<IDevice, LiveVideoDialog> m_liveVideoDialogByDevice = new Dictionary<IDevice, LiveVideoDialog>();
		/// <summary>
		/// Holds dialogs waiting for the next tick; it is emptied after every tick and has its own
		/// lock.
		/// </summary>
		private static List<LiveVideoDialog> m_liveVideoDialogTimer = new List<LiveVideoDialog>();
		/// <summary>
		/// Set by Shutdown and never reset, so later ticks do nothing.
		/// </summary>
		private static bool m_shutdown = false;

		private static void DialogTimerEventProcessor(Object myObject, EventArgs myEventArgs) 
		{ 
			if (m_dialogTimer != null)
				m_dialogTimer.Stop();

			// After Shutdown, queued dialogs are left unshown and the queue is not cleared.
			if (m_shutdown)
				return;

			lock(m_liveVideoDialogTimer)
			{
				foreach(LiveVideoDialog d in m_liveVideoDialogTimer)
				{
					d.Show();
					d.Focus();
				}

				m_liveVideoDialogTimer.Clear();
			}
		}
	}
}
