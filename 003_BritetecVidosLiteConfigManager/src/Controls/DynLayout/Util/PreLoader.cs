/*
 * Works out which configuration pages are visible for a set of target devices, collects the values
 * those devices lack in their caches while doing so, and requests them. A continuation runs once
 * every device has answered or a timeout has passed. LoadMissingValues drives the sequence: it
 * runs the visibility check, sets per-device pending counts, starts a timer that marshals onLoaded
 * through the given ISynchronizeInvoke, and issues reads whose callbacks count down in
 * ValueForwarderDoneRead. The continuation is run at most once under a lock and can be dropped by
 * Cancel.
 */
using Britetec.RcpPlus;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    public class PreLoader
    {
        /// <summary>
        /// Devices still awaiting replies; this list object is also the lock for completion
        /// handling.
        /// </summary>
        protected List<IDevice> m_toBeLoaded = new List<IDevice>();
        protected Dictionary<Camera, List<int>> m_toBeLoadedCameras = new Dictionary<Camera, List<int>>();
        /// <summary>
        /// Outstanding replies per device: one for its RCP forwarder task plus one per BiCom ID.
        /// </summary>
        protected Dictionary<IDevice, int> m_pendingReads = new Dictionary<IDevice, int>();
        public Dictionary<string, List<ConfigXmlPage>> VisiblePages = new Dictionary<string, List<ConfigXmlPage>>();
        /// <summary>
        /// All visible pages, whose values have to be loaded
        /// </summary>
        public IEnumerable<ConfigXmlPage> Pages
        {
            get
            {
                List<ConfigXmlPage> pages = new List<ConfigXmlPage>();

                foreach (KeyValuePair<string, List<ConfigXmlPage>> item in this.VisiblePages)
                {
                    pages.AddRange(item.Value);
                }
                return pages;
            }
        }

        protected Action m_continueWith;

        /// <summary>
        /// Determines the visible pages and collects the values missing in the device caches
        /// </summary>
        private void GetMissingValuesByDevice(IIoTarget targets, IResourceView resourceView, IEnumerable<ConfigXmlPage> pages, MissingCount missing)
        {
            // missing.OnValueMissing is attached to each device's valueMissingInCache event only
            // during the permission checks, so whatever missing collects comes from lookups made
            // in this window. A page is kept when it is permitted and at least one of its groups
            // is permitted, and pages are grouped by AbsoluteCID without duplicates.
            VisiblePages.Clear();
            int count = 0;
            foreach (IDevice device in targets.Devices)
            {
                device.valueMissingInCache += missing.OnValueMissing;
            }
            foreach (ConfigXmlPage page in pages)
            {
                if (DynLayoutTools.Permitted(page.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Page) || count > 0)
                {
                    int valid = 0;

                    foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
                    {
                        if (DynLayoutTools.Permitted(group.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Other))
                        {
                            valid++;
                        }
                    }
                    if (valid > 0)
                    {
                        if (!VisiblePages.ContainsKey(page.AbsoluteCID))
                        {
                            VisiblePages.Add(page.AbsoluteCID, new List<ConfigXmlPage>());
                        }
                        if (!VisiblePages[page.AbsoluteCID].Contains(page))
                        {
                            VisiblePages[page.AbsoluteCID].Add(page);
                        }
                    }
                }
            }
            foreach (IDevice device in targets.Devices)
            {
                device.valueMissingInCache -= missing.OnValueMissing;
            }
        }

        /// <summary>
        /// Only drops the continuation; reads already issued still arrive and count down.
        /// </summary>
        public void Cancel()
        {
            m_continueWith = null;
        }

        /// <summary>
        /// The timer and the last reply can both reach this method, and invoking and clearing under
        /// one lock keeps the continuation from running twice.
        /// </summary>
        private void onLoaded()
        {
            lock (m_toBeLoaded)
            {
                m_continueWith?.Invoke();
                m_continueWith = null;
            }
        }

        /// <summary>
        /// Returns false without invoking continueWith when nothing is missing, so the caller must
        /// continue by itself. Otherwise it returns true and continueWith runs later from onLoaded.
        /// </summary>
        public bool LoadMissingValues(IIoTarget targets, IResourceView resourceView, IEnumerable<ConfigXmlPage> pages, Action continueWith, ISynchronizeInvoke sync, int maxTimeout = 5000)
        {
            m_continueWith = continueWith;

            // Read Devices which are authenticated
            List<IDevice> authDevices = new List<IDevice>();
            foreach (IDevice device in targets.Devices)
            {
                uint videoInputCount = (uint)(device.Capabilities != null ? device.Capabilities.VideoInputCount : 0);

                if (videoInputCount != 0 && device.Status == DeviceStatus.Authenticated)
                {
                    authDevices.Add(device);
                }
            }

            MissingCount missing = new MissingCount();
            GetMissingValuesByDevice(targets, resourceView, pages, missing);
            //if none value is missing, nothing has to be done!
            if (missing.Rcpp.Count == 0 && missing.Bicom.Count == 0)
            {
                m_continueWith = null;
                return false;
            }

            m_toBeLoaded = missing.Rcpp.Keys.ToList<IDevice>();
            foreach (IDevice device in missing.Bicom.Keys)
            {
                if (!m_toBeLoaded.Contains(device))
                {
                    m_toBeLoaded.Add(device);
                }
            }

            m_pendingReads = new Dictionary<IDevice, int>();
            foreach (IDevice device in m_toBeLoaded)
            {
                // A device with three missing RCP commands and two BiCom IDs gets 1 + 2 = 3, since
                // all its RCP commands share one forwarder task.
                m_pendingReads[device] = (missing.Rcpp.ContainsKey(device) ? 1 : 0) + (missing.Bicom.ContainsKey(device) ? missing.Bicom[device].Count : 0);
            }

            // The wait is 5000 ms, or 30000 ms if any target is a PTZ camera, capped at
            // maxTimeout. With the default cap of 5000, the PTZ value only applies when a caller
            // passes a larger limit.
            var timeout = 5000;
            if (targets.Devices.Any(d => d.IsPTZCamera))
            {
                timeout = 30000;
            }

            if (timeout > maxTimeout)
            {
                timeout = maxTimeout;
            }

            // After the wait, onLoaded runs on the sync object's thread even if replies are still
            // outstanding.
            Task.Delay(timeout).ContinueWith(t => sync.BeginInvoke(new Action(onLoaded), null));
            foreach (KeyValuePair<IDevice, List<string>> pair in missing.Rcpp)
            {
                new ValueForwarderLoadTask(pair.Key, new List<ForwarderValue>(pair.Value.Select(command => new ForwarderValue(RcpPlusValue.GetOpCode(command), (int)RcpPlusValue.GetRcppNumDescr(command), 1,(int)timeout, 0))), ValueForwarderDoneRead, sync);
            }
            if (missing.Bicom.Count() > 0)
            {
                foreach (KeyValuePair<IDevice, List<string>> pair in missing.Bicom)
                {
                    foreach (string bicomId in pair.Value)
                    {
                        // Every reply lowers the device's pending count, so the device is marked
                        // as loaded once its last reply arrives.
                        pair.Key.ReadBiComValue(bicomId, new Utility.ValueOptions(sync, OnValueResponse, bicomId));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts down the device's pending replies and removes the device on its last one, or when
        /// it has no count recorded. A null device or one already removed only triggers the
        /// completion check. The continuation runs once no device and no camera remain.
        /// </summary>
        protected void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            lock(m_toBeLoaded)
            {
                if ((device != null) && m_toBeLoaded.Contains(device))
                {
                    int pending;
                    if (m_pendingReads.TryGetValue(device, out pending) && pending > 1)
                    {
                        m_pendingReads[device] = pending - 1;
                    }
                    else
                    {
                        m_toBeLoaded.Remove(device);
                    }
                }
                if ((m_toBeLoaded.Count == 0) && (m_toBeLoadedCameras.Count == 0))
                {
                    onLoaded();
                }
            }
        }
        /// <summary>
        /// Passes vo.Device, so each BiCom reply counts as one pending reply for that device.
        /// </summary>
        private void OnValueResponse(string id, object val, Utility.ValueOptions vo)
        {
            ValueForwarderDoneRead(vo.Device, null);
        }
        /// <summary>
        /// Removes the tagged index from that camera's list, drops the camera once its list is
        /// empty, then runs the completion check; replies without a Tuple&lt;Camera, int&gt; tag
        /// are ignored.
        /// </summary>
        private void OnValueResponseCameras(string id, object val, Utility.ValueOptions vo)
        {
            Tuple<Camera, int> tuple = vo.Tag as Tuple<Camera, int>;
            if (tuple == null)
            {
                return;
            }
            lock (m_toBeLoadedCameras)
            {
                List<int> camList;
                if (m_toBeLoadedCameras.TryGetValue(tuple.Item1, out camList))
                {
                    if (camList.Contains(tuple.Item2))
                    {
                        camList.Remove(tuple.Item2);
                    }
                    if (camList.Count == 0)
                    {
                        m_toBeLoadedCameras.Remove(tuple.Item1);
                    }
                }
            }
            ValueForwarderDoneRead(null, null);
        }
    }
}
