/*
 * Loads and models the video analytics settings of the first selected ONVIF device. This covers
 * its media profiles, each profile's analytics configuration with modules and rules, the device's
 * descriptions of supported modules or rules, and their option lists. It also converts region
 * shapes between ONVIF coordinates and the VCA polygon editor. Loading is a chain of requests
 * driven by m_loadStage: LoadValues asks for profiles, and each successful OnValuesReceived parses
 * the reply for the current stage and issues the next request. In modules or rules mode the chain
 * fetches supported items and options for one configuration; in configuration mode it walks a
 * queue of profile tokens. The chain ends in the empty virtual hooks InitSetList and
 * InitVideoAnalyticsConfigurationControls, and Reset clears the parsed state so loading can
 * restart from Step1.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixdalin.VideoSDK.Live;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Onvif;
using System.Text;
using System.Linq.Expressions;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using System.Globalization;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using System.Drawing.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Shared base for the analytics pages; the nested types hold parsed device data, while the
    /// fields below keep state across the asynchronous load stages.
    /// </summary>
    public class OnvifSettingsAnalytics : OnvifSettings
    {
        /// <summary>
        /// Control ids passed to GetSlave to reach the page's child controls.
        /// </summary>
        public class CIDs
        {
            public const string ProfileName = "ProfileName";
            public const string VAConfiguration = "VAConfiguration";
            public const string Modules = "Modules";
            public const string Rules = "Rules";
            public const string AddRule = "AddRule";
            public const string RemoveRule = "RemoveRule";
            public const string SetDefaultRule = "SetDefaultRule";
            public const string ClearRule = "ClearRule";
            public const string EventMessage = "EventMessage";
            public const string AddParameters = "AddParameters";
            public const string Editor = "Editor";
        }

        /// <summary>
        /// Values compared with m_onvifBaseControl.Mode to decide which requests are sent and which
        /// tree control holds the selection.
        /// </summary>
        public class ControlMode
        {
            public const string Modules = "modules";
            public const string Rules = "rules";
            public const string VAConfiguration = "video_analytics_configuration";
        }

        /// <summary>
        /// One media profile, identified by its token; ParseReceivedValuesMediaProfiles reuses an
        /// existing entry when the same token appears again.
        /// </summary>
        public class Profile
        {
            public string Name = "";
            public string Token = "";

            /// <summary>
            /// Filled from the video source Bounds element; it stays empty when the profile has no
            /// such element.
            /// </summary>
            public Rectangle VideoSourceBounds = new Rectangle();
            /// <summary>
            /// May be shared with other profiles, because configurations are cached by token in
            /// m_videoAnalyticsConfigurationByToken.
            /// </summary>
            public VideoAnalyticsConfiguration VideoAnalyticsConfiguration;
            /// <summary>
            /// Keyed by configuration token, so a token reported twice is stored once and the first
            /// name read wins.
            /// </summary>
            public Dictionary<string, CompatibleVideoAnalyticsConfiguration> CompatibleVideoAnalyticsConfigurations = new Dictionary<string, CompatibleVideoAnalyticsConfiguration>();

            public Profile(string name, string token)
            {
                Name = name;
                Token = token;
            }
        }

        /// <summary>
        /// An analytics configuration with its module and rule entries; each entry keeps its own
        /// copy of the XML it was read from.
        /// </summary>
        public class VideoAnalyticsConfiguration
        {
            public string Token = "";
            public string Name = "";
            public List<Config> AnalyticsModules = new List<Config>();
            public List<Config> Rules = new List<Config>();

            public VideoAnalyticsConfiguration(string token)
            {
                Token = token;
            }
        }

        /// <summary>
        /// Wraps one AnalyticsModule or Rule element. Name and Type come from its attributes, and
        /// its parameters are filled later by ParseConfigurationParameters.
        /// </summary>
        public class Config
        {
            public XmlNode Xml = null;
            public string Name = "";
            public string Type = "";
            public List<SimpleItem> SimpleItems = new List<SimpleItem>();
            public List<ElementItem> ElementItems = new List<ElementItem>();

            public Config(XmlNode xml)
            {
                Xml = xml;
                // A null node leaves Name and Type empty, which GetCurrentDescription treats as
                // "no description".
                if (xml != null)
                {
                    foreach (XmlAttribute xmlAttribute in xml.Attributes)
                    {
                        if (xmlAttribute.Name == "Name") { Name = xmlAttribute.Value; }
                        else if (xmlAttribute.Name == "Type") { Type = xmlAttribute.Value; }
                    }
                }
            }
        }

        public class SimpleItem
        {
            public string Name = "";
            public string Value = "";

            public SimpleItem(string name, string value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// One ElementItem parameter, reduced to a shape (polygon, polyline or motion region) or a
        /// transformation, plus any plain attributes of the element.
        /// </summary>
        public class ElementItem
        {
            public string Name = "";
            public string Type = "";
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            /// <summary>
            /// True when the points span less than 4 units in both axes, which TransformToVCA reads
            /// as coordinates in the -1..1 range rather than pixels.
            /// </summary>
            public bool IsNormalized = false;
            public Transform Transformation = null;
            public DecimalPolygon Polygon = null;
            public ObjectTypeEn ObjectType;
            /// <summary>
            /// Tracks unsaved edits for this item; ShallSaveValues resets it when the user declines
            /// to save.
            /// </summary>
            public bool Changed = false;

            public ElementItem(string name) { Name = name; }

            /// <summary>
            /// Polygon must already be set. The check measures the bounding box of the vertices.
            /// For example, points from -1 to 1 span 2 units and count as normalized, while pixel
            /// points from 100 to 500 span 400 and do not. With no vertices the span is negative,
            /// so the item counts as normalized.
            /// </summary>
            public void CheckNormalized()
            {
                float x0 = float.MaxValue;
                float x1 = float.MinValue;
                float y0 = float.MaxValue;
                float y1 = float.MinValue;
                foreach (PointF p in Polygon.Vertices)
                {
                    if (p.X < x0) { x0 = p.X; }
                    if (p.X > x1) { x1 = p.X; }
                    if (p.Y < y0) { y0 = p.Y; }
                    if (p.Y > y1) { y1 = p.Y; }
                }
                IsNormalized = (x1 - x0) < 4 && (y1 - y0) < 4;
            }            
        }

        /// <summary>
        /// Kind of options list passed to ParseModuleRuleOptions.
        /// </summary>
        public enum OptionsTypeEn
        {
            Modules,
            Rules,
            Unknown,
        }

        /// <summary>
        /// Describes one parameter of a supported module or rule: its name, its XML schema type and
        /// whether it is an element or a simple value.
        /// </summary>
        public class ItemDescription
        {
            public string Name = "";
            /// <summary>
            /// Part of Type before the first ':', e.g. "xs:int" gives "xs"; a Type without a colon
            /// returns the whole string.
            /// </summary>
            public string Prefix { get { return Type.Split(':')[0]; } }
            public string Type = "";
            /// <summary>
            /// Kept at 1 unless set elsewhere; the supported-items parser here never changes it.
            /// </summary>
            public int MaxOccurs = 1;
            public bool IsElementItem = false;

            public ItemDescription(string name, string type, bool isElement) 
            { 
                Name = name; 
                Type = type;
                IsElementItem = isElement;
            }
        }

        /// <summary>
        /// A coordinate mapping read from a Transformation element. Missing Translate or Scale
        /// children leave the identity values set here.
        /// </summary>
        public class Transform
        {
            public PointF Translate = new PointF(0, 0);
            public PointF Scale = new PointF(1, 1);
        }

        /// <summary>
        /// Maps shapes between device coordinates and the editor's 0..32768 vertex space for one
        /// video source. On construction it also builds a default rectangle covering the middle
        /// half of the source.
        /// </summary>
        public class DrawArea
        {
            public DecimalPolygon DefaultPolygon = new DecimalPolygon();
            public Polygon DefaultPolygonEditor = new Polygon();
            RectangleF SourceBounds = new RectangleF();
            /// <summary>
            /// With bounds 0,0,1920,1080 the default corners are x 480..1440 and y 270..810, listed
            /// as top-left, bottom-left, bottom-right, top-right. The helper item has no
            /// transformation and is not normalized, so TransformToVCA scales by the source size:
            /// 480/1920*32768+0.5 gives 8192.
            /// </summary>
            public DrawArea(RectangleF sourceBounds)
            {
                SourceBounds = sourceBounds;
                float x0 = SourceBounds.X + SourceBounds.Width / 4;
                float x1 = SourceBounds.X + SourceBounds.Width *3 / 4;
                float y0 = SourceBounds.Y + SourceBounds.Height / 4;
                float y1 = SourceBounds.Y + SourceBounds.Height *3 / 4;
                DefaultPolygon.Vertices.Add(new PointF(x0, y0));
                DefaultPolygon.Vertices.Add(new PointF(x0, y1));
                DefaultPolygon.Vertices.Add(new PointF(x1, y1));
                DefaultPolygon.Vertices.Add(new PointF(x1, y0));
                ElementItem defItem = new ElementItem("Def");
                defItem.Polygon = DefaultPolygon;
                DefaultPolygonEditor = TransformToVCA(defItem);
            }

            /// <summary>
            /// Scale and offset come from one of three sources, in this order: the item's own
            /// Transformation; pixel scaling by the source size with no offset when the item is not
            /// normalized; otherwise the default, which maps -1..1 (y up) onto 0..32768 (y down).
            /// Each point becomes (v+T)*S*32768, rounded by adding 0.5 before truncation and
            /// clamped to 0..32768. For example (0,0) gives (16384,16384), (-1,1) gives (0,0), and
            /// (1,-1) gives 32768.5 clamped to (32768,32768).
            /// </summary>
            public Polygon TransformToVCA(ElementItem item)
            {
                float Sx = 0.5F;
                float Sy = -0.5F;
                float Tx = 1.0F;
                float Ty = -1.0F;
                if (item.Transformation != null)
                {
                    Sx = item.Transformation.Scale.X;
                    Sy = item.Transformation.Scale.Y;
                    Tx = item.Transformation.Translate.X;
                    Ty = item.Transformation.Translate.Y;
                }
                else if (!item.IsNormalized)
                {   
                    Sx = 1.0F / SourceBounds.Width;
                    Sy = 1.0F / SourceBounds.Height;
                    Tx = 0;
                    Ty = 0;
                }
                Sx *= 32768f;
                Sy *= 32768f;

                DecimalPolygon source = item.Polygon;
                Polygon target = new Polygon();
                foreach (PointF v in source.Vertices)
                {
                    float x = (v.X + Tx) * Sx + 0.5f;
                    float y = (v.Y + Ty) * Sy + 0.5f;
                    // Clamping keeps the later ushort cast inside 0..32768 for points that lie
                    // outside the source or outside -1..1.
                    if (x < 0) { x = 0; }
                    if (x > 32768f) { x = 32768f; }
                    if (y < 0) { y = 0; }
                    if (y > 32768f) { y = 32768f; }

                    target.Vertices.Add(new VertexUShort((ushort)x, (ushort)y));
                }
                return target;
            }

            /// <summary>
            /// Inverse of TransformToVCA, choosing scale and offset the same way: x = v/(S*32768) -
            /// T. With the default mapping, vertex 16384 gives 16384/16384 - 1 = 0. No half-unit
            /// correction is applied, and results are rounded to 6 decimals.
            /// </summary>
            public DecimalPolygon TransformFromVCA(Polygon polygon, ElementItem item)
            {
                float Sx = 0.5F;
                float Sy = -0.5F;
                float Tx = 1.0F;
                float Ty = -1.0F;
                if (item.Transformation != null)
                {
                    Sx = item.Transformation.Scale.X;
                    Sy = item.Transformation.Scale.Y;
                    Tx = item.Transformation.Translate.X;
                    Ty = item.Transformation.Translate.Y;
                }
                else if (!item.IsNormalized)
                {
                    Sx = 1.0F / SourceBounds.Width;
                    Sy = 1.0F / SourceBounds.Height;
                    Tx = 0;
                    Ty = 0;
                }
                Sx *= 32768f;
                Sy *= 32768f;

                DecimalPolygon target = new DecimalPolygon();
                foreach (VertexUShort v in polygon.Vertices)
                {
                    float x = v.X / Sx - Tx;
                    float y = v.Y / Sy - Ty;

                    target.Vertices.Add(new PointF((float)Math.Round(x, 6), (float)Math.Round(y, 6)));
                }

                return target;
            }
        }

        /// <summary>
        /// The module or rule currently shown in the editor, together with the limits used when
        /// building the polygon editor configuration.
        /// </summary>
        public class SelectedSettings
        {
            public Config Config = null;
            public DrawArea DrawArea = null;
            public bool RectangleMode = false;
            public int MaxNodes = 0;
            public ModuleRuleDescription ModuleRuleDescription = null;
            public ModuleRuleOptions ModuleRuleOptions = null;
            /// <summary>
            /// ModuleRuleOptions is not reset here, so it keeps its value across a Clear.
            /// </summary>
            public void Clear()
            {
                Config = null;
                DrawArea = null;
                RectangleMode = false;
                MaxNodes = 0;
                ModuleRuleDescription = null;
            }

            /// <summary>
            /// Returns the shape kind of the first element item that has one; transformation items
            /// have ObjectType None and are skipped.
            /// </summary>
            public ObjectTypeEn GetConfigElementType()
            {
                if (Config == null) { return ObjectTypeEn.None; }
                
                foreach(ElementItem item in Config.ElementItems)
                {
                    if (item.ObjectType != ObjectTypeEn.None)
                    {
                        return item.ObjectType;
                    }
                }

                return ObjectTypeEn.None;
            }
        }

        /// <summary>
        /// A module or rule type the device reports as supported, keyed in m_supported by its
        /// qualified name.
        /// </summary>
        public class ModuleRuleDescription
        {
            public string QName = "";
            public string Prefix { get { return QName.Split(':')[0]; } }
            public bool Fixed = false;
            /// <summary>
            /// Stays -1 when the device gives no maxInstances attribute.
            /// </summary>
            public int MaxInstances = -1;
            public List<ItemDescription> SimpleItemDescriptions = new List<ItemDescription>();
            public List<ItemDescription> ElementItemDescription = new List<ItemDescription>();

            public Messages Messages = new Messages();

            public ModuleRuleDescription(string qname) { QName = qname; }

            /// <summary>
            /// Simple item descriptions are searched before element item descriptions; returns null
            /// when neither has the name.
            /// </summary>
            public ItemDescription GetItemDescription(string name)
            {
                foreach (ItemDescription itemDesc in SimpleItemDescriptions)
                {
                    if (itemDesc.Name == name) { return itemDesc; }
                }
                foreach (ItemDescription itemDesc in ElementItemDescription)
                {
                    if (itemDesc.Name == name) { return itemDesc; }
                }

                return null;
            }
        }

        /// <summary>
        /// Holds the event topic used by InitSubscribeOnvifEvents when subscribing to events.
        /// </summary>
        public class Messages
        {   
            public string ParentTopic = "";
        }

        /// <summary>
        /// A parameter control created at run time: Key is its cid and ID its element id, both
        /// built in CreateSimpleItemControlXml.
        /// </summary>
        public class ControlItem
        {
            public SimpleItem SimpleItem = null;
            public string ID = "";
            public string Key = "";
            public IDynControl DynControl = null;
        }
        
        public class CompatibleVideoAnalyticsConfiguration
        {
            public string Token = "";
            public string Name = "";
            public CompatibleVideoAnalyticsConfiguration(string token)
            {
                Token = token;
            }
        }

        public enum ModifyRuleEn
        {
            ToDefault,
            Clear,
        }
        public enum ObjectTypeEn
        {
            None,
            Polyline,
            Polygon,
            MotionRegion,
        }

        /// <summary>
        /// Motion region limits parsed from a MotionRegionConfigOptions element.
        /// </summary>
        public class MotionRegionConfigOptions
        {
            public int MaxRegions = 0;
            public bool PolygonSupport = false;
            public RangeInt PolygonLimits;
        }

        /// <summary>
        /// Option entries grouped by parameter name; several entries may share a name when they
        /// belong to different module or rule types.
        /// </summary>
        public class ModuleRuleOptions
        {
            public Dictionary<string, List<ModuleRuleOptionsItem>> Items = new Dictionary<string, List<ModuleRuleOptionsItem>>();
            /// <summary>
            /// Appends rather than replaces, so parsing the same reply twice leaves duplicate
            /// entries in the list.
            /// </summary>
            public void Add(string name, ModuleRuleOptionsItem optionsItem)
            {
                List<ModuleRuleOptionsItem> list = null;
                if (!Items.TryGetValue(name, out list))
                {
                    list = new List<ModuleRuleOptionsItem>();
                    Items.Add(name, list);
                }
                list.Add(optionsItem);
            }
            /// <summary>
            /// An entry whose Type equals the requested type is returned at once. Otherwise the
            /// last entry with an empty Type serves as the fallback, and null is returned when
            /// neither exists. For example, entries with types "A" and "" asked for "B" return the
            /// untyped one.
            /// </summary>
            public ModuleRuleOptionsItem Get(string name, string type)
            {
                List<ModuleRuleOptionsItem> list = null;
                if (!Items.TryGetValue(name, out list)) { return null; }
                ModuleRuleOptionsItem optionsDefault = null;
                foreach (ModuleRuleOptionsItem optionsItem in list)
                {
                    if (optionsItem.Type == type) { return optionsItem; }
                    if (string.IsNullOrEmpty(optionsItem.Type)) { optionsDefault = optionsItem; }
                }                
                return optionsDefault;
            }
        }

        /// <summary>
        /// Option values for one parameter. ParseModuleRuleOptions fills whichever of these
        /// collections matches the first child element of the options node.
        /// </summary>
        public class ModuleRuleOptionsItem
        {
            public string Name = "";
            public string Type = "";
            public List<string> ListItems = new List<string>();
            public Dictionary<string, string> SingleItems = new Dictionary<string, string>();
            public Dictionary<string, RangeString> RangeItems = new Dictionary<string, RangeString>();
            public MotionRegionConfigOptions MotionRegionConfigOptions = null;
            /// <summary>
            /// Set from the maxOccurs attribute; a value that fails to parse becomes 0 because
            /// int.TryParse clears its out argument.
            /// </summary>
            public int MaxOccurs = 1;
        }

        /// <summary>
        /// Selects how OnValuesReceived handles the next reply; each loader sets it before sending
        /// its request.
        /// </summary>
        public enum LoadStage
        {
            Step1,
            AnalyticsSupportedModulesRules,
            CompatibleVideoAnalyticsConfigurations,
            Done,
        }

        /// <summary>
        /// Reset sets this back to Step1; OnValuesReceived has no case for Done, so replies
        /// arriving then are not parsed.
        /// </summary>
        protected LoadStage m_loadStage = LoadStage.Step1;
        /// <summary>
        /// When set, a successful save triggers Reset and a full reload in OnValuesSaved.
        /// </summary>
        protected bool m_reloadAfterSave = false;
        protected IDynControl Editor { get { return GetSlave("Editor"); } }
        /// <summary>
        /// Translates text in the "OnvifSettingsAnalytics" context.
        /// </summary>
        protected string tr(string text) { return Translator.Translate("OnvifSettingsAnalytics", text); }

        protected List<Profile> m_profiles = new List<Profile>();
        protected Dictionary<string, VideoAnalyticsConfiguration> m_videoAnalyticsConfigurationByToken = new Dictionary<string, VideoAnalyticsConfiguration>();
        /// <summary>
        /// Supported module or rule descriptions keyed by qualified name, filled from the
        /// supported-items reply.
        /// </summary>
        protected Dictionary<string, ModuleRuleDescription> m_supported = new Dictionary<string, ModuleRuleDescription>();
        /// <summary>
        /// XML namespace map of the supported-items reply, replaced for every device whose reply
        /// has content.
        /// </summary>
        protected Dictionary<string, string> m_supportedRulesNamespaces = new Dictionary<string, string>();
        /// <summary>
        /// Parsed options keyed by analytics configuration token.
        /// </summary>
        protected Dictionary<string, ModuleRuleOptions> m_Options = new Dictionary<string, ModuleRuleOptions>();
        /// <summary>
        /// Maps tree node ids to nodes whose Tag is the Config shown by that node.
        /// </summary>
        protected GTreeMap<Config, ModuleRuleDescription> m_treeMap = new GTreeMap<Config, ModuleRuleDescription>();
        protected SelectedSettings m_selectedSettings = new SelectedSettings();
        /// <summary>
        /// Controls created by CreateSimpleItemControlXml, in creation order; a control's index is
        /// its table row and key number.
        /// </summary>
        protected List<ControlItem> m_dynCreatedControls = new List<ControlItem>();
        /// <summary>
        /// Blocks IndexControlIndexChanged until InitModuleRuleIndexControl has filled the
        /// configuration selector, so filling the list does not start a load.
        /// </summary>
        protected bool m_indexControlLocked = true;

        protected List<string> m_compatibleVideoAnalyticsConfigurationsToLoad = new List<string>();
        /// <summary>
        /// Error texts collected from failed requests; a set, so repeated texts are shown once.
        /// </summary>
        private HashSet<string> m_errorMessage = new HashSet<string>();

        protected IntPairObject m_vcaEditorSelectionChanged = new IntPairObject();

        public OnvifSettingsAnalytics(OnvifBaseControl parent) : base(parent)
        {
        }

        /// <summary>
        /// Starts the load chain. The editor is loaded first. The page stops with a message when
        /// Analytics is unsupported or no media service version can be set; SendEventValueReceived
        /// is raised in those two cases. Only the first device is queried.
        /// </summary>
        public override void LoadValues()
        {
            base.LoadValues();
            m_init = true;

            IDynControl iDynControl = GetSlave("Editor");
            iDynControl.LoadValues();

            // The message is shown in the group when the selected devices lack the Analytics
            // service.
            if (!ServiceAvailable(ServiceEn.Analytics))
            {
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInGroup(tr("Selected devices do not support service 'Analytics'."));
                return;
            }
            string errorMessage = "";
            if (!SetServiceVersionMedia(ref errorMessage))
            {
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInAllGroups(errorMessage); return;
            }
            
            // With no devices the method returns without sending any request.
            if (Devices.Count() == 0) { return; }
            IDevice device = Devices.First();
            
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            // Media asks for profiles plainly; Media2 adds Type=All so the reply includes all
            // configuration kinds, analytics among them. Any other version leaves the request list
            // empty.
            switch (m_serviceVersionMedia)
            {
                case ServiceEn.Media:
                    requests.Add(new DeviceValueRequest("onvif:/Media/GetProfiles"));
                    break;
                case ServiceEn.Media2:
                    requests.Add(new DeviceValueRequest("onvif:/Media2/GetProfiles", new OnvifDevice.OnvifOperationAttachment("Type", "All")));
                    break;
            }
            

            Dictionary<IDevice, List<DeviceValueRequest>> context = new Dictionary<IDevice, List<DeviceValueRequest>>();
            context.Add(device, requests);

            // The reply arrives in OnValuesReceived with m_loadStage still at Step1.
            m_onvifBaseControl.LoadValues(context);
        }
        /// <summary>
        /// Sets the stage before sending, so the reply is routed to the supported-items case of
        /// OnValuesReceived. Each request is added only if the matching capability is enabled for
        /// the devices; in configuration mode the list stays empty.
        /// </summary>
        private void LoadSupportedModulesRulesAndOptions(string configurationToken)
        {
            m_loadStage = LoadStage.AnalyticsSupportedModulesRules;
            Dictionary<IDevice, List<DeviceValueRequest>> context = new Dictionary<IDevice, List<DeviceValueRequest>>();

            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            context.Add(m_onvifBaseControl.Devices.First(), requests);

            if (m_onvifBaseControl.Mode == ControlMode.Modules)
            {
                if (OnvifServiceCapabilities.Enabled("Analytics.AnalyticsModuleSupport", m_onvifBaseControl.Devices))
                {
                    requests.Add(new DeviceValueRequest("onvif:/Analytics/GetSupportedAnalyticsModules", new OnvifDevice.OnvifOperationAttachment("ConfigurationToken", configurationToken)));
                }
                if (OnvifServiceCapabilities.Enabled("Analytics.AnalyticsModuleOptionsSupported", m_onvifBaseControl.Devices))
                {
                    requests.Add(new DeviceValueRequest("onvif:/Analytics/GetAnalyticsModuleOptions", new OnvifDevice.OnvifOperationAttachment("ConfigurationToken", configurationToken)));
                }
            }
            else if (m_onvifBaseControl.Mode == ControlMode.Rules)
            {
                if (OnvifServiceCapabilities.Enabled("Analytics.RuleSupport", m_onvifBaseControl.Devices))
                {
                    requests.Add(new DeviceValueRequest("onvif:/Analytics/GetSupportedRules", new OnvifDevice.OnvifOperationAttachment("ConfigurationToken", configurationToken)));
                }
                if (OnvifServiceCapabilities.Enabled("Analytics.RuleOptionsSupported", m_onvifBaseControl.Devices))
                {
                    requests.Add(new DeviceValueRequest("onvif:/Analytics/GetRuleOptions", new OnvifDevice.OnvifOperationAttachment("ConfigurationToken", configurationToken)));
                }
            }
            m_onvifBaseControl.LoadValues(context);
        }

        /// <summary>
        /// Queues only profiles that have no compatible configurations yet, then starts the first
        /// request. With an empty queue the controls are set up at once.
        /// </summary>
        private void LoadCompatibleVideoAnalyticsConfigurations()
        {
            m_compatibleVideoAnalyticsConfigurationsToLoad.Clear();
            foreach (Profile profile in m_profiles)
            {
                if (profile.CompatibleVideoAnalyticsConfigurations.Count == 0)
                {
                    m_compatibleVideoAnalyticsConfigurationsToLoad.Add(profile.Token);
                }
            }
            LoadNextCompatibleVideoAnalyticsConfigurations();
        }

        /// <summary>
        /// Requests the first queued token and returns; OnValuesReceived removes that token after
        /// parsing and calls this again, until the queue is empty.
        /// </summary>
        private void LoadNextCompatibleVideoAnalyticsConfigurations()
        {
            foreach (string s in m_compatibleVideoAnalyticsConfigurationsToLoad)
            {
                LoadCompatibleVideoAnalyticsConfigurations(s);
                return;
            }
            InitVideoAnalyticsConfigurationControls();
        }

        /// <summary>
        /// Fetches analytics configurations for one profile, using
        /// GetCompatibleVideoAnalyticsConfigurations on Media and GetAnalyticsConfigurations on
        /// Media2.
        /// </summary>
        private void LoadCompatibleVideoAnalyticsConfigurations(string profileToken)
        {
            m_loadStage = LoadStage.CompatibleVideoAnalyticsConfigurations;
            Dictionary<IDevice, List<DeviceValueRequest>> context = new Dictionary<IDevice, List<DeviceValueRequest>>();

            List<DeviceValueRequest> requests = new List<DeviceValueRequest>()
            { new DeviceValueRequest(
                m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleVideoAnalyticsConfigurations" : "onvif:/Media2/GetAnalyticsConfigurations",
                new OnvifDevice.OnvifOperationAttachment("ProfileToken", profileToken))
            };
            context.Add(m_onvifBaseControl.Devices.First(), requests);

            m_onvifBaseControl.LoadValues(context);
        }

        /// <summary>
        /// Clears everything gathered by a load and relocks the selector, so the next LoadValues
        /// starts again from Step1.
        /// </summary>
        public override void Reset()
        {
            m_loadStage = LoadStage.Step1;
            m_indexControlLocked = true;

            ResetErrorMessageInAllGroups();
            m_profiles.Clear();
            m_videoAnalyticsConfigurationByToken.Clear();
            m_supported.Clear();
            m_supportedRulesNamespaces.Clear();
            m_selectedSettings.Clear();
            m_errorMessage.Clear();

            m_compatibleVideoAnalyticsConfigurationsToLoad.Clear();
            m_treeMap.Clear();
            m_reloadAfterSave = false;
        }

        /// <summary>
        /// The handler is always removed first and re-added only when unfreezing. This way it is
        /// never attached twice, and editor changes made while frozen do not mark the page as
        /// changed.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            DynSnapshotViewControl c = Editor.Control as DynSnapshotViewControl;
            // Nothing is wired when the editor is not a DynSnapshotViewControl.
            if (c == null) { return; }
            c.configurationChanged -= new ConfigChanged(OnPolygonEditorChanged);
            if (!on) { c.configurationChanged += new ConfigChanged(OnPolygonEditorChanged); }
        }

        /// <summary>
        /// Builds m_profiles from each device's GetProfiles reply, under the path chosen by
        /// MediaVersionString. A profile object is created or reused when its Name child is
        /// reached, so configuration children are parsed into the profile found at that point.
        /// </summary>
        private void ParseReceivedValuesMediaProfiles()
        {
            foreach (Device device in Devices)
            {
                XmlNode xmlNodeResult = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles", false, true);
                if (xmlNodeResult == null) { continue; }

                foreach (XmlNode node in xmlNodeResult.ChildNodes)
                {
                    if (node.LocalName != "Profiles") { continue; }
                    Profile profile = null;
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.LocalName == "Name")
                        {
                            string name = childNode.InnerText;                            
                            string token = OnvifTools.GetAttribute(node, "token");

                            // A token already present reuses that profile instead of adding a
                            // second one.
                            foreach (Profile p in m_profiles)
                            {
                                if (p.Token == token)
                                {
                                    profile = p; break;
                                }
                            }
                            if (profile == null)
                            { 
                                profile = new Profile(name, token);
                                m_profiles.Add(profile);
                            }
                        }
                        else if (childNode.LocalName == "VideoSourceConfiguration")
                        {
                            ParseReceivedValuesMediaProfilesVideoSource(childNode, profile);
                        }
                        else if (childNode.LocalName == "VideoAnalyticsConfiguration")
                        {   
                            ParseReceivedValuesMediaProfilesAnalytics(childNode, profile);
                        }
                        else if (childNode.LocalName == "Configurations")
                        {
                            // Media2
                            ParseReceivedValuesMediaProfilesVideoSource(OnvifTools.GetNode(childNode.ChildNodes, "VideoSource"), profile);
                            // Media2 nests the video source and analytics configurations inside
                            // Configurations instead of giving them their own child elements.
                            ParseReceivedValuesMediaProfilesAnalytics(OnvifTools.GetNode(childNode.ChildNodes, "Analytics"), profile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the profile's bounds; a missing Bounds element leaves them unchanged.
        /// </summary>
        private void ParseReceivedValuesMediaProfilesVideoSource(XmlNode xmlNodeVideoSource, Profile profile)
        {
            if (xmlNodeVideoSource == null) { return; }
            XmlNode boundsNode = OnvifTools.GetNode(xmlNodeVideoSource.ChildNodes, "Bounds");
            if (boundsNode != null)
            {
                profile.VideoSourceBounds.Width = GuardedConvert.ToInt32(OnvifTools.GetAttribute(boundsNode, "width"));
                profile.VideoSourceBounds.Height = GuardedConvert.ToInt32(OnvifTools.GetAttribute(boundsNode, "height"));
                profile.VideoSourceBounds.X = GuardedConvert.ToInt32(OnvifTools.GetAttribute(boundsNode, "x"));
                profile.VideoSourceBounds.Y = GuardedConvert.ToInt32(OnvifTools.GetAttribute(boundsNode, "y"));
            }
        }
        /// <summary>
        /// A configuration token seen before only links this profile to the cached object and skips
        /// parsing. A missing token drops the configuration. Each module or rule element is rebuilt
        /// from its OuterXml into its own node for the Config.
        /// </summary>
        private void ParseReceivedValuesMediaProfilesAnalytics(XmlNode xmlNodeAnalytics, Profile profile)
        {
            if (xmlNodeAnalytics == null || profile == null) { return; }

            string token = OnvifTools.GetAttribute(xmlNodeAnalytics, "token");
            if (string.IsNullOrEmpty(token)) { return; }
            VideoAnalyticsConfiguration analyticsConfiguration = null;
            if (m_videoAnalyticsConfigurationByToken.TryGetValue(token, out analyticsConfiguration))
            {
                profile.VideoAnalyticsConfiguration = analyticsConfiguration;
                return;
            }
            profile.VideoAnalyticsConfiguration = new VideoAnalyticsConfiguration(token);
            m_videoAnalyticsConfigurationByToken.Add(token, profile.VideoAnalyticsConfiguration);
            foreach (XmlNode childNode in xmlNodeAnalytics.ChildNodes)
            {
                if (childNode.LocalName == "Name")
                {
                    profile.VideoAnalyticsConfiguration.Name = childNode.InnerText;
                }
                else if (childNode.LocalName == "AnalyticsEngineConfiguration")
                {
                    foreach (XmlNode child in childNode.ChildNodes)
                    {
                        if (child.LocalName == "AnalyticsModule")
                        {
                            Config config = new Config(OnvifTools.CreateNode(child.OuterXml));
                            profile.VideoAnalyticsConfiguration.AnalyticsModules.Add(config);
                        }
                    }
                }
                else if (childNode.LocalName == "RuleEngineConfiguration")
                {
                    foreach (XmlNode child in childNode.ChildNodes)
                    {
                        if (child.LocalName == "Rule")
                        {
                            Config config = new Config(OnvifTools.CreateNode(child.OuterXml));
                            profile.VideoAnalyticsConfiguration.Rules.Add(config);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills m_supported from the reply for the current mode. Only element children of the
        /// reply's first child are parsed, and replies without children are skipped.
        /// </summary>
        private void ParseReceivedValuesAnalyticsSupported(string mode)
        {
            string operationName = (mode == ControlMode.Rules) ? "Analytics/GetSupportedRules" : "Analytics/GetSupportedAnalyticsModules";

            foreach (Device device in Devices)
            {
                XmlNode supportedRulesNode = device.OnvifDeviceClass.GetServiceOperationNode(operationName, false, true);
                if (supportedRulesNode == null) { continue; }
                if (supportedRulesNode.FirstChild == null) { continue; }
                
                // The map comes from the reply's grandparent node, where namespace declarations
                // for type prefixes are found.
                m_supportedRulesNamespaces = OnvifTools.GetNodeNamespaces(supportedRulesNode.ParentNode.ParentNode);
                
                foreach (XmlNode node in supportedRulesNode.FirstChild.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element) { continue; }
                    
                    ParseReceivedValuesAnalyticsSupportedItems(m_supported, node);
                }
            }
        }
        /// <summary>
        /// Options are stored under the configuration token and created on first use; a later call
        /// for the same token adds to the existing lists.
        /// </summary>
        private void ParseReceivedOptions(string configurationToken, string mode)
        {
            ModuleRuleOptions options = null;
            if (!m_Options.TryGetValue(configurationToken, out options))
            {
                options = new ModuleRuleOptions();
                m_Options.Add(configurationToken, options);
            }

            foreach (Device device in Devices)
            {
                XmlNode ruleOptionsNode = device.OnvifDeviceClass.GetServiceOperationNode(mode == ControlMode.Rules ? "Analytics/GetRuleOptions" : "Analytics/GetAnalyticsModuleOptions", false, true);
                if (ruleOptionsNode != null)
                {
                    ParseModuleRuleOptions(OptionsTypeEn.Modules, options, ruleOptionsNode.ChildNodes);
                }
            }
        }
        /// <summary>
        /// Handles each node whose name contains "Options" and which has children. The entry is
        /// registered under its Name before its content is read, so it stays registered even when
        /// the content turns out empty. The kind of content is chosen by the first child's local
        /// name, and unknown kinds leave the entry with only name, type and maxOccurs.
        /// </summary>
        private void ParseModuleRuleOptions(OptionsTypeEn optionsType, ModuleRuleOptions options, XmlNodeList nodes)
        {
            if (nodes == null) { return; }

            foreach (XmlNode node in nodes)
            {
                if (!node.LocalName.Contains("Options") || node.ChildNodes.Count == 0) { continue; }

                ModuleRuleOptionsItem optionsItem = new ModuleRuleOptionsItem();

                foreach (XmlAttribute xmlAttribute in node.Attributes)
                {
                    string name = xmlAttribute.Name;
                    switch (name)
                    {
                        case "Name": optionsItem.Name = xmlAttribute.Value; break;
                        // Modules carry the type in AnalyticsModule and rules in RuleType; both
                        // feed the Type that ModuleRuleOptions.Get matches against.
                        case "AnalyticsModule": optionsItem.Type = xmlAttribute.Value; break;
                        case "RuleType": optionsItem.Type = xmlAttribute.Value; break;
                        case "maxOccurs": int.TryParse(xmlAttribute.Value, out optionsItem.MaxOccurs); break;
                    }
                }

                options.Add(optionsItem.Name, optionsItem);

                XmlNode firstChildItem = node.ChildNodes[0];
                string childName = firstChildItem.LocalName;
                XmlNode childItemNode = null;

                switch (childName)
                {
                    case "StringElementList":
                        childItemNode = OnvifTools.GetNode(node.ChildNodes, childName);
                        // Inside the switch, continue moves on to the next options node.
                        if (childItemNode == null) { continue; }
                        foreach (XmlNode childItem in childItemNode.ChildNodes)
                        {
                            optionsItem.ListItems.Add(childItem.InnerText);
                        }
                        break;
                    case "StringList":
                    case "IntList":
                    case "FloatList":
                        ParseValueList(optionsItem, OnvifTools.GetNode(node.ChildNodes, childName));
                        break;
                    case "StringItems":
                        ParseValueItems(optionsItem, OnvifTools.GetNode(node.ChildNodes, "StringItems"));
                        break;
                    case "FloatRange":
                    case "IntRange":
                    case "DurationRange":
                        // Single ranges are stored under the fixed key "Range", which
                        // CreateAttributes looks up.
                        optionsItem.RangeItems.Add("Range", OnvifTools.ParseMinMaxStr(firstChildItem));
                        break;
                    case "IntRectRectangleRange":
                        childItemNode = OnvifTools.GetNode(node.ChildNodes, childName);
                        if (childItemNode == null) { continue; }
                        optionsItem.RangeItems.Add("X", OnvifTools.ParseMinMaxStr(childItemNode.ChildNodes, "X"));
                        optionsItem.RangeItems.Add("Y", OnvifTools.ParseMinMaxStr(childItemNode.ChildNodes, "Y"));
                        optionsItem.RangeItems.Add("Width", OnvifTools.ParseMinMaxStr(childItemNode.ChildNodes, "Width"));
                        optionsItem.RangeItems.Add("Height", OnvifTools.ParseMinMaxStr(childItemNode.ChildNodes, "Height"));
                        break;
                    case "MotionRegionConfigOptions":
                        optionsItem.MotionRegionConfigOptions = new MotionRegionConfigOptions();
                        childItemNode = OnvifTools.GetNode(node.ChildNodes, childName);
                        if (childItemNode == null) { continue; }
                        foreach (XmlNode child in childItemNode.ChildNodes)
                        {
                            switch (child.LocalName)
                            {
                                case "MaxRegions":
                                    optionsItem.MotionRegionConfigOptions.MaxRegions = GuardedConvert.ToInt32(child.InnerText);
                                    break;
                                case "PolygonSupport":
                                    optionsItem.MotionRegionConfigOptions.PolygonSupport = GuardedConvert.ToBoolean(child.InnerText);
                                    break;
                                case "PolygonLimits":
                                    optionsItem.MotionRegionConfigOptions.PolygonLimits = OnvifTools.ParseMinMaxInt(child.ChildNodes, null);
                                    break;
                            }
                        }
                        break;
                    case "PolygonOptions":
                        // RectangleOnly is kept as raw text, and VertexLimits as a range under
                        // that key.
                        childItemNode = OnvifTools.GetNode(node.ChildNodes, childName + "/RectangleOnly");
                        if (childItemNode != null)
                        {
                            optionsItem.SingleItems.Add("RectangleOnly", childItemNode.InnerText);
                        }
                        childItemNode = OnvifTools.GetNode(node.ChildNodes, childName + "/VertexLimits");
                        if (childItemNode == null) { continue; }
                        optionsItem.RangeItems.Add("VertexLimits", OnvifTools.ParseMinMaxStr(childItemNode));
                        break;
                    case "FaceRecognition":
                        // Face recognition lists are read from the nested StringList child.
                        ParseValueList(optionsItem, OnvifTools.GetNode(node.ChildNodes, childName + "/StringList"));
                        break;
                }
            }
        }
        /// <summary>
        /// Splits on single spaces: "a b" gives two items, and an empty text gives one empty item,
        /// because Split always returns at least one element.
        /// </summary>
        private void ParseValueList(ModuleRuleOptionsItem optionsItem, XmlNode node)
        {
            if (node == null) { return; }
            string[] values = node.InnerText.Split(" ".ToCharArray());
            if (values == null || values.Length == 0) { return; }
            foreach (string s in values)
            {
                optionsItem.ListItems.Add(s);
            }
        }
        /// <summary>
        /// Only Item children are taken; other children are ignored.
        /// </summary>
        private void ParseValueItems(ModuleRuleOptionsItem optionsItem, XmlNode node)
        {
            if (node == null) { return; }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == "Item")
                {
                    optionsItem.ListItems.Add(child.InnerText); 
                }
            }
        }
        /// <summary>
        /// Reads one supported module or rule. A missing Name drops it, and only the first
        /// description for a name is stored in items. Its parameters come from the Parameters
        /// child, and its event topic from Messages/ParentTopic.
        /// </summary>
        private void ParseReceivedValuesAnalyticsSupportedItems(Dictionary<string, ModuleRuleDescription> items, XmlNode xmlNode)
        {
            if (xmlNode == null) { return; }
            
            string name = OnvifTools.GetAttribute(xmlNode, "Name");
            if (string.IsNullOrEmpty(name)) { return; }
            
            ModuleRuleDescription analyticsModuleRule = new ModuleRuleDescription(name);
            if (!items.ContainsKey(name)) { items.Add(name, analyticsModuleRule); }
            analyticsModuleRule.Fixed = GuardedConvert.ToBoolean(OnvifTools.GetAttribute(xmlNode, "fixed"));
            string s = "";
            s = OnvifTools.GetAttribute(xmlNode, "maxInstances");
            // MaxInstances keeps -1 when the attribute is missing or empty.
            if (!string.IsNullOrEmpty(s)) { analyticsModuleRule.MaxInstances = GuardedConvert.ToInt32(s); }
            
            XmlNode parameters = OnvifTools.GetNode(xmlNode.ChildNodes, "Parameters");
            if (parameters == null) { return; }

            foreach (XmlNode node in parameters.ChildNodes)
            {
                string typeString = OnvifTools.GetAttribute(node, "Type");
                ItemDescription itemDesc = null;
                switch (node.LocalName)
                {
                    case "SimpleItemDescription":
                        itemDesc = new ItemDescription(OnvifTools.GetAttribute(node, "Name"), typeString, false);
                        analyticsModuleRule.SimpleItemDescriptions.Add(itemDesc);
                        break;
                    case "ElementItemDescription":
                        itemDesc = new ItemDescription(OnvifTools.GetAttribute(node, "Name"), typeString, true);
                        analyticsModuleRule.ElementItemDescription.Add(itemDesc);
                        break;
                }
            }
            XmlNode topicNode = OnvifTools.GetNode(xmlNode.ChildNodes, "Messages/ParentTopic");
            if (topicNode != null)
            {
                analyticsModuleRule.Messages.ParentTopic = topicNode.InnerText;
            }
        }

        /// <summary>
        /// Appends parsed parameters to config, so calling it twice on one Config duplicates items.
        /// Config.Xml must be set. Element items whose first child is of an unknown kind are
        /// dropped.
        /// </summary>
        protected void ParseConfigurationParameters(Config config)
        {
            if (config == null) { return; }
            XmlNode configurationParameters = OnvifTools.GetNode(config.Xml.ChildNodes, "Parameters");
            if (configurationParameters == null) { return; }
            foreach (XmlNode node in configurationParameters.ChildNodes)
            {
                if (node.LocalName == "SimpleItem")
                {
                    SimpleItem simpleItem = new SimpleItem(OnvifTools.GetAttribute(node, "Name"), OnvifTools.GetAttribute(node, "Value"));
                    config.SimpleItems.Add(simpleItem);
                }
                else if (node.LocalName == "ElementItem" && node.FirstChild != null)
                {
                    ElementItem elementItem = CreateElement(OnvifTools.GetAttribute(node, "Name"), node.FirstChild);
                    if (elementItem != null) { config.ElementItems.Add(elementItem); }
                }
            }
        }

        /// <summary>
        /// Returns null for element kinds other than those listed. Plain Polygon and Polyline check
        /// their scale, while the wrapped forms and motion regions keep IsNormalized false and are
        /// therefore read as pixel coordinates unless a transformation is present. A wrapper
        /// without its inner shape leaves Polygon null.
        /// </summary>
        protected ElementItem CreateElement(string name, XmlNode xmlNodeElementChild)
        {
            ElementItem cfgElementItem = new ElementItem(name);
            cfgElementItem.Type = xmlNodeElementChild.LocalName;
            switch (xmlNodeElementChild.LocalName)
            {
                // A transformation item keeps ObjectType None, so GetConfigElementType skips it.
                case "Transformation":
                    cfgElementItem.Transformation = ParseTransformationNode(xmlNodeElementChild);
                    break;
                case "Polygon":
                    cfgElementItem.ObjectType = ObjectTypeEn.Polygon;
                    cfgElementItem.Polygon = ParsePoints(xmlNodeElementChild);
                    cfgElementItem.CheckNormalized();
                    break;
                case "PolygonConfiguration":
                    cfgElementItem.ObjectType = ObjectTypeEn.Polygon;
                    XmlNode polygon = OnvifTools.GetNode(xmlNodeElementChild.ChildNodes, "Polygon");
                    if (polygon != null)
                    {
                        cfgElementItem.Polygon = ParsePoints(polygon);
                    }
                    break;
                case "Polyline":
                case "PolyLine":
                    cfgElementItem.ObjectType = ObjectTypeEn.Polyline;
                    cfgElementItem.Polygon = ParsePoints(xmlNodeElementChild);
                    cfgElementItem.CheckNormalized();
                    break;
                case "PolylineArrayConfiguration":
                    cfgElementItem.ObjectType = ObjectTypeEn.Polyline;
                    // Only the first polyline in the array is taken.
                    XmlNode polyline = OnvifTools.GetNode(xmlNodeElementChild.ChildNodes, "PolylineArray/Polyline");
                    if (polyline != null)
                    {
                        cfgElementItem.Polygon = ParsePoints(polyline);
                    }
                    break;
                case "MotionRegionConfig":
                    cfgElementItem.ObjectType = ObjectTypeEn.MotionRegion;
                    cfgElementItem.Attributes = new Dictionary<string, string>();
                    foreach (XmlAttribute xmlAttribute in xmlNodeElementChild.Attributes)
                    {
                        // Prefixed attributes such as namespace declarations are skipped; the rest
                        // are stored by local name.
                        if (!xmlAttribute.Name.Contains(":")) { cfgElementItem.Attributes.Add(xmlAttribute.LocalName, xmlAttribute.Value); }
                    }
                    XmlNode polygon2 = OnvifTools.GetNode(xmlNodeElementChild.ChildNodes, "Polygon");
                    if (polygon2 != null)
                    {
                        cfgElementItem.Polygon = ParsePoints(polygon2);
                        cfgElementItem.IsNormalized = false;
                    }
                    break;
                default:
                    return null;
            }
            return cfgElementItem;
        }

        /// <summary>
        /// Missing Translate or Scale children keep the identity values of Transform; a null node
        /// returns the identity transform.
        /// </summary>
        private Transform ParseTransformationNode(XmlNode node)
        {
            Transform res = new Transform();
            if (node == null) { return res; }

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.LocalName)
                {
                    case "Translate":
                        res.Translate = new PointF(GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "x")),
                                                GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "y")));
                        break;
                    case "Scale":
                        res.Scale = new PointF(GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "x")),
                                                GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "y")));
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Only Point children count; a null node gives an empty polygon.
        /// </summary>
        private DecimalPolygon ParsePoints(XmlNode node)
        {
            DecimalPolygon res = new DecimalPolygon();
            if (node == null) { return res; }

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == "Point")
                {
                    res.Vertices.Add(new PointF(GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "x")),
                                                GuardedConvert.ToFloat(OnvifTools.GetAttribute(child, "y"))));
                }
            }

            return res;
        }

        /// <summary>
        /// Adds each configuration with a token from the reply to the profile, keyed by token so
        /// the first occurrence wins. Does nothing when the profile token is unknown.
        /// </summary>
        private void ParseCompatibleVideoAnalyticsConfigurations(string profileToken)
        {
            Profile profile = GetProfile(profileToken);
            if (profile == null) { return; }

            foreach (Device device in Devices)
            {
                XmlNode compatibleVideoAnalyticsNode = null;
                switch (m_serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        compatibleVideoAnalyticsNode = device.OnvifDeviceClass.GetServiceOperationNode("Media/GetCompatibleVideoAnalyticsConfigurations", false, true);
                        break;
                    case ServiceEn.Media2:
                        compatibleVideoAnalyticsNode = device.OnvifDeviceClass.GetServiceOperationNode("Media2/GetAnalyticsConfigurations", false, true);
                        break;
                }

                if (compatibleVideoAnalyticsNode != null)
                {
                    foreach (XmlNode node in compatibleVideoAnalyticsNode.ChildNodes)
                    {
                        if (node.LocalName != "Configurations") { continue; }
                        string token = OnvifTools.GetAttribute(node, "token");
                        if (string.IsNullOrEmpty(token)) { continue; }
                        CompatibleVideoAnalyticsConfiguration config = new CompatibleVideoAnalyticsConfiguration(token);
                        XmlNode nameNode = OnvifTools.GetNode(node.ChildNodes, "Name");
                        if (nameNode != null) { config.Name = nameNode.InnerText; }
                        if (!profile.CompatibleVideoAnalyticsConfigurations.ContainsKey(token)) { profile.CompatibleVideoAnalyticsConfigurations.Add(token, config); }
                    }
                }
            }
        }
        /// <summary>
        /// Called when the compatible-configuration queue is empty; the base implementation does
        /// nothing.
        /// </summary>
        protected virtual void InitVideoAnalyticsConfigurationControls()
        {
        }

        /// <summary>
        /// Fills the configuration selector with name-to-token pairs and unlocks it. It then loads
        /// supported items for the first configuration the dictionary enumerates. With no
        /// configurations nothing more is requested.
        /// </summary>
        private void InitModuleRuleIndexControl()
        {
            ValueMapCreator valueMap = new ValueMapCreator();
            foreach (KeyValuePair<string, VideoAnalyticsConfiguration> item in m_videoAnalyticsConfigurationByToken)
            {
                valueMap.Add(item.Value.Name, item.Value.Token);
            }

            IDynControl iDynControl = GetSlave(CIDs.VAConfiguration);
            iDynControl.SetAttribute("valuemap", valueMap.Create(1));

            m_indexControlLocked = false;
            if (m_videoAnalyticsConfigurationByToken.Count > 0)
            {
                LoadSupportedModulesRulesAndOptions(m_videoAnalyticsConfigurationByToken.First().Value.Token);
            }
        }

        protected Profile GetProfile(string token)
        {
            foreach (Profile p in m_profiles)
            {
                if (p.Token == token) { return p; }
            }
            return null;
        }
        /// <summary>
        /// Returns the first profile whose analytics configuration has the token, or null.
        /// </summary>
        protected Profile GetProfileByAnalyticsConfigurationToken(string VideoAnalyticsConfigurationToken)
        {
            foreach(Profile p in m_profiles)
            {
                if (p.VideoAnalyticsConfiguration != null && p.VideoAnalyticsConfiguration != null && 
                    p.VideoAnalyticsConfiguration.Token == VideoAnalyticsConfigurationToken)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// The selector's value is a configuration token; an unknown or empty value gives null.
        /// </summary>
        protected VideoAnalyticsConfiguration GetSelectedVideoAnalyticsConfiguration()
        {   
            IDynControl iDynControl = GetSlave(CIDs.VAConfiguration);
            VideoAnalyticsConfiguration result;            
            if (m_videoAnalyticsConfigurationByToken.TryGetValue(iDynControl.ValueString, out result)) { return result; }
            return null;
        }
        /// <summary>
        /// Returns the first rule with the given name, or null when there is none or no
        /// configuration is given.
        /// </summary>
        protected Config GetRuleConfig(VideoAnalyticsConfiguration videoAnalyticsConfiguration, string name)
        {
            if (videoAnalyticsConfiguration != null)
            {
                foreach (Config cfg in videoAnalyticsConfiguration.Rules)
                {
                    if (cfg.Name == name) { return cfg; }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the selected node id from the Modules or Rules tree, depending on mode; in
        /// configuration mode, or with nothing selected, the result is null.
        /// </summary>
        protected CNode GetSelectedTreeNode()
        {
            Object tn = null;
            switch (m_onvifBaseControl.Mode)
            {
                case ControlMode.Modules:
                    tn = GetSlave(CIDs.Modules).Get("SelectedNodeID");
                    break;
                case ControlMode.Rules:
                    tn = GetSlave(CIDs.Rules).Get("SelectedNodeID");
                    break;
            }
            if (tn == null) { return null; }
            return m_treeMap.GetNode(tn.ToString());
        }

        protected Config GetSelectedConfig()
        {
            CNode cnode = GetSelectedTreeNode();            
            return ((cnode == null) ? null : (cnode.Tag as Config));
        }
        protected string GetSelectedRuleName()
        {
            Config cfg = GetSelectedConfig();
            if (cfg == null) { return null; }            
            return cfg.Name;
        }
        /// <summary>
        /// Returns an empty description rather than null when nothing is selected or the type is
        /// unsupported, so callers can read its lists directly.
        /// </summary>
        protected ModuleRuleDescription GetCurrentDescription()
        {
            Config config = GetSelectedConfig();
            string ruleType = ((config == null) ? "" : config.Type);
            ModuleRuleDescription description;
            if (string.IsNullOrEmpty(ruleType) || !m_supported.TryGetValue(ruleType, out description)) { return new ModuleRuleDescription(""); }
            return description;
        }

        /// <summary>
        /// Builds control attributes and picks a control kind for a parameter.
        /// m_selectedSettings.ModuleRuleOptions must be set. A list of allowed values becomes a
        /// valuemap and then a combobox, unless the type asks for a setbox. A "Range" option sets
        /// minval and maxval. Where the range spans at most 1, increment is a tenth of it: Min
        /// "0.5" and Max "1.0" give increment "0.05" and one decimal place.
        /// </summary>
        protected Dictionary<string, string> CreateAttributes(ItemDescription itemDesc, string type, out string control)
        {
            ModuleRuleOptionsItem itemOptions = m_selectedSettings.ModuleRuleOptions.Get(itemDesc.Name, type);
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            int decimalPlaces = -1;
            if (itemOptions != null)
            {
                if (itemOptions.ListItems.Count > 0)
                {
                    ValueMapCreator valueMapCreator = new ValueMapCreator();
                    foreach (string item in itemOptions.ListItems)
                    {
                        valueMapCreator.Add(item);
                    }
                    attributes.Add("valuemap", valueMapCreator.Create(1));
                }
                else
                {
                    RangeString range;
                    if (itemOptions.RangeItems.Count > 0 && itemOptions.RangeItems.TryGetValue("Range", out range))
                    {
                        if (range.Min.Length > 0)
                        {
                            attributes.Add("minval", range.Min);
                            int index = range.Min.IndexOf(".");
                            if (index != -1)
                            {
                                // decimalPlaces counts the digits after the first '.' of Min, e.g.
                                // "0.25" gives 2; a float control uses it instead of 9.
                                decimalPlaces = range.Min.Substring(index + 1).Length;
                            }
                        }
                        if (range.Max.Length > 0) 
                        { 
                            attributes.Add("maxval", range.Max);
                            int index = range.Min.IndexOf(".");
                            if (index != -1)
                            {
                                decimalPlaces = range.Min.Substring(index + 1).Length;
                            }
                        }
                        decimal maxDecimal;
                        decimal minDecimal;
                        if (Decimal.TryParse(range.Max, out maxDecimal) && Decimal.TryParse(range.Min, out minDecimal) && Math.Abs(maxDecimal - minDecimal) <= 1)
                        {
                            decimal increment = Math.Abs(maxDecimal - minDecimal) / 10.0M;
                            attributes.Add("increment", increment.ToString("N2", CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            
            control = "textbox";
            if (itemDesc.Type != null)
            {
                // The type is taken after its last ':', so "xs:int" and "int" are handled alike;
                // unknown types keep a textbox.
                switch (itemDesc.Type.Split(':').Last())
                {
                    case "int":
                        control = "spinbox";
                        // An int control always gets the full int range, replacing any range from
                        // the options.
                        attributes["minval"] = int.MinValue.ToString();
                        attributes["maxval"] = int.MaxValue.ToString();
                        break;
                    case "float":
                        control = "spinbox";
                        attributes["decimalplaces"] = "9";
                        if (decimalPlaces != -1)
                        { 
                            attributes["decimalplaces"]  = $"{decimalPlaces}";
                        }
                        break;
                    case "duration":
                        control = "textbox";
                        attributes["unit"] = "ISO 8601 Duration";
                        break;
                    case "boolean":
                        control = "checkbox";
                        break;
                    case "StringList":
                        control = "setbox";
                        break;
                }
            }
            if (attributes.ContainsKey("valuemap") && control != "setbox") 
            { 
                control = "combobox";
            }
            return attributes;
        }

        /// <summary>
        /// Clears the editor by loading an empty configuration; does nothing when the editor has no
        /// control.
        /// </summary>
        protected void DisableEditorConfig()
        {
            IDynControl iDynControl = GetSlave(CIDs.Editor);
            if (iDynControl.Control == null) { return; }
            iDynControl.Set("config", new LiveVideoConfig());
        }

        /// <summary>
        /// Asks only when the page has unsaved changes. It returns true after saving and false when
        /// nothing was changed or the user declined.
        /// </summary>
        protected bool ShallSaveValues()
        {
            if (!m_onvifBaseControl.IDynControl.IsValueChanged) { return false; }
            DialogResult result = TopMostMessageBox.Show(tr("Settings for analytics contain unsaved changes.") + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            // Declining never saves; the element flags are cleared only when a config is selected.
            if (result != DialogResult.Yes)
            {
                m_onvifBaseControl.SetValueChanged(false);
                foreach (ElementItem element in (m_selectedSettings.Config?.ElementItems ?? new List<ElementItem>()))
                {
                    element.Changed = false;
                }
                return false;
            }
            ParentSaveValues();
            return true;
        }

        /// <summary>
        /// Collects distinct non-empty parent topics from the supported descriptions. With none it
        /// subscribes to nothing; otherwise it stores them in m_eventTopics and subscribes.
        /// </summary>
        private void InitSubscribeOnvifEvents()
        {
            Dictionary<string, ModuleRuleDescription> descriptions = m_supported;
            if (this is OnvifSettingsAnalyticsModules) { descriptions = m_supported; }
            
            HashSet<string> topics = new HashSet<string>();
            foreach(KeyValuePair<string, ModuleRuleDescription> desc in descriptions)
            {
                if (!string.IsNullOrEmpty(desc.Value.Messages.ParentTopic)) { topics.Add(desc.Value.Messages.ParentTopic); }
            }
            if (topics.Count == 0) { return; }
            m_eventTopics = new string[topics.Count];
            topics.CopyTo(m_eventTopics);
            SubscribeOnvifEvents();
        }

        /// <summary>
        /// Called after supported items and options are parsed; the base implementation does
        /// nothing.
        /// </summary>
        protected virtual void InitSetList()
        {
        }

        /// <summary>
        /// Removes the created controls before clearing the selection, so row numbering restarts at
        /// 0 for the next item.
        /// </summary>
        protected void ClearSettings()
        {
            RemoveSimpleItemControls();
            m_selectedSettings.Clear();
        }
        /// <summary>
        /// Creates one labelled control in the next table row. The row number also forms its key
        /// and id: the third control gets position 2, key "SI2" and tlplocation
        /// "TableSimpleItems,0,2". SimpleItem is left null for the caller to set. The item is
        /// recorded even if the factory returned no control.
        /// </summary>
        protected ControlItem CreateSimpleItemControlXml(string name, string value, string control, Dictionary<string, string> attributes = null)
        {
            int position = m_dynCreatedControls.Count;
            if (attributes == null) { attributes = new Dictionary<string, string>(); }
            attributes["width"] = "18";
            attributes["tlplocation"] = $"TableSimpleItems,0,{position}";

            ControlItem item = new ControlItem();
            item.SimpleItem = null;
            item.Key = $"SI{position}";
            item.ID = "cm:../../../ONVIF:" + item.Key;

            StringBuilder sb = new StringBuilder();
            foreach(KeyValuePair<string, string> kvp in attributes)
            {
                sb.Append(kvp.Key).Append('=').Append('\'').Append(kvp.Value).Append("' ");
            }

            string xml = $"<element id='{item.ID}' cid='{item.Key}' control='{control}' {sb.ToString()}>{name}</element>";

            DynTableLayoutPanel tlp = GetSlave("ValmapSimpleItems") as DynTableLayoutPanel;
            item.DynControl = tlp.FactoryFromXML(new string[] { xml })[0];
            if (item.DynControl != null)
            {                 
                // Any edit in a created control marks the whole page as changed.
                item.DynControl.valueChanged += (IDynControl c) => { m_onvifBaseControl.SetValueChanged(true); };
                // A set box takes its values separated by '|', while the parameter value is a
                // space-separated list.
                if (item.DynControl is DynSetBox) { value = value.Replace(' ', '|'); }
                item.DynControl.ValueString = value; 
            }
            
            m_dynCreatedControls.Add(item);

            return item;
        }
        /// <summary>
        /// Removes all created controls by key and empties the list, so CreateSimpleItemControlXml
        /// numbers rows from 0 again.
        /// </summary>
        protected void RemoveSimpleItemControls()
        {
            if  (m_dynCreatedControls.Count == 0) { return; }
            List<string> keys = new List<string>();
            foreach(ControlItem item in m_dynCreatedControls)
            {
                keys.Add(item.Key);
            }
            RemoveCMDynControls("ValmapSimpleItems", keys);
            m_dynCreatedControls.Clear();
        }

        /// <summary>
        /// Builds an editor configuration whose VCA byte buffer holds one area per polygon and one
        /// line per polyline, each using its polygon Id as detector id and
        /// m_selectedSettings.MaxNodes as vertex capacity. Shapes of other types are skipped.
        /// Target limits and, when the editor control exists, its size and property panel handle
        /// are added too.
        /// </summary>
        protected LiveVideoConfig CreatePolygonEditorConfig(List<Polygon> polygons)
        {
            LiveVideoConfig liveVideoConfig = new LiveVideoConfig();
            liveVideoConfig.PluginID = 327681;
            liveVideoConfig.VcaDisplayModes = VcaDisplayModes.All;
            liveVideoConfig.DetectorModes = Ixdalin.VideoSDK.Live.VcaConfig.DetectorModes.GeoObject | Ixdalin.VideoSDK.Live.VcaConfig.DetectorModes.TargetLimits;
            liveVideoConfig.SupportVcaConfig = true;
            liveVideoConfig.ContextMenuEnabled = false;
            VcaConfiguration vcaConfiguration = new VcaConfiguration(331522u);

            string color = "05FFFFFF";
            string colorGeo = "";
            foreach (Polygon polygon in polygons)
            {
                switch (polygon.Type)
                {
                    case Polygon.PolygonTypeEn.Polygon:
                        int numberOfVert = polygon.Vertices.Count;
                        VcaConfigImageArea imageArea = new VcaConfigImageArea((byte)m_selectedSettings.MaxNodes);
                        imageArea.DetectorId = (uint)polygon.Id;
                        imageArea.SetNumberOfVertices((uint)numberOfVert);
                        for (int j = 0; j < polygon.Vertices.Count; j++)
                        {
                            imageArea.SetVertexX((uint)j, (uint)polygon.Vertices[j].X);
                            imageArea.SetVertexY((uint)j, (uint)polygon.Vertices[j].Y);
                        }
                        colorGeo += string.Format("{0}:{1}", polygon.Id, color);
                        vcaConfiguration.AddTag(imageArea);
                        break;
                    case Polygon.PolygonTypeEn.Polyline:
                        numberOfVert = polygon.Vertices.Count;
                        VcaConfigLineSettings lineSetting = new VcaConfigLineSettings((byte)m_selectedSettings.MaxNodes);
                        lineSetting.DetectorId = (uint)polygon.Id;
                        string dir = "";
                        // Only Any, Left and Right are mapped; a missing or other direction keeps
                        // the line setting's default.
                        if (polygon.Properties.TryGetValue("Direction", out dir))
                        {
                            switch (dir)
                            {
                                case "Any":
                                    lineSetting.Direction = VcaConfigLineSettings.DirectionMode.Any;
                                    break;
                                case "Left":
                                    lineSetting.Direction = VcaConfigLineSettings.DirectionMode.Left;
                                    break;
                                case "Right":
                                    lineSetting.Direction = VcaConfigLineSettings.DirectionMode.Right;
                                    break;
                            }
                        }
                        lineSetting.SetNumberOfVertices((uint)numberOfVert);
                        for (int j = 0; j < polygon.Vertices.Count; j++)
                        {
                            lineSetting.SetVertexX((uint)j, (uint)polygon.Vertices[j].X);
                            lineSetting.SetVertexY((uint)j, (uint)polygon.Vertices[j].Y);
                        }
                        colorGeo += string.Format("{0}:{1}", polygon.Id, color);
                        vcaConfiguration.AddTag(lineSetting);
                        break;
                }                
            }
            // The colour option is added only when at least one shape was written.
            if (!string.IsNullOrEmpty(colorGeo))
            {
                liveVideoConfig.Options.Add("colorGeo", colorGeo);
            }

            VcaConfigLimits tgtLimits = new VcaConfigLimits();
            tgtLimits.MaximumNodes = (byte)m_selectedSettings.MaxNodes;
            tgtLimits.RectangleMode = m_selectedSettings.RectangleMode;
            vcaConfiguration.AddTag(tgtLimits);

            IDynControl control = Editor;
            if (control != null && control.Control != null)
            {
                VcaFrameResolution frameResolution = new VcaFrameResolution();
                // The frame resolution is taken from the editor control's current size in pixels.
                frameResolution.Height = (ushort)control.Control.Height;
                frameResolution.Width = (ushort)control.Control.Width;
                vcaConfiguration.AddTag(frameResolution);

                if (control.Control is IPropertyPanel)
                {
                    IPropertyPanel panel = control.Control as IPropertyPanel;
                    liveVideoConfig.Options.Add("propertyPanel", panel.Handle.ToString());
                }
            }

            liveVideoConfig.ByteConfig = vcaConfiguration.Buffer;

            return liveVideoConfig;
        }

        /// <summary>
        /// Ignored while the selector is locked or when no control is given. If the user chooses to
        /// save pending changes, nothing new is loaded here; otherwise the supported items and
        /// options for the newly chosen token are requested.
        /// </summary>
        public override void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            if (m_indexControlLocked || iDynControl == null) { return; }
            if (ShallSaveValues()) { return; }
            LoadSupportedModulesRulesAndOptions(iDynControl.ValueString);
        }
        /// <summary>
        /// Returns true for the Media compatible-configurations operation without recording
        /// anything. For other ids a non-empty error text is recorded for display when the load or
        /// save fails.
        /// </summary>
        public override bool RWError(string id, ValueOptions vo)
        {
            if (id == "onvif:/Media/GetCompatibleVideoAnalyticsConfigurations") { return true; }
            if (vo != null && !string.IsNullOrEmpty(vo.ErrorMessage)) { m_errorMessage.Add(vo.ErrorMessage); }
            return false;
        }
        /// <summary>
        /// Dispatches by m_loadStage. On failure it shows the collected errors and returns false;
        /// on success it parses the stage's reply and starts the next request, returning true. In
        /// the supported-items stage a missing selected configuration ends the chain with stage
        /// Done and nothing parsed.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            bool result = false;
            if (successful)
            {                
                switch (m_loadStage)
                {
                    case LoadStage.Step1:
                        ParseReceivedValuesMediaProfiles();
                        switch (m_onvifBaseControl.Mode)
                        {
                            case ControlMode.Modules:
                            case ControlMode.Rules:
                                InitModuleRuleIndexControl();
                                break;
                            case ControlMode.VAConfiguration:
                                // The stage is set here because the queue may be empty, in which
                                // case no request is sent and the next step runs at once.
                                m_loadStage = LoadStage.CompatibleVideoAnalyticsConfigurations;
                                LoadCompatibleVideoAnalyticsConfigurations();
                                break;
                        }                        
                        result = true;
                        break;
                    case LoadStage.AnalyticsSupportedModulesRules:
                        m_loadStage = LoadStage.Done;
                        VideoAnalyticsConfiguration vac = GetSelectedVideoAnalyticsConfiguration();
                        if (vac == null) { return true; }
                        ParseReceivedValuesAnalyticsSupported(m_onvifBaseControl.Mode);
                        ParseReceivedOptions(vac.Token, m_onvifBaseControl.Mode);
                        InitSetList();
                        InitSubscribeOnvifEvents();
                        result = true;
                        break;
                    case LoadStage.CompatibleVideoAnalyticsConfigurations:
                        if (m_compatibleVideoAnalyticsConfigurationsToLoad.Count == 0)
                        {
                            m_loadStage = LoadStage.Done;                            
                            InitVideoAnalyticsConfigurationControls();
                        }
                        else
                        {
                            // The head of the queue is the profile whose reply just arrived, so it
                            // is parsed and removed before the next token is requested.
                            string token = m_compatibleVideoAnalyticsConfigurationsToLoad[0];
                            ParseCompatibleVideoAnalyticsConfigurations(token);
                            m_compatibleVideoAnalyticsConfigurationsToLoad.RemoveAt(0);
                            LoadNextCompatibleVideoAnalyticsConfigurations();
                        }
                        result = true;
                        break;
                }
            }
            else
            {
                SetErrorMessageInAllGroups(m_errorMessage);
            }

            return result;
        }
        /// <summary>
        /// After a failed save the collected errors are shown. After a successful save that
        /// requested a reload, the flag is cleared first, then Reset and LoadValues run again from
        /// Step1.
        /// </summary>
        public override void OnValuesSaved(bool successful)
        {
            if (!successful) 
            { 
                SetErrorMessageInAllGroups(m_errorMessage); 
                return; 
            }

            if (m_reloadAfterSave)
            {
                m_reloadAfterSave = false;
                Reset();
                LoadValues();
            }            
        }

        /// <summary>
        /// The argument is ignored; any change in the editor marks the page as changed.
        /// </summary>
        protected void OnPolygonEditorChanged(bool valueChanged)
        {
            m_onvifBaseControl.SetValueChanged(true);
        }
    }
}
