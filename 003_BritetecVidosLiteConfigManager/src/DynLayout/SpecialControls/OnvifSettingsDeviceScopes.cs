/*
 * Lets the user view and edit the ONVIF scope list of the selected devices. LoadValues asks the
 * base control for each device's GetScopes response, and a successful OnValuesReceived hands it to
 * SetReceivedValues. That method turns every Scopes element into an OnvifScope, stores it in the
 * tree map under its URL, and pushes the nodes into the Scopes list control. Add and Remove then
 * change the tree map and the control together and mark the settings as changed. SaveValues sends
 * every scope that is not of type Fixed back in a single SetScopes request. The Remove button
 * stays disabled while the selected scope is Fixed or nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Onvif;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    class OnvifSettingsDeviceScopes : OnvifSettings
    {
        #region CIDs
        public static string SettingsID
        {
            get { return "device.scopes"; }
        }
        public class CIDs
        {
            public const string Scopes = "Scopes";
            public const string Add = "Add";
            public const string Remove = "Remove";

        }
        #endregion

        /// <summary>
        /// One top-level node per scope, with the URL as both ID and text and the OnvifScope as
        /// Tag; it is both what the list control shows and what SaveValues writes.
        /// </summary>
        GTreeMap<string, OnvifScope> m_treeMap = new GTreeMap<string, OnvifScope>();
        /// <summary>
        /// Parsed scopes per device, filled by SetReceivedValues and trimmed by Remove when a URL
        /// is deleted.
        /// </summary>
        Dictionary<IDevice, List<OnvifScope>> m_scopesByDevice = new Dictionary<IDevice, List<OnvifScope>>();

        public OnvifSettingsDeviceScopes(OnvifBaseControl parent)
            : base(parent)
        {
        }

        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsDeviceScopes(parent);
        }

        public override void LoadValues()
        {
            List<string> checkLoadIDs = new List<string>();
            // The base control loads this operation for every device and later reports the outcome
            // through OnValuesReceived.
            checkLoadIDs.Add("onvif:/Device/GetScopes");

            m_onvifBaseControl.LoadValues(checkLoadIDs);
        }

        public override void SaveValues()
        {
            StringBuilder sb = new StringBuilder();

            // Only non-Fixed scopes are written, because Fixed ones are defined by the device; for
            // nodes "a" (Fixed) and "b" (Configurable) the body becomes
            // "<tds:Scopes>b</tds:Scopes>".
            foreach (var cn in m_treeMap.Nodes)
            {
                OnvifScope osc = (OnvifScope)cn.Tag;
                if (osc.Type != "Fixed")
                {
                    sb.Append("<tds:Scopes>");
                    sb.Append(cn.ID);
                    sb.Append("</tds:Scopes>");
                }
            }
            List<DeviceValueRequest> dvrs = new List<DeviceValueRequest>();
            // A single request carries all scopes; the body is empty when every scope is Fixed or
            // the list is empty.
            dvrs.Add(new DeviceValueRequest("onvif:/Device/SetScopes", sb.ToString(), null));

            m_onvifBaseControl.SaveValues(dvrs);
        }

        void SetReceivedValues()
        {
            // Both stores are rebuilt from scratch so that a reload does not pile new scopes onto
            // the old ones.
            m_scopesByDevice.Clear();
            m_treeMap.Clear();

            foreach (Device device in Devices)
            {
                XmlNode xmlNodeScopes = device.OnvifDeviceClass.GetServiceOperationNode("Device/GetScopes");
                if (xmlNodeScopes != null)
                {
                    List<OnvifScope> os = new List<OnvifScope>();
                    foreach (XmlNode xmlNode in xmlNodeScopes.ChildNodes)
                    {
                        if (xmlNode.LocalName == "Scopes")
                        {
                            OnvifScope osc = new OnvifScope();
                            // A Scopes element lacking ScopeItem or ScopeDef keeps the
                            // empty-string defaults for Url or Type.
                            foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
                            {
                                if (xmlNode2.LocalName == "ScopeItem")
                                {
                                    osc.Url = xmlNode2.InnerText;
                                    continue;
                                }
                                if (xmlNode2.LocalName == "ScopeDef")
                                {
                                    osc.Type = xmlNode2.InnerText;
                                    continue;
                                }
                            }
                            os.Add(osc);
                            m_treeMap.AddNode(null, osc.Url, osc.Url, osc);
                        }
                    }
                    // If a device appears more than once, its first parsed list is kept.
                    if (!m_scopesByDevice.ContainsKey(device))
                        m_scopesByDevice.Add(device, os);
                }
            }

            // The whole node set is handed to the control, the previous selection is restored if
            // possible, and the Remove button state follows that selection.
            GetSlave(CIDs.Scopes).Set("AddNodes", m_treeMap.Nodes);
            m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.Scopes));
            SelectedScopeIndexChanged();
        }

        private string tr(string text)
        {
            return Translator.Translate("OnvifSettings", text);
        }

        #region OnValueChanged
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
                return;
            if (String.IsNullOrEmpty(key))
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            CmTarget cmt = ControlManagerTools.Parse(key);

            switch (cmt.Name)
            {
                case CIDs.Scopes:
                    // Selecting a scope is not an edit, so the change flag is cleared before the
                    // Remove button state is recomputed.
                    iDynControl.IsValueChanged = false;
                    m_treeMap.UpdateLastSelectedNodes(iDynControl);
                    SelectedScopeIndexChanged();
                    break;
                case CIDs.Add:
                    Add();
                    break;
                case CIDs.Remove:
                    Remove();
                    break;
            }
        }

        public override void OnValueChanged(IDynControl idc)
        {
            // m_init suppresses change notifications while the base is still initialising; Add and
            // Remove reach this overload through OnValueChanged(null).
            if (m_init)
                return;
            base.OnValueChanged(idc);

        }
        #endregion

        #region Add / Remove
        void Add()
        {
            var sid = new StringInputDialog("", tr("URL"), tr("Add Scope"));
            sid.TopMost = true;
            sid.DisableOkButtonOnEmptyValue = true;
            bool isOK = false;
            // The length check backs up DisableOkButtonOnEmptyValue, so an empty URL is never
            // added.
            if (sid.ShowDialog() == DialogResult.OK && sid.Value.Length > 0)
            {
                OnvifScope osc = new OnvifScope();
                osc.Url = sid.Value;
                // New scopes are Configurable, so SaveValues sends them and Remove may delete
                // them.
                osc.Type = "Configurable";
                m_treeMap.AddNode(null, osc.Url, osc.Url, osc);
                isOK = true;
            }
            // The dialog is disposed whether or not the user confirmed.
            sid.Dispose();

            if (isOK)
            {
                GetSlave(CIDs.Scopes).Set("AddNodes", m_treeMap.Nodes);
                m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.Scopes));
                SelectedScopeIndexChanged();
                OnValueChanged(null);
            }
        }

        void Remove()
        {
            OnvifScope osc1 = m_treeMap.GetLastSelectedNodeL1Object;
            // Fixed scopes cannot be removed, matching the disabled Remove button.
            if (osc1 == null || osc1.Type == "Fixed")
                return;

            m_treeMap.RemoveNode(osc1.Url);
            GetSlave(OnvifSettingsDeviceScopes.CIDs.Scopes).Set("RemoveNode", osc1.Url);
            // At most one matching entry is removed from each device list; the break is required
            // because removing during foreach would invalidate that enumerator.
            foreach (var device in m_scopesByDevice)
            {
                foreach (var osc in device.Value)
                {
                    if (osc1.Url == osc.Url)
                    {
                        device.Value.Remove(osc);
                        break;
                    }
                }
            }
            // Marks the settings as changed so the removal is saved.
            OnValueChanged(null);
        }

        void SelectedScopeIndexChanged()
        {
            OnvifScope osc = m_treeMap.GetLastSelectedNodeL1Object;
            GetSlave(CIDs.Remove).AlwaysDisabled = (osc == null || osc.Type == "Fixed");
        }
        #endregion

        public override bool OnValuesReceived(bool successful)
        {
            // On failure the previous tree map and controls are left untouched.
            if (successful)
            {
                SetReceivedValues();
                return true;
            }
            return false;
        }


        public class OnvifScope
        {
            public String Url = "";
            public String Type = "";
        }
    }
}
