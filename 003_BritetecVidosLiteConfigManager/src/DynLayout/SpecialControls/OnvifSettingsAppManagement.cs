/*
 * Manages ONVIF app management for one or more selected devices. LoadValues requests GetDeviceId
 * and GetAppsInfo, and OnValuesReceived parses each device's reply into m_deviceValueCollection.
 * InitSetAppsList then merges each app's data across devices into one AppInfoCollectiveItem per
 * AppID and shows it as a row in the AppList tree. OnValueChanged turns button clicks into batched
 * per-device requests sent through m_onvifBaseControl.SaveValues, and results come back through
 * SetValue, OnValuesSaved and RWError. After uninstall, start or stop, a one-shot timer triggers a
 * reload unless pulled AppMgmt events have started arriving; in that case
 * EventManagerPullMessagesReceived updates rows in place. m_freeze suppresses both the timer
 * reload and event handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsAppManagement : OnvifSettings
    {
        //##############################################################################
        #region External Interface

        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            // With no control there is nothing to identify the action, so the call is ignored.
            if (iDynControl == null)
            {
                return;
            }

            // When the caller passes no key, the target is taken from the control's ID. The parsed
            // target's Name is then matched against the CIDs constants below.
            if (string.IsNullOrEmpty(key))
            {
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            }

            CmTarget cmt = ControlManagerTools.Parse(key);

            // A selection change in AppList only re-evaluates which buttons are enabled. Start and
            // Stop share one handler that picks Activate or Deactivate from the name, and unknown
            // names are ignored.
            switch (cmt.Name)
            {
                case CIDs.AppList:
                    CheckButtons();
                    break;
                case CIDs.Info:
                    OnInfo();
                    break;
                case CIDs.Stop:
                case CIDs.Start:
                    OnStartStopApp(cmt.Name);
                    break;
                case CIDs.InstallLicense:
                    OnInstallLicense();
                    break;
                case CIDs.UploadApp:
                    OnUploadApp();
                    break;
                case CIDs.Uninstall:
                    OnUninstall();
                    break;
                case CIDs.Configure:
                    OnConfigure();
                    break;
                default:
                    break;
            }
        }

        #endregion // External Interface

        //##############################################################################
        #region Members

        private bool m_freeze;
        /// <summary>
        /// Number of devices that received InstallLicense requests in the last batch. SetValue
        /// increments m_installLicensesCountFinished once per InstallLicense callback, and
        /// CheckInstallLicenses reports success when the two are equal.
        /// </summary>
        private int m_installLicensesCount;
        private int m_installLicensesCountFinished;
        /// <summary>
        /// Set to true the first time a pull-message response is handled, and nothing in this class
        /// sets it back. Once it is true, SetValue no longer starts the reload timer and
        /// OnUploadApp no longer reloads, so row updates come from events only.
        /// </summary>
        private bool m_eventsRunning;

        /// <summary>
        /// One-shot reload timer with a 1000 ms interval, created in the constructor. Its Elapsed
        /// handler is marshalled through DeviceManager.SynchronizingObject.
        /// </summary>
        protected System.Timers.Timer m_reloadTimer;

        /// <summary>
        /// Parsed data for each device: its DeviceId and its AppInfo list. It is cleared by Reset
        /// and filled by ParseGetDeviceId and ParseGetsAppsInfo.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Collects read/write error texts from RWError. Being a set, the same message reported by
        /// several devices is shown once when a load or save fails.
        /// </summary>
        private HashSet<string> m_errorMessage = new HashSet<string>();

        #endregion

        //##############################################################################
        #region CIDs

        public class CIDs
        {
            /// <summary>
            /// Control ids of the slave controls. They are matched against the parsed target name
            /// in OnValueChanged and passed to GetSlave and the enable/visibility helpers.
            /// </summary>
            public const string AppList = "AppList";
            public const string Info = "Info";
            public const string Start = "Start";
            public const string Stop = "Stop";
            public const string InstallLicense = "InstallLicense";
            public const string UploadApp = "UploadApp";
            public const string Uninstall = "Uninstall";
            public const string Configure = "Configure";
            /// <summary>
            /// InfoLine is not dispatched in OnValueChanged. SetReceivedValues only clears its icon
            /// and text after a successful load.
            /// </summary>
            public const string InfoLine = "InfoLine";
        }

        #endregion

        //##############################################################################
        #region Public Properties

        public static string SettingsID
        {
            // Fixed identifier for this settings page.
            get { return "appmgmt"; }
        }

        /// <summary>
        /// True only when at least one device is selected and every device passes
        /// DynLayoutTools.IsSstDevice. For example, 3 devices with 2 matching gives 2 != 3, so
        /// false; no devices gives 0, so false.
        /// </summary>
        public bool IsSastDevice
        {
            get
            {
                int sastDevices = 0;

                // Counts matching devices; the count is compared with the total below.
                foreach (IDevice device in Devices)
                {
                    if (DynLayoutTools.IsSstDevice(device))
                    {
                        sastDevices++;
                    }
                }

                return sastDevices > 0 && sastDevices == Devices.Count();
            }
        }

        /// <summary>
        /// True when any selected device reports IsCBSDevice; false for an empty selection.
        /// CheckButtons uses it to hide Configure.
        /// </summary>
        public bool ContainsCBSDevices
        {
            get
            {
                return Devices.Any(d => d.IsCBSDevice);
            }
        }

        /// <summary>
        /// Translates a UI text using this class name as the translation context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("OnvifSettingsAppManagement", text);
        }

        #endregion

        //##############################################################################
        #region Public Classes

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
        }

        /// <summary>
        /// Data parsed for one device: its DeviceId and the apps reported in GetAppsInfo. Both
        /// default to empty, so a device with no reply still has a usable collection.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public string DeviceId { get; set; } = "";
            public List<AppInfo> AppInfos { get; set; } = new List<AppInfo>();

            /// <summary>
            /// Linear search that returns the first AppInfo whose AppID matches exactly, or null
            /// when none does. Callers use null to decide whether an app is new or whether a device
            /// lacks it.
            /// </summary>
            public AppInfo GetdAppInfo(string appID)
            {
                foreach (AppInfo appInfo in AppInfos)
                {
                    if (appInfo.AppID == appID)
                    {
                        return appInfo;
                    }
                }

                return null;
            }
        }

        //===========================================================

        public class AppInfo
        {
            /// <summary>
            /// One app as reported by one device. Every string defaults to empty, so fields missing
            /// from the XML read as "" rather than null.
            /// </summary>
            public string AppID { get; set; } = "";
            public string Name { get; set; } = "";
            public string Version { get; set; } = "";
            public List<Licenses> Licenses { get; set; } = new List<Licenses>();
            public List<string> Privileges { get; set; } = new List<string>();
            public string InstallationDate { get; set; } = "";
            public string LastUpdate { get; set; } = "";
            public string State { get; set; } = "";
            public string Status { get; set; } = "";
            public bool Autostart { get; set; }
            public string Website { get; set; } = "";
            public string OpenSource { get; set; } = "";
            public string Configuration { get; set; } = "";
            public string InterfaceDescription { get; set; } = "";
            public bool Removed { get; set; }

            /// <summary>
            /// Cache for EssentialDataSHA1; empty means not yet computed.
            /// </summary>
            private string m_essentialDataSHA1 = "";
            /// <summary>
            /// Hash of AppID, Name, Version and Removed concatenated. It is computed on the first
            /// read and cached, so changing those properties afterwards does not change the value
            /// returned.
            /// </summary>
            public string EssentialDataSHA1
            {
                get
                {
                    if (string.IsNullOrEmpty(m_essentialDataSHA1))
                    {
                        // Removed.ToString() adds "True" or "False", so the same app gives
                        // different hashes depending on its removed flag.
                        m_essentialDataSHA1 = Cryptography.ComputeSHA1(AppID + Name + Version + Removed.ToString());
                    }

                    return m_essentialDataSHA1;
                }
            }

            public AppInfo() { }

            /// <summary>
            /// Copy constructor. Licenses get new Licenses objects and Privileges gets new string
            /// entries, so changing the copy's lists does not affect the source. The hash cache is
            /// not copied and is computed again on first read.
            /// </summary>
            public AppInfo(AppInfo appInfo)
            {
                AppID = appInfo.AppID;
                Name = appInfo.Name;
                Version = appInfo.Version;
                Removed = appInfo.Removed;

                foreach (Licenses licenses in appInfo.Licenses)
                {
                    Licenses.Add(new Licenses(licenses));
                }

                // Only the string references are added; the strings themselves are shared with the
                // source.
                Privileges.AddRange(appInfo.Privileges.ToArray());
                InstallationDate = appInfo.InstallationDate;
                LastUpdate = appInfo.LastUpdate;
                State = appInfo.State;
                Status = appInfo.Status;
                Autostart = appInfo.Autostart;
                Website = appInfo.Website;
                OpenSource = appInfo.OpenSource;
                Configuration = appInfo.Configuration;
                InterfaceDescription = appInfo.InterfaceDescription;
            }

            /// <summary>
            /// Reads the stored GetAppsInfo response for this device. When there is none, it
            /// returns an empty list rather than null, so callers can AddRange without a check.
            /// </summary>
            public static List<AppInfo> ParseGetAppsInfo(IDevice device)
            {
                var rootNode = device.OnvifDeviceClass.GetServiceOperationNode("AppMgmt/GetAppsInfo", false, true);

                if (rootNode == null)
                {
                    return new List<AppInfo>();
                }

                return ParseGetAppsInfo(rootNode);
            }

            /// <summary>
            /// Builds one AppInfo per child element whose local name is "Info"; all other children
            /// are skipped. Matching uses LocalName, so namespace prefixes do not matter, and
            /// unknown child elements are ignored.
            /// </summary>
            public static List<AppInfo> ParseGetAppsInfo(XmlNode rootNode)
            {
                var appInfos = new List<AppInfo>();

                foreach (XmlNode infoNode in rootNode.ChildNodes)
                {
                    if (infoNode.LocalName != "Info")
                    {
                        continue;
                    }

                    var appInfo = new AppInfo();
                    // The AppInfo is added to the result before its fields are filled. Because the
                    // list holds the same reference, the field assignments below still appear in
                    // the result.
                    appInfos.Add(appInfo);
                    // Assumes the Info element has an Attributes collection; XmlElement nodes
                    // always have one.
                    var removedAttribute = infoNode.Attributes.GetNamedItem("removed");

                    // Removed becomes true only when the "removed" attribute exists and converts
                    // to true. A missing or false attribute leaves the default false.
                    if (removedAttribute != null && GuardedConvert.ToBoolean((removedAttribute.Value)))
                    {
                        appInfo.Removed = true;
                    }

                    foreach (XmlNode node in infoNode.ChildNodes)
                    {
                        switch (node.LocalName)
                        {
                            case "AppID":
                                appInfo.AppID = node.InnerText;
                                break;
                            case "Name":
                                appInfo.Name = node.InnerText;
                                break;
                            case "Version":
                                appInfo.Version = node.InnerText;
                                break;
                            // Each Licenses element becomes a separate Licenses entry, so several
                            // Licenses elements give several entries. Child elements other than
                            // Name, ValidFrom and ValidUntil are ignored.
                            case "Licenses":
                                {
                                    var licenses = new Licenses();
                                    appInfo.Licenses.Add(licenses);

                                    foreach (XmlNode n in node.ChildNodes)
                                    {
                                        switch (n.LocalName)
                                        {
                                            case "Name":
                                                licenses.Name = n.InnerText;
                                                break;
                                            case "ValidFrom":
                                                licenses.ValidFrom = n.InnerText;
                                                break;
                                            case "ValidUntil":
                                                licenses.ValidUntil = n.InnerText;
                                                break;
                                        }
                                    }
                                }
                                break;
                            // Each Privileges element adds one string, so an app with three
                            // Privileges elements gets three entries in the order they appear.
                            case "Privileges":
                                appInfo.Privileges.Add(node.InnerText);
                                break;
                            case "InstallationDate":
                                appInfo.InstallationDate = node.InnerText;
                                break;
                            case "LastUpdate":
                                appInfo.LastUpdate = node.InnerText;
                                break;
                            case "State":
                                appInfo.State = node.InnerText;
                                break;
                            case "Status":
                                appInfo.Status = node.InnerText;
                                break;
                            case "Autostart":
                                // Autostart is the only field converted from text; all other
                                // fields keep the raw inner text.
                                appInfo.Autostart = GuardedConvert.ToBoolean(node.InnerText);
                                break;
                            case "Website":
                                appInfo.Website = node.InnerText;
                                break;
                            case "OpenSource":
                                appInfo.OpenSource = node.InnerText;
                                break;
                            case "Configuration":
                                appInfo.Configuration = node.InnerText;
                                break;
                            case "InterfaceDescription":
                                appInfo.InterfaceDescription = node.InnerText;
                                break;
                        }
                    }
                }

                return appInfos;
            }

            /// <summary>
            /// Writes the Info element with its AppID, Name and Version, each on its own line. The
            /// removed attribute is written only when Removed is set. AppID and Name go through
            /// SecurityElement.Escape, so an AppID of "a&amp;b" is written as "a&amp;amp;b", while
            /// Version is inserted as it is.
            /// </summary>
            public string ToXMLEssential()
            {
                StringBuilder stringBuilder = new StringBuilder();
                string removed = "";

                if (Removed)
                {
                    removed = " removed='true'";
                }

                stringBuilder.AppendLine(string.Format("<Info{0}>", removed));
                stringBuilder.AppendLine(OnvifRules.CreateXmlNode("AppID", SecurityElement.Escape(AppID)));
                stringBuilder.AppendLine(OnvifRules.CreateXmlNode("Name", SecurityElement.Escape(Name)));
                stringBuilder.AppendLine(OnvifRules.CreateXmlNode("Version", Version));
                // The closing tag is appended without a trailing newline, unlike the lines before
                // it.
                stringBuilder.Append("</Info>");

                return stringBuilder.ToString();
            }
        }

        //===========================================================

        public class Licenses
        {
            public string Name { get; set; } = "";
            public string ValidFrom { get; set; } = "";
            public string ValidUntil { get; set; } = "";

            /// <summary>
            /// The three fields are joined with no separator. For example, Name "L1", ValidFrom "A"
            /// and ValidUntil "B" give "L1AB".
            /// </summary>
            public string Data
            {
                get { return Name + ValidFrom + ValidUntil; }
            }

            public Licenses() { }

            /// <summary>
            /// Copies the three strings into a new Licenses object.
            /// </summary>
            public Licenses(Licenses licenses)
            {
                Name = licenses.Name;
                ValidFrom = licenses.ValidFrom;
                ValidUntil = licenses.ValidUntil;
            }

            /// <summary>
            /// Returns three unprefixed sibling elements with no enclosing element; the caller
            /// supplies any wrapper.
            /// </summary>
            public string ToXML()
            {
                return OnvifRules.CreateXmlNode("Name", Name) +
                    OnvifRules.CreateXmlNode("ValidFrom", ValidFrom) +
                    OnvifRules.CreateXmlNode("ValidUntil", ValidUntil);
            }
        }

        //===========================================================

        public class AppInfoCollectiveItem
        {
            /// <summary>
            /// One app merged across all devices that report it, keyed by AppID. Each device's
            /// value is pushed into a value container, and GetString shows a "multiple" label when
            /// those values differ.
            /// </summary>
            public string AppID { get; set; } = "";
            public StringValueContainer Name { get; set; } = new StringValueContainer();
            public StringValueContainer Version { get; set; } = new StringValueContainer();
            public LicensesCollectiveContainer Licenses { get; set; } = new LicensesCollectiveContainer();
            public PrivilegesCollectiveContainer Privileges { get; set; } = new PrivilegesCollectiveContainer();
            public StringValueContainer InstallationDate { get; set; } = new StringValueContainer();
            public StringValueContainer LastUpdate { get; set; } = new StringValueContainer();
            public StringValueContainer State { get; set; } = new StringValueContainer();
            public StringValueContainer Status { get; set; } = new StringValueContainer();
            public BoolValueContainer Autostart { get; set; } = new BoolValueContainer();
            public StringValueContainer Website { get; set; } = new StringValueContainer();
            public StringValueContainer OpenSource { get; set; } = new StringValueContainer();
            public StringValueContainer Configuration { get; set; } = new StringValueContainer();
            public StringValueContainer InterfaceDescription { get; set; } = new StringValueContainer();

            /// <summary>
            /// The number of values pushed into Name. Because Append sets Name exactly once per
            /// AppInfo, the code treats this as the number of devices that reported the app.
            /// </summary>
            public int ValueCount
            {
                get { return Name.ValueCount; }
            }

            /// <summary>
            /// AppID is taken only from the first AppInfo. Later AppInfos with the same AppID are
            /// added through Append.
            /// </summary>
            public AppInfoCollectiveItem(AppInfo appInfo)
            {
                AppID = appInfo.AppID;
                Append(appInfo);
            }

            /// <summary>
            /// Adds one device's values to every container. Licenses are merged by license name,
            /// and privileges are counted per name.
            /// </summary>
            public void Append(AppInfo appInfo)
            {
                Name.Value = appInfo.Name;
                Version.Value = appInfo.Version;

                foreach (Licenses licenses in appInfo.Licenses)
                {
                    Licenses.Add(licenses);
                }

                Privileges.Add(appInfo.Privileges);
                InstallationDate.Value = appInfo.InstallationDate;
                LastUpdate.Value = appInfo.LastUpdate;
                State.Value = appInfo.State;
                Status.Value = appInfo.Status;
                Autostart.Value = appInfo.Autostart;
                Website.Value = appInfo.Website;
                OpenSource.Value = appInfo.OpenSource;
                Configuration.Value = appInfo.Configuration;
                InterfaceDescription.Value = appInfo.InterfaceDescription;
            }

            /// <summary>
            /// Returns the translated "multiple" text when the container reports MultipleValue;
            /// otherwise it returns the single stored value.
            /// </summary>
            public static string GetString(StringValueContainer svc)
            {
                if (svc.MultipleValue)
                {
                    return Translations.Multiple;
                }

                return svc.Value;
            }

            public static string GetString(BoolValueContainer bvc)
            {
                if (bvc.MultipleValue)
                {
                    return Translations.Multiple;
                }

                // A single boolean is shown as translated Yes or No.
                return bvc.Value ? tr("Yes") : tr("No");
            }
        }

        //===========================================================

        public class LicensesCollectiveContainer
        {
            /// <summary>
            /// Licenses keyed by license name. The same license name reported by several devices
            /// shares one entry, whose ValidFrom and ValidUntil containers get one value per
            /// occurrence.
            /// </summary>
            public Dictionary<string, LicensesValidCollectiveItem> Valid { get; set; } = new Dictionary<string, LicensesValidCollectiveItem>();

            public void Add(Licenses licenses)
            {
                LicensesValidCollectiveItem licensesValidCollectiveItem = null;

                // A name seen for the first time gets a new entry; a repeated name reuses the
                // existing entry.
                if (!Valid.TryGetValue(licenses.Name, out licensesValidCollectiveItem))
                {
                    licensesValidCollectiveItem = new LicensesValidCollectiveItem();
                    Valid.Add(licenses.Name, licensesValidCollectiveItem);
                }

                licensesValidCollectiveItem.ValidFrom.Value = licenses.ValidFrom;
                licensesValidCollectiveItem.ValidUntil.Value = licenses.ValidUntil;
            }
        }

        //===========================================================

        public class LicensesValidCollectiveItem
        {
            /// <summary>
            /// Validity values for one license name, collected across devices.
            /// </summary>
            public StringValueContainer ValidFrom { get; } = new StringValueContainer();
            public StringValueContainer ValidUntil { get; } = new StringValueContainer();
        }

        //===========================================================

        public class PrivilegesCollectiveContainer
        {
            /// <summary>
            /// How many times each privilege name was added, across all appended AppInfos. OnInfo
            /// compares this count with Name.ValueCount. For example, with 3 devices and "camera"
            /// reported by 2, the count is 2 and the privilege is marked as not available on all
            /// devices.
            /// </summary>
            public Dictionary<string, int> Privileges { get; } = new Dictionary<string, int>();

            public void Add(List<string> privileges)
            {
                // Receives the existing count when TryGetValue finds the privilege.
                int val = 0;

                // A privilege listed twice in one AppInfo is counted twice.
                foreach (string privilege in privileges)
                {
                    if (!Privileges.TryGetValue(privilege, out val))
                    {
                        Privileges.Add(privilege, 1);
                    }
                    else
                    {
                        val++;
                        Privileges[privilege] = val;
                    }
                }
            }
        }

        //===========================================================

        public class EventItem
        {
            /// <summary>
            /// State change for one app, built from a pulled event or from SetAppState. Fields the
            /// source does not set stay empty.
            /// </summary>
            public string AppID { get; set; } = "";
            public string State { get; set; } = "";
            public string Status { get; set; } = "";

            public EventItem(string appID)
            {
                AppID = appID;
            }
        }

        //===========================================================

        public enum ListColEn
        {
            /// <summary>
            /// Column indices of the app list. They are cast to int for ColText keys,
            /// SetColumnVisible, Sort and SetNodeText, so the order of these members must match the
            /// tree's column order.
            /// </summary>
            Name,
            Version,
            State,
            Status,
            Autostart,
        }

        #endregion

        //##############################################################################
        #region Methods

        public OnvifSettingsAppManagement(OnvifBaseControl parent) : base(parent)
        {
            // Event topic filter used by the base class to pull AppMgmt notifications.
            m_eventTopics = new string[] { "AppMgmt//." };
            m_reloadTimer = new System.Timers.Timer(1000);
            // Raises Elapsed through DeviceManager.SynchronizingObject, so the reload runs on that
            // object's thread.
            m_reloadTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            // AutoReset false makes each Start fire at most one reload.
            m_reloadTimer.AutoReset = false;
            m_reloadTimer.Elapsed += OnReloadTimer;
        }

        /// <summary>
        /// Factory that creates this settings page for the given parent control.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsAppManagement(parent);
        }

        /// <summary>
        /// Clears parsed data, collected errors and license counters, resets all group messages,
        /// and resets the app list control when it exists. m_freeze and m_eventsRunning are left
        /// unchanged.
        /// </summary>
        public override void Reset()
        {
            ResetErrorMessageInAllGroups();
            m_deviceValueCollection.Clear();
            m_errorMessage.Clear();
            m_installLicensesCount = 0;
            m_installLicensesCountFinished = 0;
            IDynControl appList = GetSlave(CIDs.AppList);

            if (appList != null)
            {
                appList.Reset();
            }
        }

        /// <summary>
        /// Stops early when no devices are selected or when any device is in forced-password mode.
        /// In both cases it still signals value-received and shows a message in every group.
        /// Otherwise the two AppMgmt reads are requested, and their results arrive in
        /// OnValuesReceived.
        /// </summary>
        public override void LoadValues()
        {
            if (Devices.Count() == 0)
            {
                // Signals the value-received event even though nothing was loaded.
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInAllGroups(tr("No devices selected."));
                return;
            }

            foreach (IDevice device in Devices)
            {
                // A single device in forced-password mode blocks loading for the whole selection.
                if (device.Capabilities.IsInForcePwdMode)
                {
                    m_onvifBaseControl.IDynControl.SendEventValueReceived();
                    SetMessageInAllGroups(tr("Set initial password first."));
                    return;
                }
            }

            // The base load runs before the two AppMgmt operations are requested.
            base.LoadValues();
            var onvifOperationIDs = new List<string>();
            onvifOperationIDs.Add("onvif:/AppMgmt/GetDeviceId");
            onvifOperationIDs.Add("onvif:/AppMgmt/GetAppsInfo");
            m_onvifBaseControl.LoadValues(onvifOperationIDs);
        }

        public override void SaveValues()
        {
        }

        /// <summary>
        /// Called after a successful load. It rebuilds the app rows first, then updates buttons so
        /// they reflect the new selection, and finally clears the info line's icon and text.
        /// </summary>
        private void SetReceivedValues()
        {
            InitSetAppsList();
            CheckButtons();
            // GetSlave(InfoLine) is dereferenced without a null check, so the layout must contain
            // an InfoLine control.
            GetSlave(CIDs.InfoLine).SetAttribute("icon", "none");
            GetSlave(CIDs.InfoLine).ValueString = "";
        }

        /// <summary>
        /// m_freeze also makes the reload timer and event handler return without doing anything
        /// while frozen.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            m_freeze = on;
        }

        /// <summary>
        /// Stores each device's DeviceId in its value collection. When the response or its DeviceId
        /// node is missing, DeviceId stays "". OnValuesReceived calls this before
        /// ParseGetsAppsInfo.
        /// </summary>
        private void ParseGetDeviceId()
        {
            // The foreach casts each IDevice to Device.
            foreach (Device device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                XmlNode rootNode = device.OnvifDeviceClass.GetServiceOperationNode("AppMgmt/GetDeviceId", false, true);

                if (rootNode != null)
                {
                    XmlNode deviceIdNode = OnvifTools.GetNode(rootNode.ChildNodes, "DeviceId");

                    if (deviceIdNode != null)
                    {
                        valueCollection.DeviceId = deviceIdNode.InnerText;
                    }
                }
            }
        }

        /// <summary>
        /// Appends every device's parsed apps to its collection. Nothing here clears the list
        /// first; in this class only Reset clears m_deviceValueCollection.
        /// </summary>
        private void ParseGetsAppsInfo()
        {
            foreach (Device device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                valueCollection.AppInfos.AddRange(AppInfo.ParseGetAppsInfo(device));
            }
        }

        /// <summary>
        /// Returns null when the AppList slave is missing or is not a FormsDynTree. Every tree
        /// helper below depends on this.
        /// </summary>
        private DynTreeControl GetTreeControl()
        {
            var formsDynTree = GetSlave(CIDs.AppList) as FormsDynTree;

            if (formsDynTree == null)
            {
                return null;
            }

            return formsDynTree.DControl;
        }

        /// <summary>
        /// Returns null when there is no tree, otherwise the tree's selected nodes.
        /// </summary>
        private List<CNode> GetSelectedCNodes()
        {
            DynTreeControl treeControl = GetTreeControl();

            if (treeControl == null)
            {
                return null;
            }

            return treeControl.GetSelectedNodes();
        }

        /// <summary>
        /// Returns null when there is no tree, otherwise all of the tree's nodes.
        /// </summary>
        private List<CNode> GetCNodes()
        {
            DynTreeControl treeControl = GetTreeControl();

            if (treeControl == null)
            {
                return null;
            }

            return treeControl.GetNodes();
        }

        /// <summary>
        /// Maps the selected rows to their AppInfoCollectiveItem tags. It returns null when there
        /// is no tree, and a row whose Tag is of another type yields a null entry.
        /// </summary>
        private List<AppInfoCollectiveItem> GetSelectedAppInfo()
        {
            List<CNode> cNodes = GetSelectedCNodes();

            if (cNodes == null)
            {
                return null;
            }

            var list = new List<AppInfoCollectiveItem>();

            foreach (CNode cNode in cNodes)
            {
                list.Add((cNode.Tag as AppInfoCollectiveItem));
            }

            return list;
        }

        /// <summary>
        /// Applies a state change for one app on one device. The device's collection is looked up
        /// directly first; if that fails, the fallback is a selected device whose OnvifDeviceClass
        /// is the very same object as the argument. An unknown AppID gets a new row; a known AppID
        /// updates its row and buttons only when the state differs.
        /// </summary>
        private void SetAppState(IDevice device, string appID, string state)
        {
            ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);

            if (valueCollection == null)
            {
                IDevice d = device;

                foreach (IDevice iDevice in Devices)
                {
                    // The cast to object makes this a reference comparison.
                    if ((object)iDevice.OnvifDeviceClass == d)
                    {
                        valueCollection = m_deviceValueCollection.GetValueCollection(iDevice);
                        break;
                    }
                }
            }

            // Neither lookup found a collection, so the change is dropped.
            if (valueCollection == null)
            {
                return;
            }

            var eventItem = new EventItem(appID);
            eventItem.State = state;

            AppInfo appInfo = valueCollection.GetdAppInfo(eventItem.AppID);

            if (appInfo == null)
            {
                AddAppTreeNode(eventItem, valueCollection);
            }
            else
            {
                // Same state as already stored, so no UI update is needed.
                if (eventItem.State != appInfo.State)
                {
                    appInfo.State = eventItem.State;
                    UpdateTreeNode(eventItem);
                    CheckButtons();
                }
            }
        }

        /// <summary>
        /// Rebuilds the app list from the parsed data. It hides Status when IsSastDevice, sets the
        /// two row icons (index 0 plain, index 1 error), removes all rows, merges each app across
        /// devices by AppID, adds one row per app and sorts by Name ascending.
        /// </summary>
        private void InitSetAppsList()
        {
            DynTreeControl treeControl = GetTreeControl();

            if (treeControl == null)
            {
                return;
            }

            if (IsSastDevice)
            {
                treeControl.SetColumnVisible((int)ListColEn.Status, false);
            }

            treeControl.SetImages(new string[] { "None_17x16", "StateError_24" });
            treeControl.RemoveNodes();

            // Groups by AppID. The descending comparer only fixes the insertion order; the Sort
            // call below decides the displayed order.
            var appInfoCollectiveItems = new SortedList<string, AppInfoCollectiveItem>(new DescComparer<string>());

            foreach (Device device in Devices)
            {
                // The result is used without a null check, so every selected device must already
                // have a collection from the parse methods.
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);

                foreach (AppInfo appInfo in valueCollection.AppInfos)
                {
                    AppInfoCollectiveItem appInfoCollectiveItem = null;

                    // The first device reporting an AppID creates the merged item; each later
                    // device appends its values to it.
                    if (!appInfoCollectiveItems.TryGetValue(appInfo.AppID, out appInfoCollectiveItem))
                    {
                        appInfoCollectiveItem = new AppInfoCollectiveItem(appInfo);
                        appInfoCollectiveItems.Add(appInfo.AppID, appInfoCollectiveItem);
                    }
                    else
                    {
                        appInfoCollectiveItem.Append(appInfo);
                    }
                }
            }

            var cNodes = new List<CNode>();

            foreach (KeyValuePair<string, AppInfoCollectiveItem> pair in appInfoCollectiveItems)
            {
                cNodes.Add(CreateAppTreeNode(pair.Value));
            }

            treeControl.AddNodes(cNodes, false);
            treeControl.Sort((int)ListColEn.Name, DevComponents.AdvTree.eSortDirection.Ascending);
        }

        /// <summary>
        /// Builds one row with the merged name as text, the AppID as node ID and the merged item as
        /// Tag. Later code looks rows up by both the ID and the Tag.
        /// </summary>
        private CNode CreateAppTreeNode(AppInfoCollectiveItem appInfoCollectiveItem)
        {
            CNode cNode = new CNode(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Name),
                appInfoCollectiveItem.AppID, appInfoCollectiveItem);

            // An app missing on some devices gets the error icon and a tooltip. For example, with
            // 3 devices selected and the app reported by 2, ValueCount is 2, so ImageIndex is 1.
            if (Devices.Count() != appInfoCollectiveItem.ValueCount)
            {
                cNode.ImageIndex = 1;
                cNode.ToolTipTextBody = tr("The app is not installed on all selected devices.");
            }
            else
            {
                cNode.ImageIndex = 0;
            }

            // Cell texts keyed by ListColEn index. Differing values show the "multiple" text.
            cNode.ColText = new SortedList<int, string>();
            cNode.ColText.Add((int)ListColEn.Name, AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Name));
            cNode.ColText.Add((int)ListColEn.Version, AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Version));
            cNode.ColText.Add((int)ListColEn.State, AppInfoCollectiveItem.GetString(appInfoCollectiveItem.State));
            cNode.ColText.Add((int)ListColEn.Status, AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Status));
            cNode.ColText.Add((int)ListColEn.Autostart, AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Autostart));

            return cNode;
        }

        /// <summary>
        /// Handles an app first seen through an event. A minimal AppInfo holding only ID, state and
        /// status is added to that device's collection before the tree check, so the data is kept
        /// even without a tree. The new row comes from this single AppInfo, so its ValueCount is 1,
        /// it has an empty name, and it shows the error icon when more than one device is selected.
        /// </summary>
        private void AddAppTreeNode(EventItem eventItem, ValueCollection valueCollection)
        {
            var appInfo = new AppInfo();
            appInfo.AppID = eventItem.AppID;
            appInfo.State = eventItem.State;
            appInfo.Status = eventItem.Status;
            valueCollection.AppInfos.Add(appInfo);

            AppInfoCollectiveItem appInfoCollectiveItem = new AppInfoCollectiveItem(appInfo);

            DynTreeControl treeControl = GetTreeControl();

            if (treeControl == null)
            {
                return;
            }

            var cNodes = new List<CNode>();
            cNodes.Add(CreateAppTreeNode(appInfoCollectiveItem));
            treeControl.AddNodes(cNodes, false);
        }

        /// <summary>
        /// Recomputes State and Status for one app's row from all devices. It finds the row by
        /// AppID, clears its State and Status containers, and refills them from each device's
        /// AppInfo that is not in state "Removed". If no device remains, the row is removed;
        /// otherwise the two cells are rewritten.
        /// </summary>
        private void UpdateTreeNode(EventItem eventItem)
        {
            DynTreeControl treeControl = GetTreeControl();
            List<CNode> cNodes = GetCNodes();

            if (cNodes == null)
            {
                return;
            }

            CNode remove = null;
            AppInfoCollectiveItem appInfoCollectiveItem = null;

            foreach (CNode item in cNodes)
            {
                // The Tag is used as an AppInfoCollectiveItem without a null check.
                appInfoCollectiveItem = (item.Tag as AppInfoCollectiveItem);

                if (appInfoCollectiveItem.AppID != eventItem.AppID)
                {
                    continue;
                }

                remove = item;

                // Clearing first keeps values from earlier events from being counted again.
                appInfoCollectiveItem.State.Reset();
                appInfoCollectiveItem.Status.Reset();
                break;
            }

            foreach (IDevice device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                // GetValueCollection is assumed to return a collection for every selected device
                // here.
                AppInfo appInfo = valueCollection.GetdAppInfo(eventItem.AppID);

                // An app whose state is "Removed" on every device ends with no values and loses
                // its row.
                if (appInfo != null && appInfo.State != "Removed")
                {
                    appInfoCollectiveItem.State.Value = appInfo.State;
                    appInfoCollectiveItem.Status.Value = appInfo.Status;
                }
            }

            if (appInfoCollectiveItem.State.ValueCount == 0)
            {
                treeControl.RemoveNode(remove.ID);
                return;
            }

            treeControl.SetNodeText(remove.ID, (int)ListColEn.State,
                AppInfoCollectiveItem.GetString(appInfoCollectiveItem.State));
            treeControl.SetNodeText(remove.ID, (int)ListColEn.Status,
                AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Status));
        }

        /// <summary>
        /// Sets the enabled state of the buttons from the current selection and device data. Info
        /// and Configure require exactly one selected row, and InstallLicense and Uninstall require
        /// at least one. Start and Stop depend on the first selected app's state across devices,
        /// and Configure is visible only when IsSastDevice holds and no CBS device is selected.
        /// </summary>
        private void CheckButtons()
        {
            List<CNode> cNodes = GetSelectedCNodes();
            SetSlaveControlsAlwaysDisabled(new string[] { CIDs.Info, CIDs.Configure }, (cNodes == null || cNodes.Count != 1));

            IDynControl uploadApp = GetSlave(CIDs.UploadApp);
            // Upload is blocked when any device's RCPP capabilities report developer mode. Devices
            // without capabilities, or whose TryGetRcpp fails, count as not in developer mode.
            bool devModeActive = Devices.Any(d => { RcppTools.ConfDeviceCapabilities caps; return d.Capabilities != null && d.Capabilities.TryGetRcpp(out caps) && caps.DeveloperModeEnabled; });
            // Both attributes are set every time, so the button returns to writable with its
            // normal tooltip once developer mode is off.
            uploadApp.SetAttribute("readonly", devModeActive.ToString());
            uploadApp.SetAttribute("tooltip", devModeActive ? tr("Upload not possible when Developer Mode is active") : tr("Upload app..."));

            // Only the first selected row is checked, even when several rows are selected. Its
            // node ID is the AppID set in CreateAppTreeNode.
            string id = "";

            if (cNodes != null && cNodes.Count > 0)
            {
                id = cNodes[0].ID;
            }

            bool startEnabled = false;
            bool stopEnabled = false;

            if (!string.IsNullOrEmpty(id))
            {
                var state = new StringValueContainer();

                foreach (IDevice device in Devices)
                {
                    ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);

                    foreach (AppInfo appInfo in valueCollection.AppInfos)
                    {
                        if (appInfo.AppID == id)
                        {
                            // Adds the state from every device that reports the app, so
                            // disagreement between devices shows up as MultipleValue.
                            state.Value = appInfo.State;
                        }
                    }
                }

                // Stop is enabled only when every reporting device says "Active", and Start only
                // when every one says "Inactive". For example, Active on one device and Inactive
                // on another gives MultipleValue, so both stay disabled; any other single state
                // also disables both.
                if (!state.MultipleValue)
                {
                    if (state.Value == "Active")
                    {
                        stopEnabled = true;
                    }
                    else if (state.Value == "Inactive")
                    {
                        startEnabled = true;
                    }
                }
            }

            SetSlaveControlsAlwaysDisabled(new string[] { CIDs.Start }, !startEnabled);
            SetSlaveControlsAlwaysDisabled(new string[] { CIDs.Stop }, !stopEnabled);
            SetSlaveControlsAlwaysDisabled(new string[] { CIDs.InstallLicense, CIDs.Uninstall },
                (cNodes == null || cNodes.Count == 0));
            SetSlaveControlsVisible(new string[] { CIDs.Configure }, IsSastDevice && !ContainsCBSDevices);
        }

        /// <summary>
        /// Called after each InstallLicense result. When the finished count reaches the number of
        /// devices in the batch, it shows a success message and reloads.
        /// </summary>
        private void CheckInstallLicenses()
        {
            if (m_installLicensesCountFinished == m_installLicensesCount)
            {
                TopMostMessageBox.Show(tr("Licenses successfully installed."), tr("Information"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                ParentLoadValues();
            }
        }

        // Called when onvif device values are received
        // you should check, if the received valuses let to an error.
        public override bool OnValuesReceived(bool successful)
        {
            // Parsing order matters: device IDs, then apps, then the UI rebuild, which reads the
            // parsed collections.
            if (successful)
            {
                ParseGetDeviceId();
                ParseGetsAppsInfo();
                SetReceivedValues();
                return true;
            }
            else
            {
                // On failure, every distinct error collected by RWError is shown in all groups.
                SetErrorMessageInAllGroups(m_errorMessage);
                return false;
            }
        }

        // Called when onvif device values are set
        public override void OnValuesSaved(bool successful)
        {
            // A failed save shows the collected errors and skips the reload.
            if (!successful)
            {
                SetErrorMessageInAllGroups(m_errorMessage);
                return;
            }

            // A successful save reloads so the list reflects the device's new state.
            ParentLoadValues();
        }

        // Read/write error occurred
        public override bool RWError(string id, ValueOptions vo)
        {
            // Empty error messages are not collected.
            if (!string.IsNullOrEmpty(vo.ErrorMessage))
            {
                m_errorMessage.Add(vo.ErrorMessage);
            }

            return false;
        }

        // Set single value.
        public override void SetValue(string id, object val, ValueOptions vo)
        {
            // Handles the result of a single request. InstallLicense results advance the license
            // counter. Uninstall, Activate and Deactivate results schedule a reload one second
            // later, unless events are already keeping the rows current.
            switch (id)
            {
                case "onvif:/AppMgmt/InstallLicense":
                    ++m_installLicensesCountFinished;
                    CheckInstallLicenses();
                    break;
                case "onvif:/AppMgmt/Uninstall":
                case "onvif:/AppMgmt/Activate":
                case "onvif:/AppMgmt/Deactivate":
                    if (!m_eventsRunning)
                    {
                        // Several results in quick succession start the same one-shot timer, so
                        // they trigger one reload instead of one each.
                        m_reloadTimer.Start();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reloads after uninstall, start or stop. While frozen the reload is skipped and not
        /// retried.
        /// </summary>
        private void OnReloadTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_freeze)
            {
                return;
            }

            ParentLoadValues();
        }

        /// <summary>
        /// Applies AppMgmt event notifications from one device to that device's data and rows.
        /// Frozen pages and null responses are ignored. Otherwise events are marked as running even
        /// when the device has no collection.
        /// </summary>
        protected override void EventManagerPullMessagesReceived(OnvifEventManager sender, OEPullMessagesResponse response)
        {
            if (m_freeze || response == null)
            {
                return;
            }

            // From this point on, SetValue and OnUploadApp stop triggering their own reloads.
            m_eventsRunning = true;
            ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(sender.Device);

            if (valueCollection == null)
            {
                return;
            }

            foreach (OENotificationMessage notificationMessage in response.NotificationMessages)
            {
                EventItem eventItem = null;

                // The AppID is taken from the first Source item named "AppID". A notification
                // without one is skipped.
                foreach (StringPairObject pairObject in notificationMessage.Source)
                {
                    if (pairObject.Name == "AppID")
                    {
                        eventItem = new EventItem(pairObject.Value);
                        break;
                    }
                }

                if (eventItem != null)
                {
                    // State and Status come from the data items; a missing item leaves that field
                    // empty.
                    foreach (StringPairObject item in notificationMessage.Data.SimpleItems)
                    {
                        switch (item.Name)
                        {
                            case "State":
                                eventItem.State = item.Value;
                                break;
                            case "Status":
                                eventItem.Status = item.Value;
                                break;
                        }
                    }

                    AppInfo appInfo = valueCollection.GetdAppInfo(eventItem.AppID);

                    // An app this device has not reported before gets a new row. A known app
                    // updates its row and buttons only when State or Status changed.
                    if (appInfo == null)
                    {
                        AddAppTreeNode(eventItem, valueCollection);
                    }
                    else
                    {
                        if (eventItem.State != appInfo.State || eventItem.Status != appInfo.Status)
                        {
                            appInfo.State = eventItem.State;
                            appInfo.Status = eventItem.Status;
                            UpdateTreeNode(eventItem);
                            CheckButtons();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a details dialog for exactly one selected app, with one row per field and child
        /// rows for licenses and privileges. Values that differ between devices are shown with the
        /// "multiple" text.
        /// </summary>
        private void OnInfo()
        {
            List<AppInfoCollectiveItem> appInfoCollectiveItems = GetSelectedAppInfo();

            if (appInfoCollectiveItems == null || appInfoCollectiveItems.Count != 1)
            {
                return;
            }

            AppInfoCollectiveItem appInfoCollectiveItem = appInfoCollectiveItems[0];

            // The selected row's Tag was not an AppInfoCollectiveItem.
            if (appInfoCollectiveItem == null)
            {
                return;
            }

            var treeViewDialog = new TreeViewDialog(true);
            treeViewDialog.Height = 600;
            treeViewDialog.Width = 1000;
            treeViewDialog.Text = AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Name);

            var listViewNode = new DBTreeListViewNode(tr("App ID"));
            listViewNode.AddCell(appInfoCollectiveItem.AppID);
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Name"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Name));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Version"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Version));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Licenses"));
            listViewNode.Expand();
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            foreach (KeyValuePair<string, LicensesValidCollectiveItem> pair in appInfoCollectiveItem.Licenses.Valid)
            {
                var listViewNode2 = new DBTreeListViewNode(tr("Name"));
                listViewNode2.Expand();
                // A license is marked as not on all devices when its validity was reported fewer
                // times than the app itself. For example, with the app on 3 devices and the
                // license on 2, ValidFrom.ValueCount is 2 and Name.ValueCount is 3.
                string info = (pair.Value.ValidFrom.ValueCount != appInfoCollectiveItem.Name.ValueCount) ? tr("(Not available for all devices)") : "";
                listViewNode2.AddCell(string.Format("{0} {1}", pair.Key, info));
                treeViewDialog.TreeListView.AddNode(listViewNode, listViewNode2, true);

                var listViewNode3 = new DBTreeListViewNode(tr("Valid from"));
                listViewNode3.AddCell(AppInfoCollectiveItem.GetString(pair.Value.ValidFrom));
                treeViewDialog.TreeListView.AddNode(listViewNode2, listViewNode3, true);

                listViewNode3 = new DBTreeListViewNode(tr("Valid until"));
                listViewNode3.AddCell(AppInfoCollectiveItem.GetString(pair.Value.ValidUntil));
                treeViewDialog.TreeListView.AddNode(listViewNode2, listViewNode3, true);
            }

            listViewNode = new DBTreeListViewNode(tr("Privileges"));
            listViewNode.Expand();
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            foreach (KeyValuePair<string, int> pair in appInfoCollectiveItem.Privileges.Privileges)
            {
                var listViewNode2 = new DBTreeListViewNode(tr("Name"));
                // Same check for privileges, using the occurrence count from
                // PrivilegesCollectiveContainer.
                string info = (pair.Value != appInfoCollectiveItem.Name.ValueCount) ? tr("(Not available for all devices)") : "";
                listViewNode2.AddCell(string.Format("{0} {1}", pair.Key, info));
                treeViewDialog.TreeListView.AddNode(listViewNode, listViewNode2, true);
            }

            listViewNode = new DBTreeListViewNode(tr("Installation date"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.InstallationDate));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Last update"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.LastUpdate));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("State"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.State));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Status"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Status));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Autostart"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Autostart));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Website"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.Website));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Open source"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.OpenSource));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Backup/restore of app configuration"));

            // Only whether the configuration text is present is shown, not the text itself: any
            // non-empty value reads Yes.
            string configuration;

            if (appInfoCollectiveItem.Configuration.MultipleValue)
            {
                configuration = tr("Multiple");
            }
            else
            {
                configuration = string.IsNullOrEmpty(appInfoCollectiveItem.Configuration.Value) ? tr("No") : tr("Yes");
            }

            listViewNode.AddCell(configuration);
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            listViewNode = new DBTreeListViewNode(tr("Interface description"));
            listViewNode.AddCell(AppInfoCollectiveItem.GetString(appInfoCollectiveItem.InterfaceDescription));
            treeViewDialog.TreeListView.AddNode(null, listViewNode, true);

            treeViewDialog.ShowDialog();
        }

        /// <summary>
        /// Sends Activate or Deactivate for the selected apps. Each device gets requests only for
        /// the selected apps it has reported, devices with none are left out, and the whole batch
        /// goes out in one SaveValues call. Results arrive in SetValue and OnValuesSaved.
        /// </summary>
        private void OnStartStopApp(string cid)
        {
            List<AppInfoCollectiveItem> appInfoCollectiveItems = GetSelectedAppInfo();

            if (appInfoCollectiveItems == null || appInfoCollectiveItems.Count == 0)
            {
                return;
            }

            var dicDeviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();
            // The AppMgmt namespace prefix is used to name the AppID element in the request body.
            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.AppMgmt);
            string operation = cid == CIDs.Start ? "onvif:/AppMgmt/Activate" : "onvif:/AppMgmt/Deactivate";

            foreach (IDevice device in Devices)
            {
                // The collection is used without a null check, so each selected device needs one
                // from the last load.
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                var deviceValueRequests = new List<DeviceValueRequest>();

                foreach (AppInfoCollectiveItem appInfoCollectiveItem in appInfoCollectiveItems)
                {
                    if (valueCollection.GetdAppInfo(appInfoCollectiveItem.AppID) == null)
                    {
                        continue;
                    }

                    var deviceValueRequest = new DeviceValueRequest(operation,
                        OnvifRules.CreateXmlNode(prefix + ":AppID", appInfoCollectiveItem.AppID),
                        m_onvifBaseControl.IDynControl.GetValueOptions(appInfoCollectiveItem.AppID));
                    deviceValueRequests.Add(deviceValueRequest);
                }

                if (deviceValueRequests.Count > 0)
                {
                    dicDeviceValueRequests.Add(device, deviceValueRequests);
                }
            }

            // Nothing is sent when no selected app exists on any device.
            if (dicDeviceValueRequests.Count > 0)
            {
                m_onvifBaseControl.SaveValues(dicDeviceValueRequests);
            }
        }

        /// <summary>
        /// Sends InstallLicense for the selected apps on each device that has them. When every
        /// device passes IsSstDevice, no license text is asked for and an empty License value is
        /// sent. Otherwise the user must enter a license; cancelling or entering nothing aborts.
        /// </summary>
        private void OnInstallLicense()
        {
            List<AppInfoCollectiveItem> appInfoCollectiveItems = GetSelectedAppInfo();

            if (appInfoCollectiveItems == null || appInfoCollectiveItems.Count == 0)
            {
                return;
            }

            string license = "";
            bool isSst = false;

            // isSst ends true only when every device matches; the first non-matching device stops
            // the loop, and an empty selection leaves it false.
            foreach (IDevice device in Devices)
            {
                if (DynLayoutTools.IsSstDevice(device))
                {
                    isSst = true;
                }
                else
                {
                    isSst = false;
                    break;
                }
            }

            if (!isSst)
            {
                var stringInputDialog = new StringInputDialog("", tr("License"), tr("Install License"));
                stringInputDialog.TopMost = true;

                if (stringInputDialog.ShowDialog() == DialogResult.OK)
                {
                    license = stringInputDialog.Value;
                }

                // The dialog is disposed after its value has been read.
                stringInputDialog.Dispose();

                if (string.IsNullOrEmpty(license))
                {
                    return;
                }
            }

            var dicDeviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();
            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.AppMgmt);

            foreach (IDevice device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                var deviceValueRequests = new List<DeviceValueRequest>();

                foreach (AppInfoCollectiveItem appInfoCollectiveItem in appInfoCollectiveItems)
                {
                    if (valueCollection.GetdAppInfo(appInfoCollectiveItem.AppID) == null)
                    {
                        continue;
                    }

                    deviceValueRequests.Add(new DeviceValueRequest("onvif:/AppMgmt/InstallLicense",
                        OnvifRules.CreateXmlNode(prefix + ":AppID", appInfoCollectiveItem.AppID) +
                        OnvifRules.CreateXmlNode(prefix + ":License", license), null));
                }

                if (deviceValueRequests.Count > 0)
                {
                    dicDeviceValueRequests.Add(device, deviceValueRequests);
                }
            }

            if (dicDeviceValueRequests.Count > 0)
            {
                // The expected count is the number of devices in the batch, and the finished count
                // is reset so CheckInstallLicenses compares against this batch only.
                m_installLicensesCount = dicDeviceValueRequests.Count;
                m_installLicensesCountFinished = 0;
                m_onvifBaseControl.SaveValues(dicDeviceValueRequests);
            }
        }

        /// <summary>
        /// Uploads a chosen file to each device that advertises an AppMgmt.UploadPath. A device
        /// lacking that capability or an OnvifDeviceClass is left out. The file goes as a multipart
        /// part named "file" with its file name and octet-stream content type, and a successful
        /// dialog reloads unless events are running.
        /// </summary>
        private void OnUploadApp()
        {
            string fileName = FileTools.ShowOpenFileDialog(null, tr("Choose App File to Upload"),
                tr("App file") + " (*.*)|*.*");

            // An empty result means the file dialog was cancelled.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            var taskOptionss = new Dictionary<IDevice, NetworkDataTransferDialog.TaskOptions>();

            foreach (IDevice device in Devices)
            {
                // The null-conditional returns null when the device has no OnvifDeviceClass, which
                // skips the device like a missing upload path.
                string url = device.OnvifDeviceClass?.ServiceCapabilities.Get("AppMgmt.UploadPath");

                if (url != null)
                {
                    taskOptionss.Add(device, new NetworkDataTransferDialog.TaskOptions(url));
                }
            }

            var networkDataTransferDialog = new NetworkDataTransferDialog();
            networkDataTransferDialog.Text = string.Format(tr("App Upload, File \"{0}\""), PathFileTools.GetFileName(fileName, true));
            networkDataTransferDialog.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;
            networkDataTransferDialog.TransferOptions.MimeInfo = new MimeInfo();
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentDisposition("filename",
                PathFileTools.GetFileName(fileName, true));
            networkDataTransferDialog.TransferOptions.MimeInfo.AddContentType("application/octet-stream");
            networkDataTransferDialog.TransferOptions.UploadFile = new TargetFile(PathFileTools.GetFileName(fileName, true),
                PathFileTools.GetPath(fileName, true, true), -1, 0);
            networkDataTransferDialog.SetDevices(taskOptionss);
            // The dialog is shown even when no device got transfer options.
            DialogResult dialogResult = networkDataTransferDialog.ShowDialog(null);
            networkDataTransferDialog.Dispose();

            if (dialogResult == DialogResult.OK && !m_eventsRunning)
            {
                ParentLoadValues();
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends Uninstall for each selected app on every device that
        /// has reported it, as one batch. The list is refreshed later by the reload timer or by
        /// events.
        /// </summary>
        private void OnUninstall()
        {
            List<AppInfoCollectiveItem> appInfoCollectiveItems = GetSelectedAppInfo();

            if (appInfoCollectiveItems == null || appInfoCollectiveItems.Count == 0)
            {
                return;
            }

            var dialogResult = TopMostMessageBox.Show(tr("Do you want to uninstall the selected app(s)?"),
                tr("Uninstall App"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (dialogResult != DialogResult.Yes)
            {
                return;
            }

            var dicDeviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();
            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.AppMgmt);

            foreach (IDevice device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                var deviceValueRequests = new List<DeviceValueRequest>();

                foreach (AppInfoCollectiveItem appInfoCollectiveItem in appInfoCollectiveItems)
                {
                    if (valueCollection.GetdAppInfo(appInfoCollectiveItem.AppID) == null)
                    {
                        continue;
                    }

                    deviceValueRequests.Add(new DeviceValueRequest("onvif:/AppMgmt/Uninstall",
                        OnvifRules.CreateXmlNode(prefix + ":AppID", appInfoCollectiveItem.AppID), null));
                }

                if (deviceValueRequests.Count > 0)
                {
                    dicDeviceValueRequests.Add(device, deviceValueRequests);
                }
            }

            if (dicDeviceValueRequests.Count > 0)
            {
                m_onvifBaseControl.SaveValues(dicDeviceValueRequests);
            }
        }

        /// <summary>
        /// Opens the web configuration page of the first selected app. It runs only when exactly
        /// one device is selected. The device URL keeps its other parts, but the protocol becomes
        /// https, the port 8443 and the path "/app/" followed by the AppID.
        /// </summary>
        private void OnConfigure()
        {
            List<AppInfoCollectiveItem> appInfoCollectiveItems = GetSelectedAppInfo();

            if (appInfoCollectiveItems == null || appInfoCollectiveItems.Count == 0)
            {
                return;
            }

            if (Devices.Count() != 1)
            {
                return;
            }

            var url = new RcppTools.Url(Devices.First().URL.URL);
            url.Protocol = "https";
            url.Port = 8443;
            url.Suffix = string.Format("/app/{0}", appInfoCollectiveItems[0].AppID);
            DeviceTools.ShowInWebBrowser(url.URL);
        }

        #endregion
    }
}
