/*
 * Drives VCA profile locks on cameras through one shared static set of per-camera ProfileLock
 * objects, each of which can have several owners. Callers register through LockCurrent,
 * LockBasedOnVcaMode or Lock, which all pass through AssociateLocks; the first such call also
 * starts a 5-second refresh timer. Callers release through the two UnLock overloads. LockCurrent
 * reads the active profile and hands the reply to the camera's ProfileLock. LockBasedOnVcaMode
 * first reads the setup mode, then either reads the active profile or locks the mode value
 * directly. On each tick the timer sends keep-alives for held locks and retries locks whose target
 * profile is not held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
   public class LockManager
   {
      /// <summary>
      /// Locks with registered owners: AssociateLocks adds them, UnLock removes them and
      /// timer_Elapsed walks them.
      /// </summary>
      static HashSet<ProfileLock> ActiveLocks = new HashSet<ProfileLock>();

      /// <summary>
      /// Raised by ProfileLock through SendProfileLockChanged whenever its CurrentProfile changes,
      /// carrying the state computed after the change.
      /// </summary>
      public static event ProfileLockChanged lockChanged;

      private const double TimerRefreshInterval = 5000;// in ms
      /// <summary>
      /// Created on the first AssociateLocks call and not stopped anywhere in this class.
      /// </summary>
      private static Timer m_timer;

      /// <summary>
      /// Every element of cameras must be a Camera, or the foreach cast throws
      /// InvalidCastException; the same holds for every method here that loops with Camera.
      /// </summary>
      public static void LockCurrent(object owner, IEnumerable<ISubDevice> cameras)
      {
         AssociateLocks(owner, cameras);
         foreach (Camera c in cameras)
         {
            lock (c)
            {
               // Cameras already mid-lock and devices without an RCP class get no read; the reply
               // goes to ProfileLock.onProfile, which locks the reported profile.
               if (!c.Lock.Pending && c.Device.RcppDeviceClass != null)
               {
                  c.Device.RcppDeviceClass.ReadDeviceValue(OpCode.CH_VCA_ACTIVE_PROFILE, c.Lock.Line, new ValueOptions(c.Lock.onProfile, c.Lock));
               }
            }
         }
      }

      public static void LockBasedOnVcaMode(object owner, IEnumerable<ISubDevice> cameras)
      {
         AssociateLocks(owner, cameras);
         foreach (Camera c in cameras)
         {
            lock (c)
            {
               if (!c.Lock.Pending && c.Device.RcppDeviceClass != null)
               {
                  // The camera is passed as the tag so OnVcaModeReponse can find it again; its ID
                  // is used as the line.
                  c.Device.RcppDeviceClass.ReadDeviceValue(OpCode.CH_VCA_SETUP_MODE, (UInt16)(c.ID), new ValueOptions(OnVcaModeReponse, c));
               }
            }
         }
      }

      public static void OnVcaModeReponse(string id, object val, ValueOptions vo)
      {
         Camera c = vo.Tag as Camera;
         // A failed read or a missing camera tag is only logged; no lock is attempted.
         if (c == null || vo.Error == true)
         {
            CmLog.Log(LoggingCategory.VCA, "Failed to load vca mode for LockCurrentBasedOnVCAmode");
            return;
         }
         lock (c)
         {
            // A lock that started while the read was in flight wins, and the reply is dropped.
            if (c.Lock.Pending)
               return;
            if (val == null)
               return;
            TabPageVideo.VcaMode m = (TabPageVideo.VcaMode)val;
            // Configured and Live modes need the active profile read. Any other mode's numeric
            // value is passed to Lock as the profile index, so a mode value of 3 means Lock(3).
            switch (m)
            {
               case TabPageVideo.VcaMode.VCA_Mode_Configured:
               case TabPageVideo.VcaMode.VCA_Mode_Live:
                  { //we need to get the current profile
                     c.Device.RcppDeviceClass.ReadDeviceValue(OpCode.CH_VCA_ACTIVE_PROFILE, c.Lock.Line, new ValueOptions(c.Lock.onProfile, c.Lock));
                     break;
                  }
               default:
                  c.Lock.Lock((byte)(m));
                  break;
            }

            // If no lock is pending afterwards, the setup mode is read again with this same
            // callback. The cycle therefore repeats until a lock is pending or the device class is
            // gone.
            if (!c.Lock.Pending && c.Device.RcppDeviceClass != null)
            {
               c.Device.RcppDeviceClass.ReadDeviceValue(OpCode.CH_VCA_SETUP_MODE, (UInt16)(c.ID), new ValueOptions(OnVcaModeReponse, c));

            }
         }
      }

      private static void AssociateLocks(object owner, IEnumerable<ISubDevice> cameras)
      {
         if (m_timer == null)
         {
            m_timer = new Timer(TimerRefreshInterval);
            m_timer.Elapsed += timer_Elapsed;
            // Elapsed runs on the SynchronizingObject's thread, which is the same thread
            // ProfileLock posts its RCP replies to.
            m_timer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_timer.Start();
         }

         foreach (Camera c in cameras)
         {
            lock (c)
            {
               // A camera has exactly one ProfileLock, and both collections are sets, so
               // registering the same owner twice changes nothing.
               ProfileLock plock = c.Lock;
               if (!plock.Owners.Contains(owner))
                  plock.Owners.Add(owner);
               if (!ActiveLocks.Contains(plock))
                  ActiveLocks.Add(plock);
            }
         }
      }

      public static void UnLock(object owner)
      {
         // Iterates a copy, because a successful Release removes entries from ActiveLocks. A lock
         // leaves the set only when Release reports this owner was its last.
         List<ProfileLock> locks = new List<ProfileLock>(ActiveLocks);
         foreach (ProfileLock plock in locks)
         {
            lock (plock.Camera)
            {
               if (plock.Release(owner))
                  ActiveLocks.Remove(plock);
            }
         }
      }

      public static void UnLock(List<Camera> cameras)
      {
         List<ProfileLock> locks = new List<ProfileLock>(ActiveLocks);
         foreach (ProfileLock plock in locks)
         {
            // Every owner of each matching camera's lock is released and the lock is removed from
            // the set. For owners {A, B}, Release(A) returns false and Release(B) triggers the
            // unlock.
            if (cameras.Any(c=>c.Lock==plock))
            {
               lock (plock.Camera)
               {
                  List<object> lookupOwners = new List<object>(plock.Owners);
                  foreach (object owner in lookupOwners)
                  {
                     plock.Release(owner);
                  }
                  ActiveLocks.Remove(plock);
               }
            }
         }
      }

      /// <summary>
      /// Returns true if at least one camera started a lock sequence. It returns false when the
      /// profile is negative, or when every camera already holds that profile or is pending toward
      /// it.
      /// </summary>
      public static bool Lock(IDynControl owner, IEnumerable<ISubDevice> cameras, int profile)
      {
         AssociateLocks(owner, cameras);
         bool retVal = false;
         foreach (Camera c in cameras)
         {
            lock (c)
            {
               // The non-short-circuit |= makes sure Lock runs on every camera.
               retVal |= c.Lock.Lock(profile);
            }
         }
         return retVal;
      }

      internal static void SendProfileLockChanged(ProfileLock plock, LockState state)
      {
         if (lockChanged != null)
            lockChanged(plock, state);
      }

      static void timer_Elapsed(object sender, ElapsedEventArgs e)
      {
         foreach (ProfileLock plock in ActiveLocks)
         {
            lock (plock.Camera)
            {
               if (plock.State == LockState.LockedByMe)
               {
                  // Keep-alive: if the last command was sent 12 s ago, Continue re-sends CONTINUE
                  // for the held profile. With a 5 s tick and a 10 s threshold, a held lock is
                  // refreshed every 10–15 s.
                  if ((DateTime.Now - plock.TimeOfLastCommand).TotalSeconds > 10.0)
                  {
                     plock.Continue();
                     continue;
                  }
               }
               // A lock that wants a profile but is Unknown or LockedByOther is requested again.
               // Lock returns early when it is already pending for that target.
               if (plock.State != LockState.LockedByMe && plock.TargetProfile != -1)
               {
                  plock.Lock(plock.TargetProfile);
               }
            }
         }
      }
   }
}
