/*
 * Drives the analytics modules page of an ONVIF settings view. InitSetList fills a tree with the
 * modules of the selected video analytics configuration. InitSelectedModule builds one control for
 * each described simple item of the chosen module. SaveValues writes edited control values back
 * into that module's XML and sends them as a ModifyAnalyticsModules request. OnValueChanged routes
 * control changes, and the methods share m_selectedSettings, m_treeMap and the created-control
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsAnalyticsModules : OnvifSettingsAnalytics
    {
        /// <summary>
        /// When no key is given, the target is derived from the control's ID and then parsed, so
        /// its Name selects the branch below.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
                return;

            if (string.IsNullOrEmpty(key))
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);

            CmTarget target = ControlManagerTools.Parse(key);

            switch (target.Name)
            {
                case "Modules":
                    // A module selection is not an edit itself. If no save is pending, controls
                    // are rebuilt for the new module and the tree map records the selection so
                    // InitSetList can restore it later.
                    iDynControl.IsValueChanged = false;
                    if (ShallSaveValues())
                        break; // ModuleChild Control change started -> Save it
                    InitSelectedModule();
                    m_treeMap.UpdateLastSelectedNodes(iDynControl);
                    break;
                case "EventMessage":
                    // Changes to the event message target are not treated as unsaved edits.
                    iDynControl.IsValueChanged = false;
                    break;
                default:
                    // Any other target marks the whole base control as changed, so a later save
                    // will collect it.
                    m_onvifBaseControl.SetValueChanged(true);
                    break;
            }
        }

        public static string SettingsID => "AnalyticsModules";

        public OnvifSettingsAnalyticsModules(OnvifBaseControl parent) : base(parent)
        {
            // Mode is set in the constructor so the base control knows which page it is hosting.
            m_onvifBaseControl.Mode = "modules";
        }

        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsAnalyticsModules(parent);
        }

        public override void SaveValues()
        {
            VideoAnalyticsConfiguration vaConfig = GetSelectedVideoAnalyticsConfiguration();
            if (vaConfig == null)
                return;

            // Stays false when no control was edited, which skips the device request entirely.
            bool isChanged = false;

            foreach (ControlItem ci in m_dynCreatedControls)
            {
                IDynControl dynControl = ci.DynControl;

                if (dynControl.IsValueChanged)
                {
                    // The flag is reset before the value is written, so each edit is carried into
                    // the XML by only one save.
                    dynControl.IsValueChanged = false;
                    string value = dynControl.ValueString;

                    // Custom changes depending on type
                    if (dynControl is DynSpinBox)
                    {
                        (dynControl as DynSpinBox).UpdateValueString();
                        value = dynControl.ValueString; // now check with new adapted value
                    }
                    // Set box values are separated by '|' but are stored space-separated, so "a|b"
                    // becomes "a b".
                    if (dynControl is DynSetBox)
                        value = value.Replace('|', ' ');

                    if (dynControl is DynCheckBox)
                        value = value.ToLower(); // lower case "true" or "false"

                    // find XmlNode menu and update value
                    Config config = m_selectedSettings.Config;
                    // The matching node is the SimpleItem whose Name equals the control's label,
                    // searched under the module XML's first child.
                    System.Xml.XmlNode node = OnvifTools.GetNode(config.Xml.FirstChild.ChildNodes, "SimpleItem", "Name", dynControl.Info.Label, false);
                    OnvifTools.SetAttribute(node, "Value", value);
                    isChanged = true;
                }
            }

            if (!isChanged)
                return;

            // Modify Config
            string nsPrefix = OnvifServiceCollection.GetPrefix(ServiceEn.Analytics);
            System.Text.StringBuilder cfgParams = new System.Text.StringBuilder();
            cfgParams.Append(OnvifRules.CreateXmlNode(nsPrefix + ":ConfigurationToken", vaConfig.Token));
            // The module element reuses the config's own attributes plus its inner XML, which now
            // holds the updated values.
            cfgParams.Append(OnvifRules.CreateXmlNode(nsPrefix + ":AnalyticsModule", m_selectedSettings.Config.Xml.Attributes.GetAttributesString(), m_selectedSettings.Config.Xml.InnerXml)); // add attributes

            NamespacesCollection namespaces = new NamespacesCollection("tt");
            // Starts from the "tt" prefix and adds the supported rules namespaces and any declared
            // in the module attributes, so the envelope can resolve every prefix in the body.
            namespaces.Add(m_supportedRulesNamespaces, m_selectedSettings.Config.Xml.Attributes);

            List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest> dvrs = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>();
            dvrs.Add(new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest("onvif:/Analytics/ModifyAnalyticsModules", cfgParams.ToString(), new VOOnvif(m_onvifBaseControl.IDynControl, null) { EnvelopeAuxNamespace = namespaces.Namespaces }));
            m_onvifBaseControl.SaveValues(dvrs);
        }

        protected override void InitSetList()
        {
            VideoAnalyticsConfiguration vaConfig = GetSelectedVideoAnalyticsConfiguration();
            if (vaConfig == null)
                return;

            // The tree is rebuilt from scratch. Each module gets its list position as ID, so three
            // modules get "0", "1" and "2".
            m_treeMap.Clear();
            int pos = 0;
            foreach (Config item in vaConfig.AnalyticsModules)
            {
                m_treeMap.AddNode(null, item.Name, pos.ToString(), item);
                ++pos;
            }

            GetSlave("Modules").Set("AddNodes", m_treeMap.Nodes);
            // The previous selection is restored before InitSelectedModule, so the same module is
            // shown again after a reload.
            m_treeMap.RestoreLastSelectedNode(GetSlave("Modules"));
            InitSelectedModule();
        }

        private void InitSelectedModule()
        {
            // Drawing stays suspended while controls are cleared and created. The finally block
            // resumes it on every early return too.
            m_onvifBaseControl.IDynControl.Info.IDynParentControl.SuspendDrawing();
            try
            {
                ClearSettings();
                Britetec.VidosLite.ConfigManager.Collections.CNode treeNode = GetSelectedTreeNode();

                if (treeNode == null)
                    return;

                Britetec.VidosLite.ConfigManager.Collections.CNode xmlNode = m_treeMap.GetNodeByName(0, treeNode.Name);
                if (xmlNode == null)
                    return;

                // Modules are matched by name, so with duplicate names the first one wins.
                m_selectedSettings.Config = GetSelectedVideoAnalyticsConfiguration().AnalyticsModules.FirstOrDefault(am => am.Name == treeNode.Name);

                if (m_selectedSettings.Config == null)
                    return;

                // Parameters are parsed lazily, only when the config has neither simple nor
                // element items yet.
                if (m_selectedSettings.Config.SimpleItems.Count == 0 && m_selectedSettings.Config.ElementItems.Count == 0)
                    ParseConfigurationParameters(m_selectedSettings.Config);

                CreateInitSimpleItemModuleControls(m_selectedSettings);

                // Set initial (empty) polygone editor config
                Editor.Set("config", CreatePolygonEditorConfig(new List<Polygon>()));

                m_init = false;
            }
            finally
            {
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.ResumeDrawing();
            }
        }

        private void CreateInitSimpleItemModuleControls(SelectedSettings selectedSettings)
        {
            if (selectedSettings == null 
                || selectedSettings.Config == null)
            {
                CmLog.Log(LoggingCategory.Error, "Invalid SelectedSettings for CreateInitSimpleItemModuleControls");
                return;
            }

            ModuleRuleDescription moduleRuleDescription = GetCurrentDescription();
            if (moduleRuleDescription == null)
            {
                CmLog.Log(LoggingCategory.Error, "Invalid ModuleRuleDescription for CreateInitSimpleItemModuleControls");
                return;
            }

            VideoAnalyticsConfiguration va = GetSelectedVideoAnalyticsConfiguration();
            ModuleRuleOptions mro;
            // Options are looked up by the configuration token. When none exist, the previously
            // stored options are left in place.
            if (va != null && m_Options.TryGetValue(va.Token, out mro))
                m_selectedSettings.ModuleRuleOptions = mro;

            foreach (SimpleItem si in selectedSettings.Config.SimpleItems)
            {
                if (si == null)
                    continue;

                ItemDescription itemDescription = moduleRuleDescription.GetItemDescription(si.Name);

                // Items that have no description in the module rule get no control.
                if (itemDescription == null)
                    // case: motion detection, when Options wasn't be supplied.
                    continue;
                else
                {
                    // CreateAttributes returns the control attributes and also yields the
                    // qualified name used for the generated control.
                    Dictionary<string, string> att = CreateAttributes(itemDescription, moduleRuleDescription.QName, out string qname);
                    // Create matching gui control
                    CreateSimpleItemControlXml(si.Name, si.Value, qname, att);
                }
            }
        }
    }
}
