/*
 * Edits the video analytics rules of the selected ONVIF analytics configuration. It lists the
 * rules in a tree, builds value controls and a shape editor for the selected rule, and sends
 * CreateRules, ModifyRules and DeleteRules requests to the device. OnValueChanged routes UI
 * events: a selection in the Rules tree rebuilds everything through InitSelectedRule, and button
 * targets go to AddRule, RemoveRule, ModifySelectedRule or AddParameters. InitEditor converts each
 * element item's polygon into editor coordinates and gives shape i the Id i + 1. SaveValues reads
 * the shapes back from the editor's VCAConfig bytes, pairs them by that Id and rewrites the rule
 * XML. Pulled event messages mark the tree nodes of rules that report a detection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using DevComponents.AdvTree;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.OnvifSettingsAnalytics;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Rule editor built on the shared analytics base. It relies on the inherited
    /// m_selectedSettings, m_treeMap, m_dynCreatedControls, m_Options and m_supported, which these
    /// methods read and overwrite in turn.
    /// </summary>
    public class OnvifSettingsAnalyticsRules : OnvifSettingsAnalytics
    {

        /// <summary>
        /// Single entry point for control events. The target name parsed from the key picks the
        /// action. Only a change of the Rules tree selection falls through to the rebuild at the
        /// end; every other target returns inside the switch.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(key))
            {
                // When no key is passed, the control's own ID supplies the target, so callers can
                // just hand over the control.
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            }

            CmTarget target = ControlManagerTools.Parse(key);

            if (target.Name == "Rules")
            {
                m_treeMap.UpdateLastSelectedNodes(iDynControl);
                // If ShallSaveValues returns true, the method stops after recording the selection
                // and the controls of the current rule are left as they are.
                if (ShallSaveValues())
                {
                    return;
                }
            }
            else
            {
                switch (target.Name)
                {
                    case "AddRule":
                        AddRule();
                        return;
                    case "RemoveRule":
                        RemoveRule();
                        return;
                    case "SetDefaultRule":
                        ModifySelectedRule(ModifyRuleEn.ToDefault);
                        return;
                    case "ClearRule":
                        ModifySelectedRule(ModifyRuleEn.Clear);
                        return;
                    case "AddParameters":
                        AddParameters(iDynControl);
                        return;
                    default:
                        // Any other target is an edit of one of the rule's value controls, so the
                        // base control is only flagged as changed and the actual write happens
                        // later in SaveValues.
                        m_onvifBaseControl.SetValueChanged(true);
                        return;
                }
            }

            // Clears the tree control's own flag so that the selection change itself is not
            // treated as an edited value.
            iDynControl.IsValueChanged = false;
            // Controls built for the previously selected rule are dropped before InitSelectedRule
            // creates the ones for the new rule.
            RemoveSimpleItemControls();
            IDynControl editor = Editor;
            // Without an editor control the new rule is not loaded at all, so the previous state
            // stays on screen.
            if (editor == null)
            {
                return;
            }

            InitSelectedRule();
            // Reads the shapes back out of the editor after InitSelectedRule filled it, and passes
            // them in again as the editor config. Nothing is done when the editor has no VCAConfig
            // data.
            var polygons = GetVCAConfigPolygons();
            if (polygons != null)
            {
                var lvConfig = CreatePolygonEditorConfig(polygons);
                editor.Set("config", lvConfig);
            }

            CheckRuleButtons();
        }

        /// <summary>
        /// Key under which this settings page is registered.
        /// </summary>
        public static string SettingsID => "AnalyticsRules";

        public OnvifSettingsAnalyticsRules(OnvifBaseControl parent) : base(parent)
        {
            // EventManagerPullMessagesReceived acts only while Mode is "rules", so this value
            // switches on detection feedback in the tree.
            m_onvifBaseControl.Mode = "rules";
        }

        /// <summary>
        /// Factory used where settings pages are created by ID.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsAnalyticsRules(parent);
        }

        /// <summary>
        /// Writes the selected rule back to the device with a single ModifyRules request. Edited
        /// simple-item controls go into SimpleItem nodes, and edited shapes go into the Point
        /// children of their ElementItem nodes. The request is sent only when at least one of these
        /// nodes was actually rewritten. The method returns early when no analytics configuration
        /// or no rule config is selected.
        /// </summary>
        public override void SaveValues()
        {
            var videoAnalyticsConfiguration = GetSelectedVideoAnalyticsConfiguration();
            if (videoAnalyticsConfiguration == null)
            {
                return;
            }

            List<Polygon> vcaPolygons = null;
            // Shapes are read back only for shape-based rule types. For every other type
            // vcaPolygons stays null, so the polygon loop below leaves every element item alone.
            var configType = m_selectedSettings.GetConfigElementType();
            if (configType == ObjectTypeEn.Polygon || configType == ObjectTypeEn.Polyline || configType == ObjectTypeEn.MotionRegion)
            {
                vcaPolygons = GetVCAConfigPolygons();
            }

            // Collects the namespaces the request envelope must declare, starting with the "tt"
            // schema prefix.
            var namespaces = new NamespacesCollection("tt");
            var prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Analytics);
            var strBuilder = new StringBuilder();
            bool newRule = false;

            var config = m_selectedSettings.Config;
            if (config == null)
            {
                return;
            }

            // Store simple items
            bool changed = false;
            // For MotionRegion rules the Armed and Sensitivity controls are stored as attributes
            // of MotionRegionConfig in the polygon loop, not as SimpleItems. This loop is skipped
            // for them, so their IsValueChanged flags are still set when that loop checks them.
            if (configType != ObjectTypeEn.MotionRegion)
            {
                foreach (var cItem in m_dynCreatedControls)
                {
                    var control = cItem.DynControl;
                    if (control != null && control.IsValueChanged)
                    {
                        // The flag is cleared as soon as the value is taken, so a second save
                        // without new edits writes nothing.
                        control.IsValueChanged = false;
                        var value = control.ValueString;
                        if (control is DynSetBox)
                        {
                            // Set boxes join their selections with '|', while the stored value
                            // separates them with spaces. For example "A|B" becomes "A B".
                            value = value.Replace('|', ' ');
                        }
                        if (control is DynCheckBox)
                        {
                            // Check box values are lowercased, so "True" is stored as the XML
                            // boolean "true".
                            value = value.ToLower();
                        }
                        // The SimpleItem whose Name equals the control's label is searched among
                        // the children of the rule XML's first child.
                        var node = OnvifTools.GetNode(config.Xml.FirstChild.ChildNodes, "SimpleItem", "Name", control.Info.Label, false);
                        if (node == null)
                        {
                            // No SimpleItem exists yet, for example after AddParameters. A new one
                            // is created in the ONVIF schema namespace with Name and Value
                            // attributes and appended.
                            node = config.Xml.OwnerDocument.CreateElement("SimpleItem", "http://www.onvif.org/ver10/schema");
                            OnvifTools.AppendXmlAttribute(config.Xml.OwnerDocument, node, "Name", control.Info.Label);
                            OnvifTools.AppendXmlAttribute(config.Xml.OwnerDocument, node, "Value", value);
                            config.Xml.FirstChild.AppendChild(node);
                        }
                        else
                        {
                            OnvifTools.SetAttribute(node, "Value", value);
                        }
                        changed = true;
                    }
                }
            }

            // Store the Polygons if changed
            for (int i = 0; i < config.ElementItems.Count; ++i)
            {
                var elementItem = config.ElementItems[i];
                // Element items and editor shapes are paired by Id. InitEditor gave the shape of
                // element item i the Id i + 1. Items without a matching shape are never touched.
                if (elementItem.Polygon != null && vcaPolygons != null && vcaPolygons.Any(p => p.Id == i + 1))
                {
                    var polygon = vcaPolygons.First(p => p.Id == i + 1);
                    // Converts the shape from editor coordinates back into the device's coordinate
                    // space for this element item.
                    var polygon2 = m_selectedSettings.DrawArea.TransformFromVCA(polygon, elementItem);
                    // The item counts as changed when the vertex count differs or any vertex
                    // moved. For example, a 4-vertex polygon edited into 5 vertices is always
                    // rewritten.
                    if (elementItem.Polygon.Vertices.Count != polygon2.Vertices.Count)
                    {
                        elementItem.Changed = true;
                    }
                    else
                    {
                        for (int j = 0; j < polygon2.Vertices.Count; ++j)
                        {
                            if (elementItem.Polygon.Vertices[j].X != polygon2.Vertices[j].X || elementItem.Polygon.Vertices[j].Y != polygon2.Vertices[j].Y)
                            {
                                elementItem.Changed = true;
                                break;
                            }
                        }
                    }

                    // A changed Armed or Sensitivity control also forces the rewrite, because for
                    // motion regions those values live on this same ElementItem.
                    if (configType == ObjectTypeEn.MotionRegion && m_dynCreatedControls.Any(c => c.DynControl != null && c.DynControl.IsValueChanged))
                    {
                        elementItem.Changed = true;
                    }

                    if (elementItem.Changed)
                    {
                        // The converted shape replaces the item's polygon, and the XML node is
                        // then located by name and by position i.
                        elementItem.Polygon = polygon2;
                        var node = OnvifTools.GetNode(config.Xml.FirstChild.ChildNodes, "ElementItem", "Name", elementItem.Name, i);
                        if (node == null)
                        {
                            if (elementItem.Polygon == null)
                            {
                                continue;
                            }

                            // Builds a fresh ElementItem with one placeholder Point (x=0, y=0) per
                            // vertex. These placeholders only provide a template node, because the
                            // real coordinates are written by the loop further down.
                            node = config.Xml.OwnerDocument.CreateElement("ElementItem", "http://www.onvif.org/ver10/schema");
                            OnvifTools.AppendAttribute(node, "Name", elementItem.Name);
                            var poly = OnvifTools.AppendChild(node, elementItem.Type, null);
                            foreach (var dp in elementItem.Polygon.Vertices)
                            {
                                var p = OnvifTools.AppendChild(poly, "Point", null);
                                OnvifTools.AppendAttribute(p, "x", "0");
                                OnvifTools.AppendAttribute(p, "y", "0");
                            }

                            // The new ElementItem is inserted ahead of the existing children when
                            // there are any, and appended otherwise.
                            if (config.Xml.FirstChild.HasChildNodes)
                            {
                                config.Xml.FirstChild.InsertBefore(node, config.Xml.FirstChild.FirstChild);
                            }
                            else
                            {
                                config.Xml.FirstChild.AppendChild(node);
                            }
                        }

                        // itemNode will hold a copy of an existing Point, so new points keep the
                        // element name and namespace used by the device's XML.
                        XmlNode itemNode = null;
                        var elemItemPolygon = node.FirstChild;
                        // MotionRegion is different from other module rules
                        if (elemItemPolygon != null)
                        {
                            // A motion region wraps its Polygon inside MotionRegionConfig, which
                            // carries Armed and Sensitivity as attributes. These attributes are
                            // updated first and the method then steps down to the Polygon.
                            if (elemItemPolygon.LocalName == "MotionRegionConfig")
                            {
                                foreach (var cItem in m_dynCreatedControls)
                                {
                                    if (cItem.DynControl.IsValueChanged)
                                    {
                                        if (cItem.DynControl.Info.Label == "Armed")
                                        {
                                            // Stored lowercase, as the check box's value may not
                                            // be.
                                            elemItemPolygon.Attributes["Armed"].Value = cItem.DynControl.ValueString.ToLower();
                                        }
                                        if (cItem.DynControl.Info.Label == "Sensitivity")
                                        {
                                            elemItemPolygon.Attributes["Sensitivity"].Value = cItem.DynControl.ValueString;
                                        }
                                    }
                                }
                                elemItemPolygon = elemItemPolygon.FirstChild;  // eats the Polygon
                                if (elemItemPolygon?.LocalName != "Polygon")
                                {
                                    elemItemPolygon = null; // just in case
                                }
                            }
                            else if (elemItemPolygon.LocalName == "PolygonConfiguration")
                            {
                                // PolygonConfiguration also wraps the actual polygon element, so
                                // the method steps into its first child.
                                elemItemPolygon = elemItemPolygon.FirstChild;
                            }
                        }

                        if (elemItemPolygon != null)
                        {
                            // The first existing point is cloned before RemoveAll, because
                            // RemoveAll drops every child and attribute of the polygon element.
                            if (elemItemPolygon.ChildNodes.Count > 0)
                            {
                                itemNode = elemItemPolygon.ChildNodes[0].Clone();
                            }
                            elemItemPolygon.RemoveAll();
                            foreach (var p in elementItem.Polygon.Vertices)
                            {
                                // One clone of the template is made per vertex, and its x and y
                                // are set through MathTools.ToString. A 4-vertex shape therefore
                                // ends up with exactly 4 Point children, whatever the node held
                                // before.
                                var poly = itemNode.Clone();
                                OnvifTools.SetAttribute(poly, "x", MathTools.ToString(p.X));
                                OnvifTools.SetAttribute(poly, "y", MathTools.ToString(p.Y));
                                elemItemPolygon.AppendChild(poly);
                            }
                            changed = true;
                        }
                    }
                }
            }

            // Nothing is sent when no SimpleItem or ElementItem node was rewritten.
            if (changed)
            {
                if (!newRule)
                {
                    // The request body is the ConfigurationToken node followed by the Rule node,
                    // which holds the whole rule XML and copies the rule element's attributes.
                    strBuilder.Append(OnvifRules.CreateXmlNode(prefix + ":ConfigurationToken", videoAnalyticsConfiguration.Token));
                }
                strBuilder.Append(OnvifRules.CreateXmlNode(prefix + ":Rule", innerText: config.Xml.InnerXml, attributes: config.Xml.Attributes.GetAttributesString()));
                // Namespaces used by the rule's attributes are added, so prefixed rule types
                // resolve in the SOAP envelope.
                namespaces.Add(m_supportedRulesNamespaces, config.Xml.Attributes);
                List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
                // Extra envelope namespaces are attached only when some were collected; otherwise
                // plain value options are used.
                requests.Add(new DeviceValueRequest("onvif:/Analytics/ModifyRules", strBuilder.ToString(), namespaces.Items.Count > 0 ? new VOOnvif(m_onvifBaseControl.IDynControl) { EnvelopeAuxNamespace = namespaces.Namespaces } : new ValueOptions(m_onvifBaseControl.IDynControl)));
                m_onvifBaseControl.SaveValues(requests);
            }
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
        }

        #region Private Methods
        /// <summary>
        /// Builds one value control for each SimpleItem of the rule that its module description
        /// knows; items without a description get no control. Missing arguments default to the
        /// current description and the selected rule config, and the method does nothing without a
        /// config. Motion region detectors also get Armed and Sensitivity controls. The method ends
        /// by refreshing the parameter adder.
        /// </summary>
        private void CreateInitSimpleItemRuleControls(SelectedSettings selectedSettings, ModuleRuleDescription moduleRuleDescription = null, Config config = null, bool crInitSimCtrl = true)
        {
            if (moduleRuleDescription == null)
            {
                moduleRuleDescription = GetCurrentDescription();
            }
            if (config == null)
            {
                config = selectedSettings.Config;
                if (config == null)
                {
                    return;
                }
            }
            var team = GetSelectedVideoAnalyticsConfiguration();
            ModuleRuleOptions ruleOptions;
            // The device's rule options for this configuration token are stored in
            // m_selectedSettings for later lookups.
            if (team != null && m_Options.TryGetValue(team.Token, out ruleOptions))
            {
                m_selectedSettings.ModuleRuleOptions = ruleOptions;
            }
            foreach (var simpleItem in config.SimpleItems)
            {
                var itemDescr = moduleRuleDescription?.GetItemDescription(simpleItem.Name);
                if (itemDescr != null)
                {
                    string type;
                    var attributes = CreateAttributes(itemDescr, moduleRuleDescription.QName, out type);
                    CreateSimpleItemControlXml(simpleItem.Name, simpleItem.Value, type, attributes);
                }
            }
            // Motion region values are taken from the attributes of the first element item, with
            // "false" and "0.5" used when an attribute is absent.
            if (config.Type.EndsWith("MotionRegionDetector"))
            {
                var value = "false";
                // TryGetValue sets value to null when the key is missing, so the default has to be
                // set again here.
                if (!config.ElementItems[0].Attributes.TryGetValue("Armed", out value))
                {
                    value = "false";
                }
                CreateSimpleItemControlXml("Armed", value, "checkbox", null);

                if (!config.ElementItems[0].Attributes.TryGetValue("Sensitivity", out value))
                {
                    value = "0.5";
                }
                // Sensitivity is a fractional value, so the spin box is given 9 decimal places.
                CreateSimpleItemControlXml("Sensitivity", value, "spinbox", new Dictionary<string, string> { { "decimalplaces", "9" } });
            }
            UpdateAdder();
        }
        /// <summary>
        /// Fills the AddParameters combo box with the items the rule can still take. Existing
        /// controls count once per label, and element items count once per occurrence of their
        /// name. An item is offered while its count is below its description's MaxOccurs. The combo
        /// box is hidden when no rule is selected.
        /// </summary>
        private void UpdateAdder()
        {
            var control = GetSlave("AddParameters");
            if (string.IsNullOrEmpty(GetSelectedRuleName()))
            {
                control.Visible = false;
                return;
            }

            var dic = new Dictionary<string, int>();
            var moduleRuleDescription = GetCurrentDescription();
            var config = m_selectedSettings.Config;
            // With no description or config, the method returns before the combo box is filled or
            // disabled.
            if (moduleRuleDescription == null || config == null)
            {
                return;
            }

            foreach (var controlItem in m_dynCreatedControls)
            {
                if (controlItem.DynControl != null)
                {
                    dic[controlItem.DynControl.Info.Label] = 1;
                }
            }
            foreach (var elementItem in config.ElementItems)
            {
                int count;
                dic.TryGetValue(elementItem.Name, out count);
                // For example, two element items named "Field" give a count of 2. A description
                // with MaxOccurs 2 is then no longer offered, while one with MaxOccurs 3 still is.
                dic[elementItem.Name] = count + 1;
            }
            // The adder is enabled only while the rule has fewer items than its description
            // defines in total. For example, 2 simple + 1 element items against 3 + 1 descriptions
            // gives 3 < 4, so it is enabled.
            if (config.SimpleItems.Count + config.ElementItems.Count < moduleRuleDescription.SimpleItemDescriptions.Count + moduleRuleDescription.ElementItemDescription.Count)
            {

                control.Visible = true;
                var descBuilder = new StringBuilder();
                // Entry "0" is a placeholder and is preselected below, so choosing a real item
                // always changes the value.
                descBuilder.Append("0=Please select");
                foreach (var description in moduleRuleDescription.ElementItemDescription.Concat(moduleRuleDescription.SimpleItemDescriptions))
                {
                    if (!dic.ContainsKey(description.Name) || dic[description.Name] < description.MaxOccurs)
                    {
                        descBuilder.Append("|" + description.Name + "=" + description.Name);
                    }
                }
                control.SetAttribute("valuemap", descBuilder.ToString());
                control.ValueString = "0";
                control.AlwaysDisabled = false;
            }
            else
            {
                control.ValueString = "";
                control.AlwaysDisabled = true;
            }
        }

        /// <summary>
        /// Rebuilds the Rules tree from the selected configuration, one node per rule. Nodes get
        /// IDs "0", "1" and so on in list order; EventManagerPullMessagesReceived relies on that
        /// order when mapping rules to nodes. The method then restores the previous selection and
        /// loads that rule.
        /// </summary>
        protected override void InitSetList()
        {
            var config = GetSelectedVideoAnalyticsConfiguration();
            if (config == null)
            {
                return;
            }
            m_treeMap.Clear();
            int i = 0;
            foreach (var rule in config.Rules)
            {
                var node = m_treeMap.AddNode(null, rule.Name, (i).ToString(), rule);
                // Image 0 means "no detection"; the event handler switches a node to image 1 while
                // its rule reports one.
                node.ImageIndex = 0;
                i++;
            }
            GetSlave("Rules").Set("AddNodes", m_treeMap.Nodes);
            m_treeMap.RestoreLastSelectedNode(GetSlave("Rules"));
            InitSelectedRule();
        }

        /// <summary>
        /// Loads the selected rule into the page. Drawing is suspended meanwhile and resumed on
        /// both exits. It picks the rule config from the tree selection, then either opens the
        /// shape editor or builds only value controls, depending on the element type.
        /// </summary>
        private void InitSelectedRule()
        {
            m_onvifBaseControl.IDynControl.Info.IDynParentControl.SuspendDrawing();

            ClearSettings();
            var config = GetSelectedVideoAnalyticsConfiguration();
            if (config == null)
            {
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.ResumeDrawing();
                return;
            }

            if (m_selectedSettings.DrawArea == null)
            {
                // The drawing area is created once, from the video source bounds of the profile
                // that owns this analytics configuration, and then reused.
                var profile = GetProfileByAnalyticsConfigurationToken(config.Token);
                m_selectedSettings.DrawArea = new DrawArea(profile.VideoSourceBounds);
            }

            var node = m_treeMap.LastSelectedNodeL0;
            if (node != null)
            {
                m_selectedSettings.Config = GetRuleConfig(config, node.Name);
                if ((m_selectedSettings.Config != null) && (m_selectedSettings.Config.SimpleItems.Count == 0) && (m_selectedSettings.Config.ElementItems.Count == 0))
                {
                    // A rule whose config has no parsed items yet gets its parameters parsed from
                    // the config.
                    ParseConfigurationParameters(m_selectedSettings.Config);
                }
            }
            // Without a rule config there is nothing to add parameters to, so the adder is cleared
            // and disabled.
            if (m_selectedSettings.Config == null)
            {
                GetSlave("AddParameters").ValueString = "";
                GetSlave("AddParameters").AlwaysDisabled = true;
            }

            m_selectedSettings.ModuleRuleDescription = GetCurrentDescription();
            var type = m_selectedSettings.GetConfigElementType();
            // Polygon, polyline and motion region rules are edited as shapes; every other type
            // gets only value controls, and its editor config is disabled.
            if (type == ObjectTypeEn.Polygon || type == ObjectTypeEn.Polyline || type == ObjectTypeEn.MotionRegion)
            {
                InitEditor();
            }
            else
            {
                CreateInitSimpleItemRuleControls(m_selectedSettings);
                DisableEditorConfig();
            }

            CheckRuleButtons();
            m_init = false;
            m_onvifBaseControl.IDynControl.Info.IDynParentControl.ResumeDrawing();
        }

        /// <summary>
        /// Builds the value controls, derives the editor limits (MaxNodes, RectangleMode) from the
        /// device's rule options, and loads every element item polygon into the shape editor.
        /// Limits of zero or less from the device are ignored, and MaxNodes is reset to 0 first.
        /// </summary>
        private void InitEditor()
        {
            CreateInitSimpleItemRuleControls(m_selectedSettings);
            var lvControl = GetSlave("Editor");
            if (lvControl.Control == null)
            {
                return;
            }

            m_selectedSettings.MaxNodes = 0;
            m_selectedSettings.RectangleMode = false;
            // Check values from video analytics options response
            if (m_selectedSettings.Config != null)
            {
                var team = GetSelectedVideoAnalyticsConfiguration();
                if (team != null)
                {
                    ModuleRuleOptions ruleOptions;
                    m_Options.TryGetValue(team.Token, out ruleOptions);
                    if (ruleOptions != null && m_selectedSettings.ModuleRuleDescription != null && m_selectedSettings.ModuleRuleDescription.ElementItemDescription.Count > 0)
                    {
                        foreach (var description in m_selectedSettings.ModuleRuleDescription.ElementItemDescription)
                        {
                            var ruleOption = ruleOptions.Get(description.Name, m_selectedSettings.Config.Type);
                            if (ruleOption != null)
                            {
                                // The device's MaxOccurs overwrites the description's value, so
                                // UpdateAdder below uses the device limit.
                                description.MaxOccurs = ruleOption.MaxOccurs;
                                switch (description.Type)
                                {
                                    case "Polygon":
                                        {
                                            string str;
                                            if (ruleOption.SingleItems.TryGetValue("RectangleOnly", out str) && !string.IsNullOrEmpty(str))
                                            {
                                                // RectangleOnly restricts polygons to rectangles; it
                                                // is applied to each shape through IsRect below.
                                                m_selectedSettings.RectangleMode = GuardedConvert.ToBoolean(str);
                                            }
                                            RangeString rs;
                                            if (ruleOption.RangeItems.TryGetValue("VertexLimits", out rs))
                                            {
                                                // The upper vertex limit becomes the editor's node
                                                // limit. For example, VertexLimits with Max "8"
                                                // allows 8 nodes.
                                                var v = GuardedConvert.ToInt32(rs.Max);
                                                if (v > 0)
                                                {
                                                    m_selectedSettings.MaxNodes = v;
                                                }
                                            }
                                            break;
                                        }
                                    case "Polyline":
                                        {
                                            RangeString rs;
                                            if (ruleOption.RangeItems.TryGetValue("Range", out rs))
                                            {
                                                var v = GuardedConvert.ToInt32(rs.Max);
                                                if (v > 0)
                                                {
                                                    m_selectedSettings.MaxNodes = v;
                                                }
                                            }
                                            break;
                                        }
                                    case "MotionRegionConfig":
                                        {
                                            if (ruleOption.MotionRegionConfigOptions != null && ruleOption.MotionRegionConfigOptions.PolygonLimits != null)
                                            {
                                                if (ruleOption.MotionRegionConfigOptions.PolygonLimits.Max > 0)
                                                {
                                                    // Motion region polygons take their node limit from
                                                    // the motion region options.
                                                    m_selectedSettings.MaxNodes = ruleOption.MotionRegionConfigOptions.PolygonLimits.Max;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
            // check adder visibility
            UpdateAdder();
            // check values from configurations
            var polygons = new List<Polygon>();
            var config = m_selectedSettings.Config;
            // Shape i is given Id i + 1, which SaveValues relies on when pairing shapes back by
            // Id.
            for (int i = 0; i < config.ElementItems.Count; i++)
            {
                var elemItem = config.ElementItems[i];
                if (elemItem.Polygon != null)
                {
                    var polygon = m_selectedSettings.DrawArea.TransformToVCA(elemItem);
                    // The Id is a byte, and it is the only link SaveValues has back to element
                    // item i.
                    polygon.Id = (byte)(i + 1);
                    polygon.Type = (elemItem.ObjectType == ObjectTypeEn.Polyline) ? Polygon.PolygonTypeEn.Polyline : Polygon.PolygonTypeEn.Polygon;
                    polygon.IsRect = m_selectedSettings.RectangleMode;
                    polygons.Add(polygon);
                    // MaxNodes is raised to the largest existing shape, so a stored 6-vertex
                    // polygon is not cut down by a device limit of 4.
                    if (elemItem.Polygon.Vertices.Count > m_selectedSettings.MaxNodes)
                    {
                        m_selectedSettings.MaxNodes = elemItem.Polygon.Vertices.Count;
                    }
                }
            }
            var config1 = CreatePolygonEditorConfig(polygons);
            Editor.Set("config", config1);
        }

        /// <summary>
        /// Asks for a name and type and sends a CreateRules request for the new rule. The OK button
        /// is enabled only while the name differs from every rule name in all profiles. Motion
        /// region detector rules are created with a default region; other types are created with
        /// empty parameters. The tree is reloaded after saving.
        /// </summary>
        private void AddRule()
        {
            var config = GetSelectedVideoAnalyticsConfiguration();
            if (config == null)
            {
                return;
            }

            var ruleNames = new HashSet<string>();
            foreach (var profile in m_profiles)
            {
                if (profile.VideoAnalyticsConfiguration != null)
                {
                    foreach (var existingRule in profile.VideoAnalyticsConfiguration.Rules)
                    {
                        ruleNames.Add(existingRule.Name);
                    }
                }
            }

            // addRuleName only names the local Config below; the device request uses the name
            // entered in the dialog.
            var addRuleName = "Rule " + m_treeMap.Nodes.Count.ToString();
            ModuleRuleOptions ruleOptions;
            m_Options.TryGetValue(config.Token, out ruleOptions);
            var buble = new StringBuilder();
            buble.Append("<root>");
            // The Type combo box lists every supported rule type as key=QName, and the first key
            // becomes the preselected type.
            buble.Append("<element id='cm:../../../ONVIF:Type' cid='Type' control='combobox' width='18' valuemap='");
            int comboBoxNameCount = 0;
            string addRuleType = "";
            foreach (var mrd in m_supported)
            {
                if (++comboBoxNameCount > 1) buble.Append('|');
                buble.Append(mrd.Key);
                buble.Append('=');
                buble.Append(mrd.Value.QName);
                if (string.IsNullOrEmpty(addRuleType))
                {
                    addRuleType = mrd.Key;
                }
            }
            buble.Append("'>Type</element>");
            buble.Append("<element id='cm:../../../ONVIF:Name' cid='Name' control='textbox' width='18'>Name</element>");
            buble.Append("</root>");
            var editorDlg = new EditMultipleValuesDialog(tr("Add rule"), buble.ToString());
            editorDlg.valueChangedAction = (SettingsItem settingsItem) =>
            {
                if (settingsItem.LabelText == "Name")
                {
                    // Checked on each edit of Name, so a duplicate name keeps OK disabled until it
                    // is changed.
                    editorDlg.ButtonOK.Enabled = !ruleNames.Contains(editorDlg.GetControlValueByName("Name"));
                }
            };
            // The proposed name is one past the current rule count; for example, with 3 rules in
            // the tree it is "Rule 4".
            editorDlg.SetControlValue("Name", $"{@"Rule "}{m_treeMap.Nodes.Count + 1}");
            editorDlg.SetControlValue("Type", addRuleType);
            var dr = editorDlg.ShowDialog();
            if (dr != System.Windows.Forms.DialogResult.OK)
            {
                editorDlg.Dispose();
                return;
            }
            var type = editorDlg.GetControlValueByName("Type");
            if (string.IsNullOrEmpty(type))
            {
                return;
            }
            ModuleRuleDescription mrd1;
            if (!m_supported.TryGetValue(type, out mrd1))
            {
                return;
            }
            var rule = new Config(null) { Name = addRuleName, Type = mrd1.QName };
            foreach (var description in mrd1.ElementItemDescription)
            {
                var elemItem = new ElementItem(description.Name);
                rule.ElementItems.Add(elemItem);
            }
            // Value controls for the new rule are built from its description before the request is
            // sent.
            CreateInitSimpleItemRuleControls(m_selectedSettings, mrd1, rule, false);
            // Send create command to a device
            var prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Analytics);
            buble.Clear();
            buble.Append(OnvifRules.CreateXmlNode(prefix + ":ConfigurationToken", config.Token));
            // The name is XML-escaped because it is placed in an attribute; for example "A&B"
            // becomes "A&amp;B".
            buble.Append($"<{prefix}:Rule Name='{System.Security.SecurityElement.Escape(editorDlg.GetControlValueByName("Name"))}' Type='{m_supported[editorDlg.GetControlValueByName("Type")].QName}'>");
            buble.Append("<tt:Parameters>");
            // A motion region detector needs a region, so a default one is sent, armed with
            // sensitivity 0.5. It is a rectangle over the middle half of the video source: for
            // 1920x1080 the points are (480,270), (1440,270), (1440,810) and (480,810).
            if (rule.Type.EndsWith("MotionRegionDetector"))
            {
                var profile = GetProfileByAnalyticsConfigurationToken(config.Token);
                if (profile != null)
                {
                    buble.Append("<tt:ElementItem Name='MotionRegion'><axt:MotionRegionConfig xmlns:axt='http://www.onvif.org/ver20/analytics' Armed='true' Sensitivity='0.5'>");
                    buble.Append($"<tt:Polygon><tt:Point x='{profile.VideoSourceBounds.Width / 4}' y='{profile.VideoSourceBounds.Height / 4}'/><tt:Point x='{profile.VideoSourceBounds.Width * 3 / 4}' y='{profile.VideoSourceBounds.Height / 4}'/><tt:Point x='{profile.VideoSourceBounds.Width * 3 / 4}' y='{profile.VideoSourceBounds.Height * 3 / 4}'/><tt:Point x='{profile.VideoSourceBounds.Width / 4}' y='{profile.VideoSourceBounds.Height * 3 / 4}'/>");
                    buble.Append("</tt:Polygon></axt:MotionRegionConfig> </tt:ElementItem>");

                }
            }
            buble.Append("</tt:Parameters>");
            buble.Append($"</{prefix}:Rule>");
            editorDlg.Dispose();

            var namespaces = new NamespacesCollection("tt");
            // Declares the prefixes of the rule type and of each of its element items, so the
            // QNames in the request resolve.
            namespaces.Add(m_supportedRulesNamespaces, mrd1.Prefix);
            foreach (var description in mrd1.ElementItemDescription)
            {
                namespaces.Add(m_supportedRulesNamespaces, description.Prefix);
            }
            // Setting m_reloadAfterSave causes the tree to be rebuilt after saving, and the preset
            // ID is meant to select the new rule, which would come last.
            m_reloadAfterSave = true;
            m_treeMap.LastSelectedNodeL0ID = (m_treeMap.Nodes.Count).ToString();  // guess the new ID

            var requests = new List<DeviceValueRequest>();
            requests.Add(new DeviceValueRequest("onvif:/Analytics/CreateRules", buble.ToString(), new VOOnvif(m_onvifBaseControl.IDynControl) { EnvelopeAuxNamespace = namespaces.Namespaces }));
            m_onvifBaseControl.SaveValues(requests);
        }

        /// <summary>
        /// Deletes the selected rule after the user confirms with Yes. It sends DeleteRules with
        /// the configuration token and rule name, and flags a reload so the tree drops the rule.
        /// </summary>
        private void RemoveRule()
        {
            var ruleName = GetSelectedRuleName();
            if (string.IsNullOrEmpty(ruleName))
            {
                return;
            }
            var result = TopMostMessageBox.Show(string.Format(tr("Do you want to remove rule \"{0}\"?"), ruleName), tr("Remove Rule"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (result != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }
            var config = GetSelectedVideoAnalyticsConfiguration();
            if (config == null)
            {
                return;
            }
            m_reloadAfterSave = true;

            SaveValue("onvif:/Analytics/DeleteRules", new StringPairObject("ConfigurationToken", config.Token), new StringPairObject("RuleName", ruleName));
        }

        /// <summary>
        /// Adds the item chosen in the AddParameters combo box to the selected rule. Element items
        /// get a default shape: a polygon with corners at ±0.2 or a two-point line. The editor is
        /// then reloaded so the new shape gets its Id. Simple items get a new empty control. The
        /// combo box is refreshed and the page is flagged as changed.
        /// </summary>
        private void AddParameters(IDynControl idc)
        {
            var moduleRuleDescription = GetCurrentDescription();
            var itemDescription = moduleRuleDescription.GetItemDescription(idc.ValueString);

            if (itemDescription == null)
            {
                return;
            }
            if (itemDescription.IsElementItem)
            {
                var objectType = ObjectTypeEn.None;
                var doc = new XmlDocument();
                switch (itemDescription.Type)
                {
                    case "Polygon":
                        doc.LoadXml("<Polygon xmlns='http://www.onvif.org/ver10/schema'><Point x='-0.2' y='-0.2'/><Point x='-0.2' y='0.2'/><Point x='0.2' y='0.2'/><Point x='0.2' y='-0.2'/></Polygon>");
                        objectType = ObjectTypeEn.Polygon;
                        break;
                    case "Polyline":
                        doc.LoadXml("<Polyline xmlns='http://www.onvif.org/ver10/schema'><Point x='-0.2' y='-0.2'/><Point x='0.2' y='0.2'/></Polyline>");
                        objectType = ObjectTypeEn.Polyline;
                        break;
                }
                // For element types other than Polygon and Polyline the document stays empty, so
                // nothing is added.
                if (doc.FirstChild != null)
                {
                    var elementItem = CreateElement(idc.ValueString, doc.FirstChild);
                    if (elementItem != null)
                    {
                        // Marked changed so the next SaveValues writes the new item even before it
                        // is moved.
                        elementItem.Changed = true;
                        elementItem.ObjectType = objectType;
                        m_selectedSettings.Config.ElementItems.Add(elementItem);
                        InitEditor();
                    }
                }
            }
            else
            {
                string schemaType;
                var attributes = CreateAttributes(itemDescription, moduleRuleDescription.QName, out schemaType);
                CreateSimpleItemControlXml(idc.ValueString, "", schemaType, attributes);
            }
            UpdateAdder();
            m_onvifBaseControl.SetValueChanged(true);
        }

        /// <summary>
        /// Resets the first shape in the editor, either to the default shape or to all-zero
        /// vertices, and pushes the result back into the editor. Motion region rules and an empty
        /// editor are left untouched. The page is flagged as changed, so the result is written on
        /// the next save.
        /// </summary>
        private void ModifySelectedRule(ModifyRuleEn taskType)
        {
            var objType = m_selectedSettings.GetConfigElementType();
            if (objType != ObjectTypeEn.Polygon && objType != ObjectTypeEn.Polyline)
            {
                // do not use to the MotionRegion
                return;
            }
            var polygons = GetVCAConfigPolygons();
            if (polygons == null)
            {
                return;
            }
            var polygon = polygons.FirstOrDefault();
            if (polygon == null)
            {
                return;
            }
            switch (taskType)
            {
                case ModifyRuleEn.ToDefault:
                    SetDefaultPolygonsEditorValues(polygon);
                    break;
                case ModifyRuleEn.Clear:
                    foreach (var p in polygon.Vertices)
                    {
                        p.X = 0; p.Y = 0;
                    }
                    break;
            }
            var config = CreatePolygonEditorConfig(polygons);
            Editor.Set("config", config);
            CheckRuleButtons();

            m_onvifBaseControl.SetValueChanged(true);
        }

        /// <summary>
        /// Decodes the editor's VCAConfig bytes into shapes. Image area tags become polygons and
        /// line settings tags become polylines. Each shape's Id is its detector ID, which
        /// SaveValues matches against i + 1. Returns null when the editor has no data, and an empty
        /// list when it has no matching tags.
        /// </summary>
        protected List<Polygon> GetVCAConfigPolygons()
        {
            var VCAConfig = LoadVCAConfig();
            if (VCAConfig == null)
            {
                return null;
            }
            var polygons = new List<Polygon>();
            var tags = VCAConfig.GetTags((uint)VcaConfigTag.TagType.TAG_IMAGE_AREA);
            if (tags != null)
            {
                foreach (VcaConfigImageArea tag in tags)
                {
                    var polygon = new Polygon();
                    polygon.Id = (byte)tag.DetectorId;
                    polygon.Type = Polygon.PolygonTypeEn.Polygon;
                    polygons.Add(polygon);
                    for (uint i = 0; i < tag.NumberOfVertices; i++)
                    {
                        polygon.Vertices.Add(new VertexUShort((ushort)tag.VertexX(i), (ushort)tag.VertexY(i)));
                    }
                }
            }
            tags = VCAConfig.GetTags((uint)VcaConfigTag.TagType.TAG_LINE_SETTINGS);
            if (tags != null)
            {
                foreach (VcaConfigLineSettings tag in tags)
                {
                    var polygon = new Polygon();
                    polygon.Type = Polygon.PolygonTypeEn.Polyline;
                    polygon.Id = (byte)tag.DetectorId;
                    polygons.Add(polygon);
                    for (uint i = 0; i < tag.NumberOfVertices; i++)
                    {
                        polygon.Vertices.Add(new VertexUShort((ushort)tag.VertexX(i), (ushort)tag.VertexY(i)));
                    }
                    switch (tag.Direction)
                    {
                        case VcaConfigLineSettings.DirectionMode.Any: polygon.Properties["Direction"] = "Any"; break;
                        // Backward maps to "Right" and Forward to "Left"; other direction values
                        // set no Direction property.
                        case VcaConfigLineSettings.DirectionMode.Backward: polygon.Properties["Direction"] = "Right"; break;
                        case VcaConfigLineSettings.DirectionMode.Forward: polygon.Properties["Direction"] = "Left"; break;
                    }

                }
            }

            return polygons;
        }

        /// <summary>
        /// Overwrites as many vertices as both shapes have. It uses the draw area's default
        /// polygon, or a unit square when no draw area exists. For example, a 6-vertex polygon with
        /// the square gets (0,0), (1,0), (1,1) and (0,1), and its last two vertices stay unchanged.
        /// </summary>
        private void SetDefaultPolygonsEditorValues(Polygon polygon)
        {
            if (m_selectedSettings.DrawArea != null)
            {
                for (int i = 0; i < polygon.Vertices.Count; i++)
                {
                    if (i >= m_selectedSettings.DrawArea.DefaultPolygonEditor.Vertices.Count)
                    {
                        break;
                    }
                    polygon.Vertices[i].X = m_selectedSettings.DrawArea.DefaultPolygonEditor.Vertices[i].X;
                    polygon.Vertices[i].Y = m_selectedSettings.DrawArea.DefaultPolygonEditor.Vertices[i].Y;
                }
            }
            else
            {
                ushort[] arrEx = { 0, 1, 1, 0 };
                ushort[] arrEy = { 0, 0, 1, 1 };
                for (int i = 0; i < polygon.Vertices.Count; i++)
                {
                    if (i >= arrEx.Length)
                    {
                        break;
                    }
                    polygon.Vertices[i].X = arrEx[i];
                    polygon.Vertices[i].Y = arrEy[i];
                }
            }
        }

        /// <summary>
        /// Adding a rule is always offered; removing, resetting, clearing and adding parameters are
        /// shown only while a rule is selected.
        /// </summary>
        private void CheckRuleButtons()
        {
            var rn = GetSelectedRuleName();
            var editEnable = !string.IsNullOrEmpty(rn);
            m_onvifBaseControl.IControlManager.GetSlave("AddRule").Visible = true;
            m_onvifBaseControl.IControlManager.GetSlave("RemoveRule").Visible = !string.IsNullOrEmpty(rn);
            foreach (var control in m_onvifBaseControl.IControlManager.GetSlaves(new[] { "SetDefaultRule", "ClearRule" }))
            {
                control.Visible = editEnable;
            }
            GetSlave("AddParameters").Visible = !string.IsNullOrEmpty(rn);
        }
        /// <summary>
        /// Returns null when the editor does not return a byte array.
        /// </summary>
        private VcaConfiguration LoadVCAConfig()
        {
            byte[] data = Editor.Get("VCAConfig") as byte[];
            if (data == null)
            {
                return null;
            }
            return new VcaConfiguration(data);
        }

        /// <summary>
        /// Reflects detection events in the Rules tree, but only while the page is in "rules" mode.
        /// A message is matched to a rule through its "Rule" or "RuleName" source item. Rule i maps
        /// to tree node i, the order InitSetList creates them in.
        /// </summary>
        protected override void EventManagerPullMessagesReceived(OnvifEventManager sender, OEPullMessagesResponse response)
        {
            if (response == null)
            {
                return;
            }
            if (m_onvifBaseControl.Mode != "rules")
            {
                return;
            }
            var tree = GetSlave("Rules").IControl as DynTreeControl;
            var config = GetSelectedVideoAnalyticsConfiguration();
            if (tree == null || config == null)
            {
                return;
            }
            var token = config.Token;
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            foreach (var vEvent in response.NotificationMessages)
            {
                var name = vEvent.Source.FirstOrDefault(s => s.Name == "Rule" || s.Name == "RuleName")?.Value;
                for (int i = 0; i < config.Rules.Count; ++i)
                {
                    if (config.Rules[i].Name == name)
                    {
                        // Detected when the first data item is present and not "false". For
                        // example "true" gives image 1 and a tooltip; no data items count as not
                        // detected.
                        var detected = vEvent.Data.SimpleItems.Count() > 0 && vEvent.Data.SimpleItems[0].Value != "false";
                        // Guards against a tree that has fewer nodes than the configuration has
                        // rules.
                        var node = i < tree.TreeView.Nodes.Count ? tree.TreeView.Nodes[i] : null;
                        if (node != null)
                        {
                            node.ImageIndex = (detected ? 1 : 0);
                            if (detected)
                            {
                                var strBuilder = new StringBuilder();
                                strBuilder.AppendLine(vEvent.Topic);
                                foreach (var src in vEvent.Source)
                                {
                                    strBuilder.Append("  ").Append(src.Name).Append('=').AppendLine(src.Value);
                                }
                                foreach (var si in vEvent.Data.SimpleItems)
                                {
                                    strBuilder.Append("  ").Append(si.Name).Append('=').AppendLine(si.Value);
                                }
                                // The tooltip lists the topic, then every source and data item as
                                // indented name=value lines.
                                tree.TreeView.SetTooltipText(node as DBTreeListViewNode, "Message", strBuilder.ToString());
                            }
                            else
                            {
                                node.Tooltip = "";
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
