using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Save the replaced IP address to the system configurations and the devices.xml.
    /// </summary>
    public class SCReplaceDeviceItem
    {
        #region -----Events-----
        /// <summary>
        /// Raised with success true when every affected configuration confirmed the new URL, or
        /// when nothing had to be saved.
        /// </summary>
        public delegate void FinishedEvent(SCReplaceDeviceItem scReplaceDeviceItem, bool success);
        public event FinishedEvent finished;
        #endregion

        #region -----Properties-----
        public IDevice Device { get { return m_device; } }
        public Url NewUrl { get { return m_newUrl; } }
        public bool CheckDuplicateAddresses { get { return m_checkDuplicateAddresses; } }
        public bool IpAddressOnly { get { return m_ipAddressOnly; } }
        #endregion

        #region -----Attributes-----
        private IDevice m_device = null;
        private Url m_newUrl = null;
        private bool m_checkDuplicateAddresses;
        private bool m_ipAddressOnly;
        private bool m_error = false;
        private bool m_done = false;
        /// <summary>
        /// One configuration device per configuration that must be updated; also the set of
        /// configurations whose scDBChanged is subscribed.
        /// </summary>
        private Dictionary<ISystemConfig, SCDevice> m_deviceToSave = new Dictionary<ISystemConfig, SCDevice>();
        /// <summary>
        /// Configuration ID to the URL xpath still awaiting a change reply; finished is raised when
        /// this becomes empty.
        /// </summary>
        private Dictionary<string, string> m_urlsToSave = new Dictionary<string, string>();
        #endregion

        #region -----Constructors/Destructor-----
        public SCReplaceDeviceItem()
        {
        }

        public SCReplaceDeviceItem(IDevice device, Url newUrl, bool checkDuplicateAddresses, bool ipAddressOnly)
        {
            m_device = device;
            m_newUrl = newUrl;
            m_checkDuplicateAddresses = checkDuplicateAddresses;
            m_ipAddressOnly = ipAddressOnly;
        }

        public void Dispose()
        {
            // Save data must be removed
            if (m_deviceToSave != null)
            {
                // Unsubscribes before clearing, since after Clear the subscribed configurations
                // are no longer known.
                lock (m_deviceToSave)
                {
                    foreach (ISystemConfig isc in m_deviceToSave.Keys)
                        isc.scDBChanged -= this.m_systemConfig_DBChanged;
                    m_deviceToSave.Clear();
                }
            }
            m_urlsToSave?.Clear();
        }
        #endregion

        #region -----Functions-----

        /// <summary>
        /// Replace the Url of a device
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
                               bool ipAddressOnly, 
                               List<ISystemConfig> affectedConfigs = null)
        {
            // Clears state and handlers of a previous run so replies to it are not counted now.
            Reset();
            m_device = device;
            if (ipAddressOnly)
            {
                // Only the IP address changes; the rest of the device's current URL is kept.
                m_newUrl = device.URL.Clone();
                m_newUrl.IpAddress = newUrl.IpAddress;
            }
            else
            {
                m_newUrl = newUrl;
            }
            m_checkDuplicateAddresses = checkDuplicateAddresses;
            m_ipAddressOnly = ipAddressOnly;
            IDevice oldDevice = device;
            IDevice curDevice = null;
            // The old URL ID is captured before the URL is replaced, because it finds the
            // configuration devices still using the old address.
            string oldIp = device.URL.IpAddress;
            string oldUrlID = oldDevice.URL.ID;
            // First we need to check if the new IP address was already exist in the current system.
            IDevice dev = DeviceManager.GetDeviceByUrlIDAndMacAddress(m_newUrl.ID, oldDevice.MacAddress);
            // If exist then wa able to save this IP address for current device.
            // The current device is release and configs which use this device we change the device to the already exist device.
            if (dev != null)
            {
                // If the devices are same save only the new IP address in device list and system config
                if (oldDevice.URL.IpAddress == dev.URL.IpAddress)
                {
                    // Same IP on both: no configuration needs changing, so the run finishes at
                    // once with success.
                    if (checkDuplicateAddresses)
                        DeviceManager.CheckDuplicateAddresses();
                    if (ipAddressOnly == false && m_newUrl.DomainName.Length > 0 && oldDevice.URL.DomainName.Length > 0 && oldDevice.URL.DomainName != m_newUrl.DomainName)
                        oldDevice.URL.DomainName = m_newUrl.DomainName;
                    m_done = true;
                    finished?.Invoke(this, true);
                    return;
                }
                else
                {
                    if (ipAddressOnly)
                        dev.URL.IpAddress = m_newUrl.IpAddress;
                    else
                        dev.SetUrl(m_newUrl);
                    // The existing device takes the new URL and the old entry is removed, so
                    // configurations are updated with the existing device's URL.
                    curDevice = dev;
                    DeviceManager.Remove(oldDevice);
                }
            }
            else
            {
                // Save new IP address
                if (ipAddressOnly)
                    oldDevice.URL.IpAddress = m_newUrl.IpAddress;
                else
                    oldDevice.SetUrl(m_newUrl);
                curDevice = oldDevice;
            }
            // Runs for both branches after the device's URL was set.
            DeviceManager.ReplaceURL(oldDevice, m_newUrl);
            if (checkDuplicateAddresses)
                DeviceManager.CheckDuplicateAddresses();
            //Save changes to system configurations.

            List<ISystemConfig> list = affectedConfigs != null ? affectedConfigs : 
                SystemConfigCollection.GetSystemConfigListBySCDeviceUrlID(oldUrlID);
            // Guards m_deviceToSave against Reset or Dispose called from another thread.
            lock (m_deviceToSave)
            {
                // Change IP again for not saved config devices.
                // First we need to find the exact device.
                if (list.Count > 0)
                {
                    foreach (ISystemConfig isc in list)
                    {
                        List<SCDevice> l2 = isc.SCDeviceCollection.GetDevicesByUrlID(oldUrlID);
                        //if we have several devices with same Url ID, we need to compare MAC
                        //devices with different MACS should not be saved (already done on prev step for deviceManager)
                        foreach (SCDevice scDevice in l2.Where(d => d.MAC.Equals(curDevice.MacAddress)))
                        {
                            m_deviceToSave.Add(isc, scDevice);
                            break;
                        }
                        //if we have not found device with same MAC, we can save device a first one in collection
                        if (!m_deviceToSave.ContainsKey(isc) && l2.Count > 0)
                            m_deviceToSave.Add(isc, l2[0]);
                    }
                }
                else // If the old URL ID there is no SC device, this is probably new device, we need to browse with the new URL id.
                {
                    // With no configuration using the old URL ID, configurations already holding
                    // the new URL ID are checked.
                    bool newIPSaved = true;
                    foreach (KeyValuePair<ISystemConfig, List<SCDevice>> keyValue in SystemConfigCollection.GetSystemConfigAndSCDeviceDict(m_newUrl.ID))
                    {
                        foreach (SCDevice scDevice in keyValue.Value.Where(d => d.MAC.Equals(curDevice.MacAddress)))
                        {
                            m_deviceToSave.Add(keyValue.Key, scDevice);
                            break;
                        }
                        if (!m_deviceToSave.ContainsKey(keyValue.Key) && keyValue.Value.Count > 0)
                            m_deviceToSave.Add(keyValue.Key, keyValue.Value[0]);
                        
                        // A configuration whose device URL differs from the device's current URL
                        // still needs saving.
                        if (m_deviceToSave.ContainsKey(keyValue.Key) && 
                            !m_deviceToSave[keyValue.Key].URL.SecureURL.Equals(device.URL.SecureURL))
                        {
                            newIPSaved = false;
                        }
                    }
                    // All configurations already hold the address, so no save or reply wait is
                    // needed.
                    if (newIPSaved)
                    {
                        m_done = true;
                        finished?.Invoke(this, true);
                        return;
                    }
                }
                // Iterates a copy so DBChangeReply or Reset from another thread cannot change the
                // collection being enumerated.
                Dictionary<ISystemConfig, SCDevice> dics = new Dictionary<ISystemConfig, SCDevice>(m_deviceToSave);
                
                //Dictionary to store the URL xpaths of file based configs,
                //which are registered immediately.
                Dictionary<string, string> dictForImmediateRegister = new Dictionary<string, string>();

                foreach (KeyValuePair<ISystemConfig, SCDevice> kvp in dics)
                {
                    ISystemConfig isc = kvp.Key;
                    // Removing first keeps the handler attached only once when the same
                    // configuration is handled again.
                    isc.scDBChanged -= this.m_systemConfig_DBChanged;
                    isc.scDBChanged += this.m_systemConfig_DBChanged;
                    string xpath = "/system/devices/device[@id='" + kvp.Value.ID + "']/url";
                    // Registered before the update so a reply arriving during UpdateDeviceURL
                    // finds its xpath; a configuration ID already present throws.
                    m_urlsToSave.Add(isc.ID, xpath);
                    SCUtil.UpdateDeviceURL(isc, kvp.Value.ID, curDevice.URL);
                    // File configurations send no change reply, so their saves are confirmed
                    // below.
                    if (isc.Type == SCDBType.File)
                    {
                        dictForImmediateRegister.Add(isc.ID, xpath);
                    }
                }
                foreach (KeyValuePair<string, string> item in dictForImmediateRegister)
                {
                    //call imitation of the DB change reply to register the saved URL.
                    DBChangeReply(item.Key, item.Value, true);
                }
            }
        }

        private void m_systemConfig_DBChanged(string srvID, Britetec.VidosLite.ConfigManager.SystemConfig.SCDBChangedEventArgs e)
        {
            if (e.Action == Britetec.VidosLite.ConfigManager.SystemConfig.SCDBChangedEventArgs.ActionEn.ChangeReply)
            {
                DBChangeReply(srvID, e.Xpath, e.Success);
            }
        }

        /// <summary>
        /// Completion ignores later replies; a failure is remembered and finished is raised once,
        /// when the last expected xpath arrives.
        /// </summary>
        private void DBChangeReply(string srvID, string xpath, bool success)
        {
            if (m_done)
                return;
            // The error is recorded before the match check, so even an unmatched failed reply
            // marks the run as failed.
            if (success == false)
                m_error = true;
            if (m_urlsToSave != null)
            {
                lock (m_urlsToSave)
                {
                    // Replies for other configurations or other xpaths are ignored.
                    if (!m_urlsToSave.ContainsKey(srvID) || m_urlsToSave[srvID] != xpath) return;
                    m_urlsToSave.Remove(srvID);
                    if (m_urlsToSave.Count == 0 && finished != null) finished(this, !m_error);
                }
            }
        }

        /// <summary>
        /// Reset the data
        /// </summary>
        public void Reset()
        {
            if (m_deviceToSave != null)
            {
                lock (m_deviceToSave)
                {
                    foreach (ISystemConfig isc in m_deviceToSave.Keys)
                        isc.scDBChanged -= this.m_systemConfig_DBChanged;
                    m_deviceToSave.Clear();
                }
            }
            if (m_urlsToSave != null)
            {
                lock (m_urlsToSave)
                {
                    m_urlsToSave.Clear();
                }
            }
            m_error = false;
            m_done = false;
        }

        #endregion
    }
}
