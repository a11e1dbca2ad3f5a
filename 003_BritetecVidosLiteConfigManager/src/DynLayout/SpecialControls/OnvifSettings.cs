/*
 * Serves as the shared base for ONVIF settings pages hosted by an OnvifBaseControl. Its lifecycle
 * and IDynControl hooks are virtual and mostly empty, for subclasses to override. Its helpers
 * reach slave controls through the parent's control manager, and push or clear messages on the
 * visible group boxes of the selected tab page. They also pick a media service version that every
 * selected device supports and build XML fragments for saving. Event subscription follows Freeze:
 * on unsubscribes and off subscribes, and a request made while no devices are present is deferred
 * to the next LoadValues. The nested LiveVideoConnector finds a stream URL for a media profile and
 * points a live video slave control at it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Onvif.OnvifEventManager;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public abstract class OnvifSettings : IOnvifSettings
    {
        #region Properties

        public IEnumerable<IDevice> Devices
        {
            get
            {
                return m_onvifBaseControl.Devices;
            }
        }

        public string MediaVersionString
        {
            get
            {
                // Gives "Media2" only when Media2 was chosen; Media and None both give "Media".
                return "Media" + (m_serviceVersionMedia == ServiceEn.Media2 ? "2" : "");
            }
        }

        #endregion Properties

        /// <summary>
        /// While this stays null, subscribing and unsubscribing both do nothing.
        /// </summary>
        protected string[] m_eventTopics = null;

        /// <summary>
        /// Set when a subscription is asked for while there are no devices; LoadValues consumes it
        /// once.
        /// </summary>
        private bool m_subscribeEventsOnLoadValues = false;

        protected OnvifBaseControl m_onvifBaseControl;
        /// <summary>
        /// While true, OnValueChanged(IDynControl) leaves the parent's IsValueChanged flag alone.
        /// </summary>
        protected bool m_init = false;
        /// <summary>
        /// Written by SetServiceVersionMedia and read by MediaVersionString.
        /// </summary>
        protected ServiceEn m_serviceVersionMedia;
        protected LiveVideoConnector m_liveVideoConnector;

        private string tr(string text)
        {
            return Translator.Translate(typeof(OnvifSettings).Name, text);
        }

        #region Constructor

        protected OnvifSettings(OnvifBaseControl parent)
        {
            m_onvifBaseControl = parent;
        }

        #endregion Constructor

        #region Overrides

        public virtual void Dispose()
        {
        }

        public virtual void Init()
        {
        }

        public virtual void LoadValues()
        {
            // The flag is cleared before subscribing. If there are still no devices,
            // SubscribeOnvifEvents sets it again for the next load.
            if (m_subscribeEventsOnLoadValues)
            {
                m_subscribeEventsOnLoadValues = false;
                SubscribeOnvifEvents();
            }
        }

        public virtual void SaveValues()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void SetValue(string id, object val, ValueOptions vo)
        {
        }

        public virtual void ValueWritten(string id, ValueOptions vo)
        {
        }

        public virtual bool RWError(string id, ValueOptions vo)
        {
            return false;
        }

        public virtual void Freeze(bool on)
        {
            // Freezing stops event delivery from every device, and unfreezing subscribes again,
            // subject to the checks in SubscribeOnvifEvents.
            if (on)
            {
                UnsubscribeOnvifEvents();
            }
            else
                SubscribeOnvifEvents();
        }

        public virtual bool IsValidData(ref string message)
        {
            return true;
        }

        #endregion Overrides

        #region Helper Methods

        public IDynControl GetSlave(string key)
        {
            return m_onvifBaseControl.IControlManager.GetSlave(key);
        }

        public IEnumerable<IDynControl> GetSlaves(string[] keys = null)
        {
            return m_onvifBaseControl.IControlManager.GetSlaves(keys);
        }

        protected void SetErrorMessageInGroup(HashSet<string> msgList)
        {
            // Messages go to the group that holds the hosting control, through the control
            // manager.
            m_onvifBaseControl.IControlManager.SetErrorMessageInGroup(m_onvifBaseControl.IDynControl.ParentControl, msgList);
        }

        /// <summary>
        /// Sends the same message set to each visible control named "groupbox" on the selected tab
        /// page. Window updates are locked around the loop so the page redraws once. It returns
        /// without doing anything when there is no selected page or that page has no control list.
        /// </summary>
        protected void SetErrorMessageInAllGroups(HashSet<string> msgList)
        {
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage == null || m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls == null)
                return;
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
            foreach (IDynControl dc in m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls)
            {
                if (dc.Visible == false || dc.ClassInfo.Name != "groupbox")
                    continue;

                m_onvifBaseControl.IControlManager.SetErrorMessageInGroup(dc, msgList);
            }
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
        }

        public void SetMessageInGroup(string msg)
        {
            m_onvifBaseControl.IDynControl.ParentControl.AddErrorMessage(msg);
        }

        /// <summary>
        /// Works like SetErrorMessageInAllGroups, but adds a single message directly to each
        /// visible group box.
        /// </summary>
        public void SetMessageInAllGroups(string msg)
        {
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage == null || m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls == null)
                return;
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
            foreach (IDynControl dc in m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls)
            {
                if (dc.Visible == false || dc.ClassInfo.Name != "groupbox")
                    continue;

                dc.AddErrorMessage(msg);
            }
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
        }

        /// <summary>
        /// Picks the media service version every device supports, preferring Media2. For example,
        /// if 3 devices all offer Media but only 2 offer Media2, Media is chosen. With 2 Media-only
        /// devices and 1 Media2-only device, neither count reaches 3, so the result is None with
        /// the "combination" message. With no devices, 0 equals 0 and Media2 is chosen. Returns
        /// true unless the result is None.
        /// </summary>
        protected bool SetServiceVersionMedia(ref string errorMsg)
        {
            int versionCountMedia = 0;
            int versionCountMedia2 = 0;
            foreach (IDevice device in Devices)
            {
                if (device.OnvifDeviceClass.ServiceAvailable(ServiceEn.Media))
                    versionCountMedia++;
                if (device.OnvifDeviceClass.ServiceAvailable(ServiceEn.Media2))
                    versionCountMedia2++;
            }
            m_serviceVersionMedia = ServiceEn.None;
            if (versionCountMedia2 == Devices.Count())
                m_serviceVersionMedia = ServiceEn.Media2;
            else if (versionCountMedia == Devices.Count())
                m_serviceVersionMedia = ServiceEn.Media;
            else if (versionCountMedia == 0 && versionCountMedia2 == 0)
                errorMsg = tr("Selected devices do not support service 'Media' or 'Media2'.");
            else
                errorMsg =
                    tr("Combination of selected devices with service 'Media' and 'Media2' not supported.\nSelect devices with equal service media version.");

            // A configured v1 or v2 replaces the automatic choice: that version if every device
            // supports it, else None. In that case errorMsg is only the one set above, so it may
            // stay unset while the result is None.
            switch (Settings.Settings.OnvifServiceVersionMedia)
            {
                case SMServiceVersionEn.v1:
                    m_serviceVersionMedia = versionCountMedia == Devices.Count() ? ServiceEn.Media : ServiceEn.None;
                    break;

                case SMServiceVersionEn.v2:
                    m_serviceVersionMedia = versionCountMedia2 == Devices.Count() ? ServiceEn.Media2 : ServiceEn.None;
                    break;
            }
            return m_serviceVersionMedia != ServiceEn.None;
        }

        public void ResetErrorMessageInAllGroups()
        {
            // Clears every status on each visible group box of the selected page; the early return
            // and the locking follow SetErrorMessageInAllGroups.
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage == null || m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls == null)
                return;
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
            foreach (IDynControl dc in m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls)
            {
                if (dc.Visible == false || dc.ClassInfo.Name != "groupbox")
                    continue;

                dc.ClearStatus(ControlStatus.Any);
            }
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl != null && m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl != null) m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
        }

        public void CreateCMDynControls(string valMapAttributeName, List<string> xmlElements)
        {
            // When the named slave is missing or is not a DynTableLayoutPanel, nothing is created.
            DynTableLayoutPanel cidtlp = m_onvifBaseControl.IControlManager.GetSlave(valMapAttributeName) as DynTableLayoutPanel;
            if (cidtlp != null)
            {
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
                cidtlp.Control.SuspendLayout();
                // Each XML element is built by a separate FactoryFromXML call, while layout is
                // suspended and window updates are locked, so the panel lays out once.
                foreach (var xml in xmlElements)
                {
                    cidtlp.FactoryFromXML(new string[] { xml });
                }
                cidtlp.Control.ResumeLayout();
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
            }
        }

        public void RemoveCMDynControls(string valMapAttributeName, List<string> cids)
        {
            // Layout is suspended while the controls are removed, but window updates are not
            // locked, unlike CreateCMDynControls.
            DynTableLayoutPanel cidtlp = m_onvifBaseControl.IControlManager.GetSlave(valMapAttributeName) as DynTableLayoutPanel;
            if (cidtlp != null)
            {
                cidtlp.Control.SuspendLayout();
                foreach (var cid in cids)
                {
                    cidtlp.RemoveControl(cid);
                }
                cidtlp.Control.ResumeLayout();
            }
        }

        /// <summary>
        /// True only when every device has a device class offering the service. A device without a
        /// device class gives false, and an empty device list gives true.
        /// </summary>
        public bool ServiceAvailable(ServiceEn service)
        {
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                if (device.OnvifDeviceClass == null)
                    return false;
                if (!device.OnvifDeviceClass.ServiceAvailable(service))
                    return false;
            }
            return true;
        }

        protected void SetSlaveControlsVisible(string[] keys, bool val, bool label = false)
        {
            foreach (string key in keys)
            {
                IDynControl dc = this.GetSlave(key);
                // Visibility is set on each keyed slave in turn.
                dc.Visible = val;
            }
        }

        protected void SetSlaveControlsAlwaysDisabled(string[] keys, bool val, bool label = false)
        {
            foreach (string key in keys)
            {
                IDynControl dc = this.GetSlave(key);
                // The flag is set on each keyed slave in turn.
                dc.AlwaysDisabled = val;
            }
        }

        protected void ResetSlaveControls(string[] keys = null)
        {
            // With keys left null, the whole collection returned by GetSlaves is reset.
            foreach (IDynControl slave in GetSlaves(keys))
            {
                slave.Reset();
            }
        }

        /// <summary>
        /// Marks as always disabled any slave spin box whose minimum equals its maximum, and any
        /// slave combo box with a null item list or fewer than 2 items. Types are matched exactly,
        /// so subclasses of these controls are skipped, and no control is ever enabled again here.
        /// </summary>
        protected void DisableUselessSlaveControls(string[] controlID)
        {
            foreach (IDynControl slave in GetSlaves(controlID))
            {
                if (slave.GetType() == typeof(DynSpinBox))
                {
                    if (((DynSpinBox)slave).Minimum == ((DynSpinBox)slave).Maximum)
                        slave.AlwaysDisabled = true;
                }
                else if (slave.GetType() == typeof(DynComboBox))
                {
                    if (((System.Windows.Forms.ComboBox)slave.Control).Items == null)
                        slave.AlwaysDisabled = true;
                    else if (((System.Windows.Forms.ComboBox)slave.Control).Items.Count < 2)
                        slave.AlwaysDisabled = true;
                }
            }
        }

        /// <summary>
        /// Copies the value found at nodePath in the existing node into a new element, without
        /// looking at any control.
        /// </summary>
        protected string CreateStringXMLNodeWithValue(XmlNode node, string nodePath, string ns, string nodeName)
        {
            return OnvifTools.CreateStringXMLNode(ns,
                                 nodeName,
                                 OnvifTools.GetValue(node, nodePath));
        }

        protected string CreateStringXMLNodeWithValue(string controlKey, XmlNode node, string nodePath, string ns, string nodeName)
        {
            var slave = GetSlave(controlKey);
            string value = "";
            // The control's own value is used only when it holds a single value and was changed;
            // otherwise the value read from the node is kept.
            if ((!slave.MultipleValue) && slave.IsValueChanged)
            {
                value = slave.ValueString;
                if (value == "True" || value == "False")
                    value = value.ToLower();
            }
            else
            {
                value = OnvifTools.GetValue(node, nodePath);
            }

            return OnvifTools.CreateStringXMLNode(ns, nodeName, value);
        }

        /// <summary>
        /// Returns name="value" using the changed single value of the control, or else the
        /// attribute's current value in the node. When the control was not changed and the node has
        /// no such attribute, it returns "" so the caller can leave the attribute out.
        /// </summary>
        protected string CreateStringXMLAttributeWithValue(string controlKey, XmlNode node, string attrName)
        {
            var slave = GetSlave(controlKey);

            string value = "";
            if ((!slave.MultipleValue) && slave.IsValueChanged)
            {
                value = slave.ValueString;
            }
            else
            {
                var attrNode = OnvifTools.GetAttributeNode(node, attrName);
                if (attrNode == null)
                    return "";
                value = attrNode.Value;
            }

            return String.Format("{0}=\"{1}\"", attrName, value);
        }

        protected void HideIDynControlIfReceivedCountIs0(string[] controlID)
        {
            foreach (var id in controlID)
            {
                var slave = m_onvifBaseControl.IControlManager.GetSlave(id);
                // A slave stays visible only when its state is Loaded, so any other state hides
                // it.
                slave.Visible = slave.State == ControlState.Loaded;
            }
        }

        /// <summary>
        /// Writes the slave's value into the named child node, or into one of that node's
        /// attributes. Returns false when the node or attribute is missing, or when the slave holds
        /// multiple values, leaving the XML as it was.
        /// </summary>
        protected bool SetValueToXMLItem(string id, XmlNode rootNode, NodeDescription nodeDescription)
        {
            var node = OnvifTools.GetNode(rootNode.ChildNodes, nodeDescription.NodeName, true);
            if (node == null)
                return false;
            if (nodeDescription.IsAttribute)
                node = OnvifTools.GetAttributeNode(node, nodeDescription.AttributeName);
            if (node == null)
                return false;
            if (m_onvifBaseControl.IControlManager.GetSlave(id).MultipleValue)
                return false;
            string value = m_onvifBaseControl.IControlManager.GetSlave(id).ValueString;
            if (nodeDescription.IsAttribute)
                node.Value = value;
            else
                node.InnerText = value;
            return true;
        }

        /// <summary>
        /// Counts only children whose local name is nodeName, from zero. With nodeIndex 1, the
        /// second matching child is written. A negative or too large index finds no match and
        /// returns false.
        /// </summary>
        protected bool SetValueToXMLItem(string id, XmlNode rootNode, string nodeName, NodeDescription nodeDescription, int nodeIndex)
        {
            int idx = -1;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.LocalName == nodeName)
                {
                    idx++;
                    if (idx == nodeIndex)
                    {
                        return SetValueToXMLItem(id, node, nodeDescription);
                    }
                }
            }
            return false;
        }

        protected void SaveValue(string path, params StringPairObject[] nodes)
        {
            // The element prefix comes from the service named in the path.
            string prefix = OnvifServiceCollection.GetPrefix(OnvifServiceCollection.GetServiceByXpathServiceName(OnvifTools.GetServiceFromOnvifPath(path)));

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each pair becomes one prefixed element, and the elements are joined with nothing in
            // between. All of them go into a single request for the path.
            foreach (StringPairObject nodeDescription in nodes)
            {
                sb.Append(OnvifRules.CreateXmlNode(prefix + ":" + nodeDescription.Name, nodeDescription.Value));
            }
            var newValues = new List<DeviceValueRequest>();
            newValues.Add(new DeviceValueRequest(path, sb.ToString(), null));
            m_onvifBaseControl.SaveValues(newValues);
        }

        protected void ParentLoadValues()
        {
            // Without a parent control there is nothing to reload, so the call is skipped.
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl == null)
            {
                return;
            }
            m_onvifBaseControl.IDynControl.Info.IDynParentControl.LoadValues(null);
        }

        protected void ParentSaveValues()
        {
            // Without a parent control there is nothing to save, so the call is skipped.
            if (m_onvifBaseControl.IDynControl.Info.IDynParentControl == null)
            {
                return;
            }
            m_onvifBaseControl.IDynControl.Info.IDynParentControl.SaveValues(null);
        }

        protected void SubscribeOnvifEvents()
        {
            // The checks run in this order: a suspended monitor or null topics stop the call, and
            // no devices defers it. Only devices with both a device class and an event manager are
            // subscribed. Each one gets the monitor, this page's handler and the topic list.
            var monitor = m_onvifBaseControl.IDynControl.Info.IDynParentControl.IResourceView.IConfigView.DevSysMonitorControl;
            if (monitor != null && monitor.Suspend)
                return;
            if (m_eventTopics == null)
                return;

            if (Devices.Count() == 0)
            {
                m_subscribeEventsOnLoadValues = true;
                return;
            }
            m_subscribeEventsOnLoadValues = false;
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                if (device.OnvifDeviceClass == null)
                    continue;
                OnvifEventManager evManager = device.OnvifDeviceClass.EventManager;
                if (evManager == null)
                    continue;
                evManager.Monitor = monitor;
                evManager.pullMessagesReceived += EventManagerPullMessagesReceived;
                evManager.Subscribe(m_eventTopics);
            }
        }

        /// <summary>
        /// The deferred flag is cleared first, even when the topics are null, so a pending
        /// subscription does not start on a later LoadValues. The handler is removed and the topics
        /// unsubscribed on every device that has an event manager.
        /// </summary>
        protected void UnsubscribeOnvifEvents()
        {
            m_subscribeEventsOnLoadValues = false;

            if (m_eventTopics == null)
                return;
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                if (device.OnvifDeviceClass == null || device.OnvifDeviceClass.EventManager == null)
                    continue;
                device.OnvifDeviceClass.EventManager.pullMessagesReceived -= EventManagerPullMessagesReceived;
                device.OnvifDeviceClass.EventManager.Unsubscribe(m_eventTopics);
            }
        }

        /// <summary>
        /// Subclasses override this to handle pulled event messages; the base ignores them.
        /// </summary>
        protected virtual void EventManagerPullMessagesReceived(OnvifEventManager sender, OEPullMessagesResponse response)
        {
        }

        #endregion Helper Methods

        #region IDynControl

        /// <summary>
        /// Any change from a slave marks the hosting control as changed, unless m_init is set.
        /// </summary>
        public virtual void OnValueChanged(IDynControl idc)
        {
            if (m_init)
                return;
            m_onvifBaseControl.IDynControl.IsValueChanged = true;
        }

        public virtual void OnValueChanged(IDynControl iDynControl, string key = null)
        {
        }

        public virtual bool OnValuesReceived(bool successful)
        {
            return false;
        }

        public virtual void OnValuesSaved(bool successful)
        {
        }

        public virtual void IndexControlIndexChanged(IDynControl iDynControl,
            ValueChangedAction action, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
        }

        public virtual void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
        }

        public virtual void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
        }

        #endregion IDynControl

        #region Inner classes

        /// <summary>
        /// Ties a live video slave control to a device's stream. It finds a media profile, gets or
        /// loads that profile's stream URL, and reconnects the video control only when the URL
        /// differs from the last one used.
        /// </summary>
        public class LiveVideoConnector
        {
            public OnvifDevice Device
            {
                get
                {
                    // The device is cached once found. If the control gives no OnvifDevice, null
                    // is returned and the lookup is tried again on the next access.
                    if (m_device != null) return m_device;
                    var lvc = LiveVideoControl;
                    if (lvc == null) return null;
                    var obj = lvc.Get("device");
                    if (obj == null) return null;
                    if (obj is OnvifDevice)
                        m_device = (OnvifDevice)obj;
                    return m_device;
                }
            }

            private IDynControl LiveVideoControl
            {
                get
                {
                    return m_onvifSettings.GetSlave(m_liveVideoControlID);
                }
            }

            private OnvifSettings m_onvifSettings;
            private Url m_url;
            private string m_liveVideoControlID = "";
            private string m_profileToken = "";

            private OnvifDevice m_device;

            public LiveVideoConnector(OnvifSettings onvifSettings, string liveVideoControlID)
            {
                m_onvifSettings = onvifSettings;
                m_liveVideoControlID = liveVideoControlID;
            }

            public void GetStreamUrl()
            {
                var dev = this.Device;
                if (dev == null)
                    return;
                // Uses the device's first media profile, and does nothing when the device has
                // none.
                var firstMP = dev.MediaProfiles.FirstOrDefault();
                if (firstMP == null) return;
                GetStreamUriByProfileToken(firstMP.Token);
            }

            public void GetStreamUriByVideoSourceConfigurationToken(string sourceConfigurationToken)
            {
                if (string.IsNullOrEmpty(sourceConfigurationToken)) return;
                var dev = this.Device;
                if (dev == null) return;
                // Matches the profile's video source configuration token; the next method matches
                // its source token instead.
                var mp = dev.MediaProfiles.FirstOrDefault(p => p.VideoSource.Token == sourceConfigurationToken);
                if (mp == null) return;
                GetStreamUriByProfileToken(mp.Token);
            }

            public void GetStreamUriByVideoSourceSourceToken(string sourceToken)
            {
                if (string.IsNullOrEmpty(sourceToken)) return;
                var dev = this.Device;
                if (dev == null) return;
                var mp = dev.MediaProfiles.FirstOrDefault(p => p.VideoSource.SourceToken == sourceToken);
                if (mp == null) return;
                GetStreamUriByProfileToken(mp.Token);
            }

            public void GetStreamUriByProfileToken(string profileToken)
            {
                if (string.IsNullOrEmpty(profileToken)) return;
                // The token is stored before the device check, so Connect can use it later even if
                // the device is not yet available.
                m_profileToken = profileToken;
                var dev = this.Device;
                if (dev == null) return;
                var url = dev.GetStreamUrl(m_profileToken, null);
                if (url == null)
                {
                    // When no URL is known yet, it is loaded without waiting, and Connect runs
                    // only if the load succeeds. Connect then reads the URL from the device again.
                    dev.LoadStreamUri(m_profileToken, delegate (bool successfull)
                    {
                        if (successfull)
                            Connect();
                    });
                }
                else
                    Connect(url);
            }

            private void Connect(Url url = null)
            {
                if (string.IsNullOrEmpty(m_profileToken)) return;
                var u = url;
                if (u == null)
                {
                    var dev = this.Device;
                    if (dev == null) return;
                    u = dev.GetStreamUrl(m_profileToken, null);
                }
                if (u == null)
                    return;
                if (m_url == null)
                    m_url = u;
                else
                {
                    // If the URL equals the last one used, the control is not reconnected.
                    if (m_url.URL == u.URL)
                        return;
                    m_url = u;
                }
                var lvc = LiveVideoControl;
                if (lvc == null)
                    return;
                // The control is disconnected first, then given the new URL, then connected.
                lvc.Set("disconnect", null);
                lvc.Set("url", m_url);
                lvc.Set("connect", null);
            }

            public void Reset()
            {
                // Clearing the URL and token makes the next connection reconnect even to the same
                // URL; the cached device is kept.
                m_url = null;
                m_profileToken = "";
            }
        }

        #endregion Inner classes
    }
}
