/*
 * Edits ONVIF AdvancedSecurity authorization server configurations for one or more target devices,
 * one tab per configuration. LoadValues asks each device for its configurations, and AddValue
 * parses the replies into m_values, keyed by ServerUri, then field name, then device. When the
 * expected count of replies is reached, the tab index and the ClientAuth/Type choice lists are
 * built and the selected tab's values are pushed to the controls. An index entry starting with "#"
 * stands for a new, unsaved configuration. SaveValues resolves a certificate path policy per
 * device, and its callback saveConfig sends a Set or Create request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using iDynControl = Britetec.VidosLite.ConfigManager.DynLayout.IDynControl;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Onvif;
    using Resources.Devices;
    using Utility;
    using Collections.ValueContainer;
    public class OnvifSettingsOAuth : DynControlManager<object>
    {
        /// <summary>
        /// Outer key is the ServerUri shown in the index, inner key is an element local name or
        /// attribute name, and the container holds one string per device; the code indexes every
        /// level directly without checking for existence.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Collections.AutoDictionary<Britetec.VidosLite.ConfigManager.Collections.AutoDictionary<Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValuePairContainer>> m_values = new Britetec.VidosLite.ConfigManager.Collections.AutoDictionary<Britetec.VidosLite.ConfigManager.Collections.AutoDictionary<Britetec.VidosLite.ConfigManager.Collections.ValueContainer.StringValuePairContainer>>();

        static private DynLayout.ClassInfo m_classInfo = new ClassInfo();
        IDynIndex m_index;
        private CertPathValidationPolicyHelper m_cpHelper = new CertPathValidationPolicyHelper();
        /// <summary>
        /// Smallest MaxConfigurations across the targets, read in LoadValues; it caps how many tabs
        /// the index may offer to add.
        /// </summary>
        private uint m_max;
        IEnumerable<string> m_ConfigurationTypesSupported;
        IEnumerable<string> m_ClientAuthenticationMethodsSupported;
        /// <summary>
        /// The index control is stored and its change event hooked, so tab switches, additions and
        /// removals reach indexValueChanged.
        /// </summary>
        public override void RegisterControl(iDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            if (iDynControl.IsIndexControl)
            {
                m_index = iDynControl as IDynIndex;
                m_index.indexValueChanged += indexValueChanged;
            }
        }

        public override Britetec.VidosLite.ConfigManager.DynLayout.ClassInfo ClassInfo
        {
            get { return m_classInfo; }
        }

        /// <summary>
        /// Switching the index only selects another tab, so only edits in other controls mark the
        /// state as Changed.
        /// </summary>
        protected override void OnValueChanged(iDynControl iDynControl)
        {
            if (iDynControl != m_index)
                SetState(ControlState.Changed);
        }
        /// <summary>
        /// On removal, every device holding a token for the index's current value gets a delete
        /// request with the escaped token, adding is re-enabled below m_max, and the state becomes
        /// Saving; on addition the index is rebuilt with a trailing "#" placeholder.
        /// </summary>
        void indexValueChanged(iDynControl idc, ValueChangedAction action, CancelEventArgs args)
        {
            if (action == ValueChangedAction.Removed)
            {
                foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (m_values[m_index.ValueString]["token"].TryGetValue(dev, out string value))
                    {
                        dev.RequestAsync(new DeviceValueRequest("onvif:/AdvancedSecurity/DeleteAuthorizationServerConfiguration", "<tas:Token>" + SecurityElement.Escape(value) + "</tas:Token>", new VOOnvif(this)));
                    }
                }
                if (m_index.ValueMap.Count < m_max)
                    m_index.SetAttribute("canAddTab", "true");
                SetState(ControlState.Saving);
            }
            else if (action == ValueChangedAction.Added)
                UpdateIndex(true);
            SetValuesToControl();
        }
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            VOOnvif vOOnvif = vo as VOOnvif;

            foreach (XmlNode node in vOOnvif.Operation.GetResponse().ChildNodes)
            {
                // Only Configuration elements with a child are read; the last non-empty ServerUri
                // inside the first child becomes the key, and entries without one are skipped.
                if (node.LocalName == "Configuration" && node.FirstChild != null)
                {
                    string key = null;

                    foreach (XmlNode attr in node.FirstChild.ChildNodes)
                    {
                        if (attr.LocalName == "ServerUri"
                            && (!string.IsNullOrEmpty(attr.InnerText)))
                        {
                            key = attr.InnerText;
                        }
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Child elements and the first child's attributes hold the editable
                        // fields, while the Configuration element's own attributes hold the token
                        // that saveConfig later writes back.
                        foreach (XmlNode child in node.FirstChild.ChildNodes)
                            m_values[key][child.LocalName].SetValue(vo.Device, child.InnerText);
                        foreach (XmlAttribute attr in node.FirstChild.Attributes)
                            m_values[key][attr.Name].SetValue(vo.Device, attr.Value);
                        foreach (XmlAttribute attr in node.Attributes)
                            m_values[key][attr.Name].SetValue(vo.Device, attr.Value);
                    }
                }
            }

            // Finishing waits until ReceivedCount reaches RequestCount, which LoadValues sets to
            // one more than the number of devices.
            if (++ReceivedCount == RequestCount)
            {
                UpdateIndex();
                StringBuilder sb = new StringBuilder();
                // Each supported value is both key and label, so values "a" and "b" give the
                // valuemap "a=a|b=b".
                foreach (string value in m_ClientAuthenticationMethodsSupported)
                {
                    if (sb.Length > 0)
                        sb.Append('|');
                    sb.Append(value).Append('=').Append(value);
                }
                GetSlave("ClientAuth").SetAttribute("valuemap", sb.ToString());

                sb = new StringBuilder();
                foreach (string value in m_ConfigurationTypesSupported)
                {
                    if (sb.Length > 0)
                        sb.Append('|');
                    sb.Append(value).Append('=').Append(value);
                }
                GetSlave("Type").SetAttribute("valuemap", sb.ToString());
                SetState(ControlState.Loaded);
                SetValuesToControl();
            }
        }
        /// <summary>
        /// Builds the index valuemap from the sorted keys, numbering them from 1; keys {"b","a"}
        /// give "a=1|b=2", and with add set this becomes "a=1|b=2|#3=3".
        /// </summary>
        void UpdateIndex(bool add = false)
        {
            List<string> keys = m_values.Keys.ToList();
            keys.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < keys.Count; i++)
            {
                if (sb.Length > 0)
                    sb.Append('|');
                sb.Append(keys[i]).Append('=').Append(i + 1);
            }
            if (add)
            {
                if (sb.Length > 0)
                    sb.Append('|');
                sb.Append("#").Append(keys.Count + 1).Append("=").Append(keys.Count + 1);
            }
            m_index.SetAttribute("valuemap", sb.ToString());
            // Adding stays allowed only while the count of loaded configurations is below m_max.
            m_index.SetAttribute("canAddTab", m_values.Count < m_max ? "true" : "false");
        }

        public override void LoadValues()
        {
            IEnumerable<IDevice> devices = Info.IDynParentControl.IResourceView.Targets.Devices;
            // State is reset and old values cleared before requests start, so replies from this
            // load fill an empty m_values.
            Reset();
            m_values.Clear();
            // The limit and both supported-value lists come from the targets' capabilities and
            // feed UpdateIndex and the choice lists built in AddValue.
            m_max = OnvifServiceCapabilities.Minimum("AdvancedSecurity.AuthorizationServer.MaxConfigurations", devices);
            m_ClientAuthenticationMethodsSupported = OnvifServiceCapabilities.CommonSet("AdvancedSecurity.AuthorizationServer.ClientAuthenticationMethodsSupported", devices);
            m_ConfigurationTypesSupported = OnvifServiceCapabilities.CommonSet("AdvancedSecurity.AuthorizationServer.ConfigurationTypesSupported", devices);

            RequestCount = devices.Count() + 1;

            List<DeviceValueRequest> reqs = new List<DeviceValueRequest>()
                {
                    new DeviceValueRequest ("onvif:/AdvancedSecurity/GetAuthorizationServerConfigurations", new VOOnvif (this) )

                };
            // The helper load starts before the device requests run on their own thread, and the
            // state is set to Loading afterwards.
            m_cpHelper.Load(this);
            OnvifRequest.RequestInOwnThread(reqs, devices);
            SetState(ControlState.Loading);
        }
        /// <summary>
        /// A "#" tab clears every non-index control; the two certificate fields are filled through
        /// the helper, the CertificateID call with its extra flag set, and all other fields are
        /// assigned from the per-device container of the selected key.
        /// </summary>
        private void SetValuesToControl()
        {
            string key = m_index.ValueString;
            foreach (KeyValuePair<string, iDynControl> kvp in m_registeredControlsByKey.Where(x => x.Value != m_index))
            {
                if (key.StartsWith("#"))
                    kvp.Value.ValueString = "";
                else if (kvp.Key == "CertPathValidationPolicyID")
                    m_cpHelper.Set(kvp.Value, m_values[key][kvp.Key]);
                else if (kvp.Key == "CertificateID")
                    m_cpHelper.Set(kvp.Value, m_values[key][kvp.Key], true);
                else m_values[key][kvp.Key].Assign(kvp.Value);
            }
        }
        /// <summary>
        /// A real control not showing differing values gives one value for all devices; otherwise
        /// each device keeps its own stored value for the selected tab.
        /// </summary>
        private string getValidValue(IDevice dev, string key)
        {
            iDynControl ic = GetSlave(key);
            if (!(ic is DummyDynControl) && !ic.MultipleValue)
                return ic.ValueString;
            return m_values[m_index.ValueString][key][dev];
        }
        /// <summary>
        /// An optional field that resolves to "" is left out, while a mandatory one is written even
        /// when empty; for example an empty ClientID produces no element, but an empty ServerUri
        /// yields an empty ServerUri element.
        /// </summary>
        private void addElement(IDevice dev, StringBuilder sb, string prefix, string name, bool optional = false, string val = null)
        {
            if (val == null)
                val = getValidValue(dev, name);
            if (val != "" || !optional)
                sb.Append('<').Append(prefix).Append(':').Append(name).Append('>').Append(SecurityElement.Escape(val)).Append("</").Append(prefix).Append(':').Append(name).Append('>');
        }
        /// <summary>
        /// Empty attributes are omitted; values are escaped and wrapped in single quotes.
        /// </summary>
        private void addAttribute(IDevice dev, StringBuilder sb, string name)
        {
            string val = getValidValue(dev, name);
            if (val != "")
                sb.Append(' ').Append(name).Append("='").Append(SecurityElement.Escape(val)).Append("'");
        }
        /// <summary>
        /// RequestCount is one per device, and each device gets its own ValueOptions with
        /// saveConfig as callback so the helper can resolve the policy ID before the request is
        /// built.
        /// </summary>
        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();

            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ValueOptions vo = new ValueOptions(this, saveConfig, dev);
                m_cpHelper.GetPolicyID(dev, GetSlave("CertPathValidationPolicyID").ValueString, vo);
            }
        }

        /// <summary>
        /// For an existing tab the request is a token-bearing Configuration wrapping a Data element
        /// that carries Type, ClientAuth and the fields; for a "#" tab Type, ClientAuth and the
        /// fields sit directly on Configuration with no token.
        /// </summary>
        private void saveConfig(string id, object value, ValueOptions vo)
        {
            IDevice dev = vo.Device;
            if (dev == null)
                return;
            string CertPathValidationPolicyID = value as string;
            bool createNew = m_index.ValueString.StartsWith("#");

            StringBuilder sb = new StringBuilder();
            sb.Append("<tas:Configuration");
            if (!createNew)
                addAttribute(dev, sb, "token");
            if (!createNew)
                sb.Append("><tas:Data");
            addAttribute(dev, sb, "Type");
            addAttribute(dev, sb, "ClientAuth");
            sb.Append(">");
            addElement(dev, sb, "tas", "ServerUri");
            addElement(dev, sb, "tas", "ClientID", true);
            addElement(dev, sb, "tas", "ClientSecret", true);
            addElement(dev, sb, "tas", "Scope", true);
            addElement(dev, sb, "tas", "KeyID", true);
            addElement(dev, sb, "tas", "CertificateID", true);
            // The policy ID resolved by the helper is passed in, so this field skips the control
            // lookup in getValidValue.
            addElement(dev, sb, "tas", "CertPathValidationPolicyID", true, CertPathValidationPolicyID);
            if (!createNew)
                sb.Append("</tas:Data>");
            sb.Append("</tas:Configuration>");
            string def = "onvif:/AdvancedSecurity/SetAuthorizationServerConfiguration";
            // A "#" index value chooses the Create operation; any other value updates the existing
            // configuration.
            if (createNew)
                def = "onvif:/AdvancedSecurity/CreateAuthorizationServerConfiguration";
            dev.RequestAsync(new DeviceValueRequest(def, sb.ToString(), new VOOnvif(this)));

        }
    }
}
