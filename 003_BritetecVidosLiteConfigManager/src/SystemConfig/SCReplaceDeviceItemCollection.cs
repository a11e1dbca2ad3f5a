/*
 * Tracks pending SCReplaceDeviceItem jobs through one shared Instance; each job writes a device's
 * changed URL or IP into the system configurations. Items are either queued with Add and run
 * together by StartReplace, or created and run at once by ReplaceIpAddress or ReplaceUrl. Each
 * item reports through SCReplaceDeviceItem_Finished, which removes and disposes it and forwards
 * finished with the device and result. That handler also raises allFinished whenever the bag is
 * empty after a report.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// This is the collection of devices which IP address have changed and the changes need to save into the system configurations.
    /// </summary>
    public class SCReplaceDeviceItemCollection
    {
        #region -----Events-----
        public delegate void FinishedEvent(IDevice device, bool success);
        public event FinishedEvent finished;
        public delegate void AllFinishedEvent();
        public event AllFinishedEvent allFinished;
        #endregion

        #region -----Properties-----
        /// <summary>
        /// Counts the items not yet finished; it drops as each one reports completion.
        /// </summary>
        public int Items { get { return m_scReplaceDeviceItem.Count; } }
        #endregion

        #region -----Attributes-----
        private static SCReplaceDeviceItemCollection m_scReplaceDeviceItemCollection;
        private ConcurrentBag<SCReplaceDeviceItem> m_scReplaceDeviceItem = new ConcurrentBag<SCReplaceDeviceItem>();
        private readonly object m_scReplaceDeviceItemLock = new object();
        #endregion

        #region -----Functions-----
        /// <summary>
        /// Created on first access and then shared by every caller.
        /// </summary>
        public static SCReplaceDeviceItemCollection Instance
        {
            get
            {
                if (m_scReplaceDeviceItemCollection == null)
                    m_scReplaceDeviceItemCollection = new SCReplaceDeviceItemCollection();
                return m_scReplaceDeviceItemCollection;
            }
        }

        public void Clear()
        {
            // TryTake empties the bag item by item. Dispose unhooks each item from its configs' DB
            // change events and clears its pending saves.
            while (m_scReplaceDeviceItem.TryTake(out SCReplaceDeviceItem i))
            {
                i.Dispose();
            }
        }

        public void Add(IDevice device, string newIpAddress, bool checkDuplicateAddresses)
        {
            // ipAddressOnly is true, so when the item runs only the IP is copied onto a clone of
            // the device's current URL, and the rest of that URL is kept.
            Add(device, new Url(newIpAddress), checkDuplicateAddresses, true);
        }

        public void Add(IDevice device, Url newUrl, bool checkDuplicateAddresses, bool ipAddressOnly)
        {
            SCReplaceDeviceItem i = new SCReplaceDeviceItem(device, newUrl, checkDuplicateAddresses, ipAddressOnly);
            i.finished += SCReplaceDeviceItem_Finished;
            lock (m_scReplaceDeviceItemLock)
            {
                m_scReplaceDeviceItem.Add(i);
            }
        }

        public void StartReplace()
        {
            List<SCReplaceDeviceItem> list = new List<SCReplaceDeviceItem>();
            // The items are copied first because an item can finish inside ReplaceUrl, and the
            // handler then assigns a new bag to m_scReplaceDeviceItem.
            foreach (SCReplaceDeviceItem scReplaceDeviceItem in m_scReplaceDeviceItem)
                list.Add(scReplaceDeviceItem);
            foreach (SCReplaceDeviceItem item in list)
                item.ReplaceUrl(item.Device, item.NewUrl, item.CheckDuplicateAddresses, item.IpAddressOnly);
        }

        /// <summary>
        /// Full signature convenient replacing the IP address in the list of specified configs
        /// </summary>
        /// <param name="device"></param>
        /// <param name="newIpAddress"></param>
        /// <param name="checkDuplicateAddresses"></param>
        /// <param name="affectedConfigs"></param>
        public void ReplaceIpAddress(IDevice device,
                                string newIpAddress,
                                bool checkDuplicateAddresses,
                                List<ISystemConfig> affectedConfigs = null)
        {
            ReplaceUrl(device, new Url(newIpAddress), checkDuplicateAddresses, true, affectedConfigs);
        }

        /// <summary>
        /// Full signature convenient replacing the URL in the list of specified configs
        /// </summary>
        /// <param name="device"></param>
        /// <param name="newUrl"></param>
        /// <param name="checkDuplicateAddresses"></param>
        /// <param name="ipAddressOnly"></param>
        /// <param name="affectedConfigs">
        /// All affected configs, or null. If null, affected configs are searched in all configs.
        /// If not null, possible affected configs are selected upstream and put to the method
        /// </param>
        public void ReplaceUrl(IDevice device,
                                Url newUrl,
                                bool checkDuplicateAddresses,
                                bool ipAddressOnly, List<ISystemConfig> affectedConfigs = null)
        {
            // The item is added to the bag before it runs because ReplaceUrl can raise finished
            // before returning, e.g. when the device already has the new address. If the item
            // weren't in the bag yet, the handler would report a null device and the item would
            // stay pending.
            SCReplaceDeviceItem scReplaceDeviceItem = new SCReplaceDeviceItem();
            scReplaceDeviceItem.finished += SCReplaceDeviceItem_Finished;
            lock (m_scReplaceDeviceItemLock)
            {
                m_scReplaceDeviceItem.Add(scReplaceDeviceItem);
            }
            scReplaceDeviceItem.ReplaceUrl(device, newUrl, checkDuplicateAddresses, ipAddressOnly, affectedConfigs);
        }

        #endregion

        #region -----Events functions-----
        private void SCReplaceDeviceItem_Finished(SCReplaceDeviceItem scReplaceDeviceItem, bool success)
        {
            IDevice device = null;
            // Unhooks first, so a second finished from the same item doesn't reach this handler
            // again.
            scReplaceDeviceItem.finished -= this.SCReplaceDeviceItem_Finished;
            bool empty;
            lock (m_scReplaceDeviceItemLock)
            {
                if (m_scReplaceDeviceItem.Contains(scReplaceDeviceItem))
                {
                    device = scReplaceDeviceItem.Device;
                    scReplaceDeviceItem.Dispose();
                    // ConcurrentBag has no Remove, so a new bag is built from all other items.
                    // Contains and Except compare by reference, since SCReplaceDeviceItem doesn't
                    // override Equals.
                    m_scReplaceDeviceItem = new ConcurrentBag<SCReplaceDeviceItem>(
                        m_scReplaceDeviceItem.Except(new SCReplaceDeviceItem[] { scReplaceDeviceItem }));
                }
                // Read under the lock so the emptiness check matches the removal just made; both
                // events are raised after the lock is released.
                empty = m_scReplaceDeviceItem.Count == 0;
            }
            // device is null when the item was no longer in the bag.
            finished?.Invoke(device, success);
            if (allFinished != null && empty)
            {
                allFinished();
            }
        }
        #endregion
    }
}
