/*
 * Works out which page groups can be shown for the given targets and, before showing them, reads
 * the device values that were missing from the cache while deciding. LoadMissingValues runs
 * GetMissingValuesByDevice with a fresh MissingCount. It then starts RCPP reads through
 * ValueForwarderLoadTask and a BiCom read per command, and every completion goes through
 * ValueForwarderDoneRead, which removes the device from m_toBeLoaded. The stored continuation runs
 * through onLoaded either when that list empties or when a timer fires, whichever comes first, and
 * at most once, because onLoaded clears it. Cancel drops the continuation so neither path calls
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.Device;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    public class PageGroupPreLoader
    {
        /// <summary>
        /// Devices whose reads have not finished; also the lock object under which the continuation
        /// is run and cleared.
        /// </summary>
        protected List<IDevice> m_toBeLoaded = new List<IDevice>();
        protected List<string> m_visiblePageGroups = new List<string>();
        protected Action m_continueWith;
        /// <summary>
        /// Returns a copy taken under the lock, so the list can change while callers iterate.
        /// </summary>
        public IEnumerable<string> PageGroups { get { lock (m_visiblePageGroups) { return new List<string>(m_visiblePageGroups); } } }


        private void GetMissingValuesByDevice(
            IIoTarget targets, 
            IResourceView resourceView,
            IEnumerable<ConfigXmlPage> pages,
            MissingCount missingCount)
        {
            lock (m_visiblePageGroups)
                m_visiblePageGroups.Clear();
            // Groups pages by their PageGroup name, keeping page order within a group.
            Dictionary<string, List<ConfigXmlPage>> pagesOfGroups = new Dictionary<string, List<ConfigXmlPage>>();
            foreach (ConfigXmlPage page in pages)
            {
                if (!pagesOfGroups.ContainsKey(page.PageGroup))
                    pagesOfGroups.Add(page.PageGroup, new List<ConfigXmlPage>());
                pagesOfGroups[page.PageGroup].Add(page);
            }

            // First pass: a group is visible when at least one of its pages is permitted at page
            // level and that page has at least one permitted group.
            foreach (KeyValuePair<string, List<ConfigXmlPage>> kvp in pagesOfGroups)
            {
                bool visible = false;
                foreach (ConfigXmlPage page in kvp.Value)
                    if (DynLayoutTools.Permitted(page.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Page))
                    {
                        foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
                            if (DynLayoutTools.Permitted(group.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Other))
                            {
                                visible = true;
                                break;
                            }
                        if (visible)
                            break;
                    }
                if (visible)
                    lock (m_visiblePageGroups)
                        m_visiblePageGroups.Add(kvp.Key);
            }
            // The handler is attached only around the second pass, so only cache misses raised
            // during that pass are recorded.
            foreach (IDevice d in targets.Devices)
            {
                d.valueMissingInCache += missingCount.OnValueMissing;
            }
            try
            {
                foreach (KeyValuePair<string, List<ConfigXmlPage>> kvp in pagesOfGroups)
                {
                    if (!m_visiblePageGroups.Contains(kvp.Key))
                    {
                        bool visibleDueToInvalidVals = false;
                        foreach (ConfigXmlPage page in kvp.Value)
                            if (DynLayoutTools.Permitted(page.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Page) || missingCount.CacheMissingCount > 0)
                            {
                                foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
                                    if (DynLayoutTools.Permitted(group.Attributes, resourceView, targets, DynLayoutTools.PermmitedLevels.Other))
                                    {
                                        visibleDueToInvalidVals = true;
                                        break;
                                    }
                                if (visibleDueToInvalidVals)
                                    break;
                            }
                        if (visibleDueToInvalidVals)
                            lock (m_visiblePageGroups)
                                m_visiblePageGroups.Add(kvp.Key);
                    }
                }
            }
            finally
            {
                // Detached in finally so the handler does not stay subscribed, even when a
                // permission check throws.
                foreach (IDevice d in targets.Devices)
                {
                    d.valueMissingInCache -= missingCount.OnValueMissing;
                }
            }
        }

        public void Cancel()
        {
            m_continueWith = null;
        }

        private void onLoaded()
        {
            lock (m_toBeLoaded)
            {
                m_continueWith?.Invoke();
                m_continueWith = null;
            }
        }

        public bool LoadMissingValues(
            IIoTarget targets,
            IResourceView resourceView,
            IEnumerable<ConfigXmlPage> pages,
            Action continueWith,
            System.ComponentModel.ISynchronizeInvoke sync,
            int maxTimeout = 5000
            )
        {
            m_continueWith = continueWith;
            MissingCount missingCount = new MissingCount();
            GetMissingValuesByDevice(targets, resourceView, pages, missingCount);
            // Nothing missing: the continuation is cleared and not called, and false tells the
            // caller to go on itself.
            if (missingCount.Rcpp.Count == 0 && missingCount.Bicom.Count == 0)
            {
                m_continueWith = null;
                return false;
            }

            m_toBeLoaded = missingCount.Rcpp.Keys.ToList();
            foreach (IDevice d in missingCount.Bicom.Keys)
                if (!m_toBeLoaded.Contains(d))
                    m_toBeLoaded.Add(d);
            // Default 5000 ms, 30000 ms if any target is a PTZ camera, then capped at maxTimeout;
            // for a PTZ camera with maxTimeout 10000 the result is 10000.
            var timeout = 5000;
            if (targets.Devices.Any(d => d.IsPTZCamera))
                timeout = 30000;
            if (timeout > maxTimeout)
                timeout = maxTimeout;
            // After the timeout onLoaded is posted to the sync thread even if reads are still
            // pending; if they already finished, the continuation is null by then.
            Task.Delay(timeout).ContinueWith((t) =>
            {
                return sync.BeginInvoke(new Action(onLoaded), null);
            });
            lock (missingCount.Rcpp)
            {
                foreach (KeyValuePair<IDevice, List<string>> kvp in missingCount.Rcpp)
                {
                    // One load task per device, with one value per missing command, each read with
                    // the computed timeout.
                    new ValueForwarderLoadTask(kvp.Key,
                        new List<ForwarderValue>(kvp.Value.Select(command => new ForwarderValue(
                            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.GetOpCode(command),
                            (int)Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.GetRcppNumDescr(command),
                            1,
                            timeout))),
                        ValueForwarderDoneRead, sync);
                }
            }
            lock (missingCount.Bicom)
            {
                if (missingCount.Bicom.Count() > 0)
                {
                    foreach (KeyValuePair<IDevice, List<string>> kvp in missingCount.Bicom)
                    {
                        foreach (string command in kvp.Value)
                        {
                            // Each BiCom command is read separately; its response is reported
                            // through OnValueResponse.
                            kvp.Key.ReadBiComValue(command, new ValueOptions(sync, OnValueResponse, command));
                        }
                    }
                }
            }
            return true;
        }

        protected void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            lock (m_toBeLoaded)
            {
                if (device != null)
                    if (m_toBeLoaded.Contains(device))
                        m_toBeLoaded.Remove(device);
                // Reaching zero pending devices triggers onLoaded; the lock is reentrant, so
                // onLoaded can take it again on the same thread.
                if (m_toBeLoaded.Count() == 0)
                {
                    onLoaded();
                }
            }
        }

        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            ValueForwarderDoneRead(vo.Device, null);
        }
    }
}
