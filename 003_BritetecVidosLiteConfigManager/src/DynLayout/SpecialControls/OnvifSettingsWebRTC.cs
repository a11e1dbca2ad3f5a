/*
 * Edits the Media2 WebRTC configurations of every target device, one tab of the index control per
 * signaling server. LoadValues clears all state, takes the minimum WebRTC capability as the tab
 * limit and requests both the WebRTC configurations and the authorization server configurations
 * from each device. AddValue stores WebRTC values by signaling server and maps authorization
 * server URIs to per-device tokens in both directions. When all replies are in, it turns stored
 * tokens back into URIs for the AuthServer control and fills the controls. SaveValues resolves a
 * policy ID per device, and saveConfig then sends all of that device's configurations in one
 * SetWebRTCConfigurations request, with the replies counted again in AddValue.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;
using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.ComponentModel;
using System.Security;
using System.Text;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;
using static System.Windows.Forms.ListViewItem;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsWebRTC : DynControlManager<Object>
    {
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            if (iDynControl.IsIndexControl)
            {
                m_index = iDynControl;
                (m_index as IDynIndex).indexValueChanged += indexValueChanged;
            }
        }

        public override ClassInfo ClassInfo => m_classInfo;
        private string CurrentKey
        {
            get
            {
                // The index value is 1-based: "1" gives m_keys[0]. A non-numeric or out-of-range
                // value gives "", which both filling and saving treat as a new, unsaved tab.
                if (Int32.TryParse(m_index.ValueString, out int idx) && idx > 0 && idx <= m_keys.Count)
                {
                    return m_keys[idx - 1];
                }
                return "";
            }
        }

        /// <summary>
        /// Signaling server, then element or attribute name, then a value per device.
        /// </summary>
        private AutoDictionary<AutoDictionary<ValueContainer.StringValuePairContainer>> m_values = new AutoDictionary<AutoDictionary<ValueContainer.StringValuePairContainer>>();
        private List<String> m_keys = new List<string>();
        /// <summary>
        /// Authorization server URI to the token each device uses for it.
        /// </summary>
        private AutoDictionary<Dictionary<IDevice, string>> m_auth = new AutoDictionary<Dictionary<IDevice, string>>();
        /// <summary>
        /// Per device, the reverse map from token to server URI.
        /// </summary>
        private Dictionary<IDevice, Dictionary<string, string>> m_authReverse = new Dictionary<IDevice, Dictionary<string, string>>();

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Switching tabs only changes the index control, so it does not mark the settings as
            // changed.
            if (iDynControl != m_index)
            {
                SetState(ControlState.Changed);
            }
        }

        private void indexValueChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs args)
        {
            if (action == ValueChangedAction.Removed)
            {
                // A removed tab only drops its key locally; because saveConfig walks m_keys, that
                // configuration is left out of the next set sent.
                string removedKey = CurrentKey;
                foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    m_keys.Remove(removedKey);
                }
                if (m_keys.Count < m_max)
                {
                    m_index.SetAttribute("canAddTab", "true");
                }
                SetState(ControlState.Saving);
            }
            else if (action == ValueChangedAction.Added)
            {
                // The map is built for one more tab before the empty key for the new tab is
                // appended.
                string map = ValueMapCreator.CreateAscending(m_keys.Count + 1);
                m_keys.Add("");
                m_index.SetAttribute("valuemap", map);
            }
            SetValuesToControl();
        }

        /**
         * add config values to m_values and check if this is the loading ending request.
         */
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Replies without VOOnvif are not parsed but still count toward completion.
            VOOnvif opvo = vo as VOOnvif;
            if (opvo != null)
            {
                XmlNodeList outerNodes = opvo.Operation.GetResponse().ChildNodes;
                foreach (XmlNode node in outerNodes)
                {
                    if (node.LocalName == "WebRTCConfiguration" && node.FirstChild != null)
                    {
                        // The key is the last non-empty SignalingServer; a configuration without
                        // one is not stored.
                        string key = null;
                        foreach (XmlNode sub in node.ChildNodes)
                        {
                            if (sub.LocalName == "SignalingServer" && !String.IsNullOrEmpty(sub.InnerText))
                            {
                                key = sub.InnerText;
                                if (!m_keys.Contains(key))
                                {
                                    m_keys.Add(key);
                                }
                            }
                        }
                        if (!String.IsNullOrEmpty(key))
                        {
                            foreach (XmlNode sub in node.ChildNodes)
                            {
                                // Child elements and attributes share one dictionary, so a token
                                // attribute is stored under "token" next to the elements.
                                m_values[key][sub.LocalName].SetValue(vo.Device, sub.InnerText);
                            }
                            foreach (XmlAttribute at in node.Attributes)
                            {
                                m_values[key][at.Name].SetValue(vo.Device, at.Value);
                            }
                        }
                    }
                    if (node.LocalName == "Configuration")
                    {
                        // Authorization server entries are recognised by a ServerUri grandchild
                        // and a token attribute.
                        if (node.FirstChild?.FirstChild?.LocalName == "ServerUri" && 
                            node.Attributes["token"] != null)
                        {
                            m_auth[node.FirstChild.FirstChild.InnerText][vo.Device] = node.Attributes["token"].Value;
                            if (!m_authReverse.ContainsKey(vo.Device))
                            {
                                m_authReverse[vo.Device] = new Dictionary<string, string>();
                            }
                            m_authReverse[vo.Device][node.Attributes["token"].Value] = node.FirstChild.FirstChild.InnerText;
                        }
                    }
                }
            }
            // The same counter ends loading and, after SaveValues resets it, the save replies.
            if (++ReceivedCount == RequestCount)
            {
                m_keys.Sort();
                m_index.SetAttribute("valuemap", ValueMapCreator.CreateAscending(m_values.Count));
                m_index.SetAttribute("canAddTab", m_values.Count >= m_max ? "false" : "true");
                StringBuilder serv = new StringBuilder();
                foreach (var s in m_auth.Keys)
                {
                    if (serv.Length > 0)
                    {
                        serv.Append('|');
                    }
                    // The AuthServer value map lists each URI as its own label, e.g. servers a and
                    // b give "a=a|b=b".
                    serv.Append(s).Append('=').Append(s);
                    foreach (var pair in m_values)
                    {
                        foreach (var pair2 in pair.Value["AuthorizationServer"])
                        {
                            if (pair2.Key is IDevice dev && m_authReverse.TryGetValue(dev, out var reverse) && reverse.TryGetValue(pair2.Value, out string srv))
                            {
                                // The AuthorizationServer token each device stored is translated
                                // to its URI under "AuthServer"; this conversion repeats once per
                                // server but writes the same values.
                                m_values[pair.Key]["AuthServer"].SetValue(pair2.Key, srv);
                            }
                        }
                    }
                }
                GetSlave("AuthServer").SetAttribute("valuemap", serv.ToString());
                SetState(ControlState.Loaded);
                SetValuesToControl();
            }
        }

        /**
        * start loading the web rtc services and set all control states to loading
        */
        public override void LoadValues()
        {
            base.Reset();
            var devs = Info.IDynParentControl.IResourceView.Targets.Devices;
            m_values.Clear();
            m_keys.Clear();
            m_auth.Clear();
            m_authReverse.Clear();
            m_max = OnvifServiceCapabilities.Minimum("Media2.WebRTC", devs);
            // Two requests per device plus one.
            RequestCount = devs.Count() * 2 + 1;
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>()
            {
                new DeviceValueRequest("onvif:/Media2/GetWebRTCConfigurations", new VOOnvif(this)),
                new DeviceValueRequest("onvif:/AdvancedSecurity/GetAuthorizationServerConfigurations", new VOOnvif(this))
            };
            m_cpHelper.Load(this);
            OnvifRequest.RequestInOwnThread(requests, devs);
            SetState(ControlState.Loading);
        }

        private void SetValuesToControl()
        {
            string key = CurrentKey;
            foreach (var pair in m_registeredControlsByKey.Where(x => x.Value != m_index))
            {
                // A tab without a key clears every control.
                if (key == "")
                {
                    pair.Value.ValueString = "";
                }
                else if (pair.Key == "CertPathValidationPolicyID")
                {
                    m_cpHelper.Set(pair.Value, m_values[key][pair.Key], false);
                }
                else
                {
                    m_values[key][pair.Key].Assign(pair.Value);
                }
            }
        }

        private string getValidValue(IDevice dev, string uri, string key)
        {
            var ctrl = GetSlave(key);
            // The control's own value wins only when it is a real, single-valued control showing
            // this URI's tab; otherwise the device's stored value is used.
            if (!(ctrl is DummyDynControl) && !ctrl.MultipleValue && CurrentKey == uri)
            {
                return ctrl.ValueString;
            }
            return m_values[uri][key][dev];
        }

        private void addElement(IDevice dev, StringBuilder sb, string prefix, string name, string uri, bool optional = false, string val = null)
        {
            if (val == null)
            {
                val = getValidValue(dev, uri, name);
            }
            // Optional elements are dropped when empty, required ones are written even if empty,
            // and the value is XML-escaped.
            if (val != "" || !optional)
            {
                sb.Append('<').Append(prefix).Append(':').Append(name).Append('>').Append(SecurityElement.Escape(val)).Append("</").Append(prefix).Append(':').Append(name).Append('>');
            }
        }

        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            // Both counts are reset here, and the save replies are counted in AddValue.
            ReceivedCount = 0;
            // One save reply is expected per device.
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                var opvo = new ValueOptions(this, saveConfig, dev);
                m_cpHelper.GetPolicyID(dev, GetSlave("CertPathValidationPolicyID").ValueString, opvo);
            }
        }

        private void saveConfig(string id, object value, ValueOptions vo)
        {
            IDevice device = vo.Device;
            if (device == null)
            {
                return;
            }
            string policy = value as string;
            StringBuilder sb = new StringBuilder();
            foreach (string key in m_keys)
            {
                // A configuration is written only if this device reported that signaling server,
                // or for the new tab's empty key.
                if ((m_values.TryGetValue(key, out var dict) && dict.TryGetValue("SignalingServer", out var val) && val.ContainsKey(device)) || key == "")
                {
                    var ctrl = GetSlave("AuthServer");
                    m_values[key]["AuthServer"].TryGetValue(device, out string uri);
                    // For the current or new tab, a single-valued AuthServer control overrides the
                    // stored URI.
                    if (CurrentKey == key || key == "")
                    {
                        if (!ctrl.MultipleValue) {
                            uri = ctrl.ValueString;
                        }
                    }
                    // If the URI is known but this device has no token, TryGetValue sets auth to
                    // null and addElement falls back to the stored AuthorizationServer; if the URI
                    // is unknown, an empty element is written.
                    String auth = "";
                    if (uri != null && m_auth.TryGetValue(uri, out Dictionary<IDevice, string> devs))
                    {
                        devs.TryGetValue(device, out auth);
                    }
                    sb.Append("<tr2:WebRTCConfiguration>");
                    addElement(device, sb, "tr2", "SignalingServer", key);
                    addElement(device, sb, "tr2", "CertPathValidationPolicyID", key, true, policy);
                    addElement(device, sb, "tr2", "AuthorizationServer", key, false, auth);
                    addElement(device, sb, "tr2", "DefaultProfile", key);
                    addElement(device, sb, "tr2", "Enabled", key);
                    sb.Append("</tr2:WebRTCConfiguration>");
                }
            }
            string url = "onvif:/Media2/SetWebRTCConfigurations";
            // All configurations for the device go out in one request.
            device.RequestAsync(new DeviceValueRequest[] {
                new DeviceValueRequest(url, sb.ToString(), new VOOnvif( this ))
            });
        }

        private CertPathValidationPolicyHelper m_cpHelper = new CertPathValidationPolicyHelper();
        IDynControl m_index;
        uint m_max;

        public OnvifSettingsWebRTC() : base()
        {
        }

        static ClassInfo m_classInfo = new ClassInfo();
    }
}
