/*
 * Edits the ONVIF uplink connections of every target device, one tab of the index control per
 * remote address. LoadValues clears state, takes the lowest MaxUplinks capability as the tab limit
 * and asks every device for GetUplinks. AddValue collects the replies per remote address, element
 * name and device, and once the reply count is complete it builds the sorted tab keys and fills
 * the controls. SaveValues resolves a certificate path policy per device through the helper and
 * then sends SetUplink. Removing a tab sends DeleteUplink to all devices.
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
using System.Text;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;
using static System.Windows.Forms.ListViewItem;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsUplink : DynControlManager<Object>
    {
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            // The index control is kept and subscribed so that tab adds and removals reach
            // indexValueChanged; most members dereference m_index, so it must be registered before
            // loading.
            base.RegisterControl(iDynControl, attibuteName, key);
            if (iDynControl.IsIndexControl)
            {
                m_index = iDynControl;
                (m_index as IDynIndexControl).indexValueChanged += indexValueChanged;
            }
        }

        public override ClassInfo ClassInfo => m_classInfo;

        private string CurrentKey
        {
            get
            {
                // IdIndex is 1-based: IdIndex 1 gives m_keys[0], and 0 or anything past the end
                // gives null, which SetValuesToControl shows as an empty tab.
                int idx = (m_index as IDynIndexControl).IdIndex - 1;
                if (idx < 0 || idx >= m_keys.Length)
                {
                    return null;
                }
                return m_keys[idx];
            }
        }

        public override void LoadValues()
        {
            Reset();
            m_values.Clear();
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count() + 1;
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>()
            {
                new DeviceValueRequest("onvif:/Uplink/GetUplinks", new VOOnvif(this)),
            };
            SetState(ControlState.Loading);
            // The counter and values are reset before the requests start. Responses are only
            // handled when ReceivedCount reaches RequestCount.
            ReceivedCount = 0;
            m_values.Clear();
            // The limit starts at 100 and only shrinks: devices reporting MaxUplinks 4 and 8 give
            // 4, and a device without a parseable value leaves the limit unchanged.
            m_max = 100;
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                int n;
                if (Int32.TryParse(OnvifTools.GetAttribute(dev.OnvifDeviceClass.ServiceCapabilities.Root(ServiceEn.Uplink), "MaxUplinks"), out n) && n < m_max)
                {
                    m_max = n;
                }
            }
            m_cpHelper.Load(this);
            OnvifRequest.RequestInOwnThread(requests, Info.IDynParentControl.IResourceView.Targets.Devices);
        }

        // Variable containing connection parameters. The outer key is the name of the
        // connection. The inner key correspond to a subkey of the registered controls. The
        // values are stored in string-device pair dictionaries.
        private AutoDictionary<AutoDictionary<ValueContainer.StringValuePairContainer>> m_values = new AutoDictionary<AutoDictionary<ValueContainer.StringValuePairContainer>>();

        public override void AddValue(string id, object val, ValueOptions vo)
        {
            // While frozen, replies are dropped without being counted.
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (vo.Error)
            {
                // Error replies return before ReceivedCount is incremented, so they do not count
                // toward completion.
                RWError(id, vo);
                return;
            }
            VOOnvif opvo = vo as VOOnvif;
            if (opvo.Operation.Name == "GetUplinks")
            {
                foreach (XmlNode uplink in opvo.Operation.GetResponse().ChildNodes)
                {
                    // The uplink's first child is the remote address used as the outer key, and
                    // every child element is then stored under its local name with this device's
                    // value.
                    string remoteAddress = uplink.FirstChild.InnerText;
                    foreach (XmlNode child in uplink.ChildNodes)
                    {
                        m_values[remoteAddress][child.LocalName].SetValue(vo.Device, child.InnerText);
                    }
                }
            }
            ReceivedCount++;
            if (ReceivedCount == RequestCount)
            {
                // The tab list is the sorted remote addresses, and adding a tab is blocked once
                // their count reaches m_max.
                m_keys = m_values.Keys.OrderBy(x => x).ToArray();
                m_index.SetAttribute("valuemap", ValueMapCreator.CreateAscending(m_values.Count));
                m_index.SetAttribute("canAddTab", m_values.Count >= m_max ? "false" : "true");
                SetValuesToControl();
                SetState(ControlState.Loaded);
            }
        }

        private void SetValuesToControl()
        {
            string key = CurrentKey;
            // The index control itself is skipped; every other control is filled from the current
            // tab's values.
            foreach (var pair in m_registeredControlsByKey.Where(x => x.Value != m_index))
            {
                if (key == null)
                {
                    pair.Value.ValueString = "";
                    continue;
                }
                string subKey = SubKey(pair.Key);
                // The two certificate controls go through the policy helper; TrustedCertificates
                // is backed by the stored CertPathValidationPolicyID values.
                if (subKey == "CertificateID")
                {
                    m_cpHelper.Set(pair.Value, m_values[key]["CertificateID"], true);
                }
                else if (subKey == "TrustedCertificates")
                {
                    m_cpHelper.Set(pair.Value, m_values[key]["CertPathValidationPolicyID"], false);
                }
                else
                {
                    m_values[key][subKey].Assign(pair.Value);
                }
            }
        }

        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // Each device gets its own ValueOptions carrying SaveUplink, handed to the helper
                // together with the TrustedCertificates text.
                var opvo = new ValueOptions(this, SaveUplink, dev);
                m_cpHelper.GetPolicyID(dev, GetSlave("*.TrustedCertificates").ValueString, opvo);
            }
        }

        private void SaveUplink(string id, object val, ValueOptions vo)
        {
            var config = new UplinkConfiguration();
            string key = CurrentKey;
            foreach (var pair in m_registeredControlsByKey.Where(x => x.Value != m_index))
            {
                // A control showing differing values across devices sends this device's stored
                // value for the current tab; otherwise the control's own text is sent to every
                // device.
                config.param[SubKey(pair.Key)] = pair.Value.MultipleValue && key != null ? m_values[key][SubKey(pair.Key)][vo.Device] : pair.Value.ValueString;
            }
            // The value delivered with the callback is used as the policy ID.
            config.CertPathValidationPolicyID = val as String;
            vo.Device.RequestAsync(new DeviceValueRequest("onvif:/Uplink/SetUplink", new SetUplink() { Configuration = config }, new VOOnvif(this, (i, v, _vo) =>
            {
                // On failure the error is reported and the state stays Saving; only a successful
                // reply sets Loaded.
                if (_vo.Error)
                {
                    AddErrorMessage(_vo.ErrorMessage);
                    return;
                }
                SetState(ControlState.Loaded);
            })));
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            SetState(ControlState.Changed);
        }

        /// <summary>
        /// Serialize reads RemoteAddress, CertificateID and UserLevel from param directly, so
        /// controls with those subkeys must be registered; the policy ID and AuthorizationServer
        /// are written only when non-empty.
        /// </summary>
        private class UplinkConfiguration : Serializer
        {
            public Dictionary<string, string> param = new Dictionary<string, string>();
            public String CertPathValidationPolicyID;
            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tup:RemoteAddress", param["RemoteAddress"]);
                Encode(sb, "tup:CertificateID", param["CertificateID"]);
                Encode(sb, "tup:UserLevel", param["UserLevel"]);
                if (!String.IsNullOrEmpty(CertPathValidationPolicyID))
                {
                    Encode(sb, "tup:CertPathValidationPolicyID", CertPathValidationPolicyID);
                }
                if (param.ContainsKey("AuthorizationServer") && !string.IsNullOrEmpty(param["AuthorizationServer"]))
                {
                    Encode(sb, "tup:AuthorizationServer", param["AuthorizationServer"]);
                }
            }
        }

        private class SetUplink : Serializer
        {
            public UplinkConfiguration Configuration;

            protected override void Serialize(StringBuilder sb)
            {
                Configuration.Encode(sb, "tup:Configuration");
            }
        }

        private class DeleteUplink : Serializer
        {
            public string RemoteAddress;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tup:RemoteAddress", RemoteAddress);
            }
        }

        private void indexValueChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs args)
        {
            // DeleteUplink is built with CurrentKey before the key leaves m_keys, because
            // CurrentKey reads m_keys; afterwards adding is re-enabled if the count is below
            // m_max.
            if (action == ValueChangedAction.Removed)
            {
                List<DeviceValueRequest> requests = new List<DeviceValueRequest>()
                {
                    new DeviceValueRequest("onvif:/Uplink/DeleteUplink", new DeleteUplink() { RemoteAddress = CurrentKey }, new VOOnvif(this)),
                };
                OnvifRequest.RequestInOwnThread(requests, Info.IDynParentControl.IResourceView.Targets.Devices);
                m_keys = m_keys.Where(x => x != CurrentKey).ToArray();
                if (m_keys.Count() < m_max)
                {
                    m_index.SetAttribute("canAddTab", "true");
                }
                SetState(ControlState.Saving);
            }
            else if (action == ValueChangedAction.Added)
            {
                // A new tab gets an empty key, and the value map is rebuilt for the new length.
                m_keys = m_keys.Append("").ToArray();
                m_index.SetAttribute("valuemap", ValueMapCreator.CreateAscending(m_keys.Length));
            }
            // The controls are refilled for whichever tab is current after the change.
            SetValuesToControl();
        }

        private string SubKey(string key)
        {
            // For example "a.Uplink.RemoteAddress" gives "RemoteAddress"; a key without a dot is
            // returned whole, since LastIndexOf gives -1.
            return  key.Substring(key.LastIndexOf(".")+1);
        }

        IDynControl m_index;
        /// <summary>
        /// Remote addresses in tab order.
        /// </summary>
        string[] m_keys;
        int m_max;

        public OnvifSettingsUplink() : base()
        {
        }

        static ClassInfo m_classInfo = new ClassInfo();
        private CertPathValidationPolicyHelper m_cpHelper = new CertPathValidationPolicyHelper();
    }
}
