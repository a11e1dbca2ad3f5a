/*
 * Binds a group of access fields (IP, protocol, port, user name and password) on a dynamic layout
 * page to the URLs stored for the selected devices in the system configuration database. Child
 * fields announce themselves through RegisterControl by key. Until a field arrives, the lazy
 * getters hand out cached placeholder DummyDynControl objects, so load, save and reset can read
 * them without null checks. LoadValues fills the fields from each selected SCDevice URL, or from
 * the matching SCiSCSI storage entry when iSCSI is involved, with m_init set so protocol change
 * handling stays quiet. SaveValues writes the edited fields back into each URL, queues the
 * database updates in an SCAddRemoveItemsCollection and starts it. The collection's reply is
 * handled on the DeviceManager's synchronizing object, where it clears the change flags and
 * reloads the affected devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Layout control registered under the name "deviceaccess" (see GetClassInfo); it coordinates
    /// its registered child fields and keeps per-instance state for one selection of devices.
    /// </summary>
    public class DeviceAccess : DynControlManager<object>
    {
        /// <summary>
        /// Children added through AddControl; AddControl and RemoveControl keep the list free of
        /// duplicates.
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();

        private const string IP = "IP";
        private const string ProtocolKey = "Protocol";
        private const string PortKey = "Port";
        private const string UserKey = "User";
        private const string PasswordKey = "Password";

        /// <summary>
        /// Holds the registered protocol field; null until RegisterControl sees the "Protocol" key,
        /// and null again after DeregisterControl removes it.
        /// </summary>
        private IDynControl m_protocol;

        /// <summary>
        /// Returns the protocol control.
        /// </summary>
        private IDynControl Protocol
        {
            get
            {
                // Without a registered field, a placeholder is created and cached so callers never
                // get null; RegisterControl later replaces it with the real field.
                if (m_protocol == null)
                {
                    m_protocol = new DummyDynControl(Info);
                }
                return m_protocol;
            }
        }

        private IDynControl m_port;

        /// <summary>
        /// Returns the port control.
        /// </summary>
        private IDynControl Port
        {
            get
            {
                if (m_port == null)
                {
                    m_port = new DummyDynControl(Info);
                }
                return m_port;
            }
        }

        private IDynControl m_textBoxUserName;

        /// <summary>
        /// Returns the user name control.
        /// </summary>
        private IDynControl TextBoxUserName
        {
            get
            {
                if (m_textBoxUserName == null)
                {
                    m_textBoxUserName = new DummyDynControl(Info);
                }
                return m_textBoxUserName;
            }
        }

        private IDynControl m_password;

        /// <summary>
        /// Returns the password control.
        /// </summary>
        private IDynControl Password
        {
            get
            {
                if (m_password == null)
                {
                    m_password = new DummyDynControl(Info);
                }
                return m_password;
            }
        }

        /// <summary>
        /// The IP field has no placeholder, so every use goes through a null check or the ?.
        /// operator.
        /// </summary>
        private IDynControl m_ip;

        #region IValueProperties Members

        /// <summary>
        /// Sets/Reads the value of the m_dispose field.
        /// </summary>
        private bool m_dispose;

        #endregion

        #region IValueProperties Members

        /// <summary>
        /// Sets/Reads the value of the DisposeProperty property.
        /// </summary>
        public bool DisposeProperty
        {
            // Read by OnInitialValuesLoaded, which skips its reload when this is true.
            get { return m_dispose; }
            set { m_dispose = value; }
        }

        #endregion

        /// <summary>
        /// Called when the value of a child control changed.
        /// </summary>
        /// <param name="iDynControl">The i dyn control.</param>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Raised by a child field; the target part of the child's ID decides whether the port
            // values must be rebuilt first.
            if (iDynControl == null)
            {
                return;
            }
            // The port values are rebuilt before the parent is notified, so listeners already see
            // the new port; OnProtocolChanged does nothing while m_init is set, which keeps loads
            // and resets from clearing the port.
            if (ControlManagerTools.GetTarget(iDynControl.Info.ID) == "Protocol")
            {
                OnProtocolChanged(null);
            }
            SendEventValueChanged();
            IsValueChanged = true;
        }

        #region ControlManagerBase Members

        /// <summary>
        /// Registers the control.
        /// </summary>
        /// <param name="iDynControl">The i dyn control.</param>
        /// <param name="attibuteName">Name of the attibute.</param>
        /// <param name="key">The key.</param>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (iDynControl == null)
            {
                return;
            }

            base.RegisterControl(iDynControl, attibuteName, key);

            // Removes the NotMultihostDevice bit from the child's disable conditions, as the
            // constructor does for this control itself.
            iDynControl.DisableCondition &= ~DisableConditionEnum.NotMultihostDevice;

            // Keys match exactly and case-sensitively, and unknown keys are handled only by the
            // base class. A field that arrives after DisableProtocolGroup or DisableUserName was
            // set is hidden here, because the setters could only reach the placeholder at that
            // time. The password field is never hidden.
            switch (key)
            {
                case "IP":
                    m_ip = iDynControl;
                    break;
                case "Protocol":
                    {
                        if (m_disableProtocolGroup)
                        {
                            iDynControl.Visible = false;
                        }
                        m_protocol = iDynControl;
                    }
                    break;
                case "Port":
                    {
                        if (m_disableProtocolGroup)
                        {
                            iDynControl.Visible = false;
                        }
                        m_port = iDynControl;
                    }
                    break;
                case "User":
                    {
                        if (m_disableUserName)
                        {
                            iDynControl.Visible = false;
                        }
                        m_textBoxUserName = iDynControl;
                        break;
                    }
                case "Password":
                    m_password = iDynControl;
                    break;
            }
        }

        /// <summary>
        /// Deregisters the control.
        /// </summary>
        /// <param name="iDynControl">The i dyn control.</param>
        /// <param name="attibuteName">Name of the attibute.</param>
        /// <param name="key">The key.</param>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            // Each field is cleared only when the stored reference is the control being removed,
            // so deregistering a stale control leaves a newer registration in place. The getters
            // used for the comparison create a placeholder when none exists, and that placeholder
            // never equals a real control.
            if (key == "IP")
            {
                if (m_ip == iDynControl)
                {
                    m_ip = null;
                    return;
                }
            }
            if (key == "Protocol")
            {
                if (Protocol == iDynControl)
                {
                    m_protocol = null;
                    return;
                }
            }
            if (key == "Port")
            {
                if (Port == iDynControl)
                {
                    m_port = null;
                    return;
                }
            }
            if (key == "User")
            {
                if (TextBoxUserName == iDynControl)
                {
                    m_textBoxUserName = null;
                    return;
                }
            }
            if (key == "Password")
            {
                if (Password == iDynControl)
                {
                    m_password = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Translates the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static string tr(string text)
        {
            // Looks up text under the "DeviceAccess" context; the static MultipleUsersText also
            // uses it when the type initializes.
            return Britetec.Translator.Translate("DeviceAccess", text);
        }

        #region IValueProperties Members

        /// <summary>
        /// Determines whether the data is valid.
        /// </summary>
        public override bool IsValidData()
        {
            bool flgRet = true;

            // The IP field's own check runs only when it shows a single value; the base check runs
            // in every case.
            if (m_ip != null && m_ip.MultipleValue == false)
            {
                flgRet = m_ip.IsValidData();
            }
            return flgRet && base.IsValidData();
        }

        #endregion

        /// <summary>
        /// Gets the class info.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Creates the web dyn control.
        /// </summary>
        /// <param name="a">The attributes.</param>
        /// <returns></returns>
        public static IDynControl CreateWebDynControlParams(Attributes a)
        {
            return null;
        }

        /// <summary>
        /// Gets the class info.
        /// </summary>
        /// <returns></returns>
        public static ClassInfo GetClassInfo()
        {
            // Built once and cached in the static field. Both the desktop factory and the web
            // factory create a plain DeviceAccess and ignore the attributes.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("deviceaccess");
                m_classInfo.createControl = m_classInfo.createWebControl =
                             new ClassInfo.CreateControlDelegate((a) => { return new DeviceAccess(); });
            }
            return m_classInfo;
        }

        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public override object Get(string key)
        {
            // The keys here are lower-case, unlike the registration keys, and any other key yields
            // null. With no field registered, the placeholder's value is returned.
            switch (key)
            {
                case "user":
                    return TextBoxUserName.ValueString;
                case "password":
                    return Password.ValueString;
            }
            return null;
        }

        /// <summary>
        /// Computed once when the type initializes, so the text follows the translation active at
        /// that time.
        /// </summary>
        static string MultipleUsersText = tr("Not all devices support user 'live'.");

        /// <summary>
        /// Sets the attribute.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="val">The val.</param>
        public override void SetAttribute(string key, string val)
        {
            // The base class sees every attribute first; the switch then picks out this control's
            // own options.
            base.SetAttribute(key, val);

            switch (key)
            {
                case "sctarget":
                    // Enum.TryParse matches case-sensitively. A value it rejects leaves SCTarget
                    // unchanged, and SCTarget starts as SCNodeType.device.
                    SCNodeType scType;
                    if (Enum.TryParse(val, out scType))
                    {
                        SCTarget = scType;
                    }
                    break;
                // Assigned through the property so the protocol and port fields are hidden or
                // shown at once.
                case "disableprotocolgroup":
                    DisableProtocolGroup = DynLayoutTools.ToBool(val);
                    break;
                case "disablestandardprot":
                    m_disableStandardProt = DynLayoutTools.ToBool(val);
                    break;
                case "disablehttp":
                    m_disableHTTP = DynLayoutTools.ToBool(val);
                    break;
                case "disablehttps":
                    m_disableHTTPS = DynLayoutTools.ToBool(val);
                    break;
                case "defaultusernames":
                    m_showDefaulUserNames = DynLayoutTools.ToBool(val);
                    break;
                case "disableusername":
                    DisableUserName = DynLayoutTools.ToBool(val);
                    break;
                // This key is written in mixed case, unlike the others, and the switch compares it
                // exactly.
                case "disablePortSelection":
                    m_disablePortSelection = DynLayoutTools.ToBool(val);
                    break;
                // When set, LoadValuesDevices offers a none entry and shows "none" as every
                // device's protocol.
                case "vmprotocolnone":
                    m_vmPotocolNone = DynLayoutTools.ToBool(val);
                    break;
            }
        }

        #region IDynParentControl Members

        /// <summary>
        /// Gets the child controls.
        /// </summary>
        /// <value>The child controls.</value>
        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        /// <summary>
        /// Adds the control.
        /// </summary>
        /// <param name="control">The control.</param>
        public void AddControl(IDynControl control)
        {
            // Contains runs before Add, so adding the same control twice keeps a single entry.
            if (m_childControls.Contains(control) == false)
            {
                m_childControls.Add(control);
            }
        }

        /// <summary>
        /// Removes the control.
        /// </summary>
        /// <param name="control">The control.</param>
        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        #endregion

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <value>The devices.</value>
        IEnumerable<IDevice> Devices
        {
            get
            {
                // Read from the parent's resource view on every call, so it can change between a
                // load and a save; SaveValues and LoadValues check it for null before using it.
                return Info.IDynParentControl.IResourceView.Targets.Devices;
            }
        }

        private List<SCDevice> m_scDevices = null;
        /// <summary>
        /// Gets the sc devices.
        /// </summary>
        /// <value>The sc devices.</value>
        List<SCDevice> ScDevices
        {
            get
            {
                // Built on first use and never rebuilt in this class, so later changes to the
                // selection do not show up here.
                if (m_scDevices == null)
                {
                    m_scDevices = new List<SCDevice>();

                    // A fixed-root configuration contributes all of its devices; otherwise only
                    // the selected tree nodes count.
                    if (Info.IDynParentControl.IResourceView.CurrentISystemConfig is FixedRootSystemConfig)
                    {
                        m_scDevices.AddRange(Info.IDynParentControl.IResourceView.CurrentISystemConfig.SCDeviceCollection.Devices);
                    }
                    else
                    {
                        foreach (SCTreeNode scTreeNode in Info.IDynParentControl.IResourceView.Targets.TreeNodes)
                        {
                            SCDevice scDevice = scTreeNode.ScElement as SCDevice;
                            // A node that is not itself an SCDevice but carries a device is
                            // resolved through that device's URL ID; nodes with neither are
                            // skipped.
                            if (scDevice == null && scTreeNode.Device != null)
                            {
                                scDevice = Info.IDynParentControl.IResourceView.CurrentISystemConfig.GetDeviceByUrlID(scTreeNode.Device.URL.ID);
                            }
                            if (scDevice != null)
                            {
                                m_scDevices.Add(scDevice);
                            }
                        }
                    }
                }
                return m_scDevices;
            }
        }

        /// <summary>
        /// Queue of database writes built by the save methods; the constructor wires its reply
        /// event to SCAddRemoveItemsCollectionReply.
        /// </summary>
        SCAddRemoveItemsCollection m_scAddRemoveItemsCollection = new SCAddRemoveItemsCollection();
        /// <summary>
        /// False while a save is building its queue; LoadValues treats false as an error and sets
        /// it back to true.
        /// </summary>
        bool m_canLoadValues = true;

        protected delegate void SCAddRemoveItemsCollectionReplyDelegate(SCAddRemoveItemsCollection instance, bool success);

        /// <summary>
        /// True while fields are being filled or reset, so OnProtocolChanged ignores the value
        /// changes this causes.
        /// </summary>
        bool m_init;
        bool m_showDefaulUserNames = true;
        VJAuthenticationUserEnum m_users;
        /// <summary>
        /// Rcpp devices whose URL a save changed; the next LoadValuesDevices asks DeviceManager to
        /// load their initial values and then clears the list.
        /// </summary>
        List<IDevice> m_deviceListLoadInitialVal = new List<IDevice>();
        /// <summary>
        /// Devices that DeviceManager reloads after a successful write; only Reset clears this
        /// list.
        /// </summary>
        List<IDevice> m_devicesToSCCheck = new List<IDevice>();
        StringCollection m_urlToSave = new StringCollection();

        bool m_disableProtocolGroup;
        bool m_disableStandardProt;
        bool m_disableHTTP;
        bool m_disableHTTPS;
        bool m_disablePortSelection;

        bool m_supportHttps;
        bool m_vmPotocolNone;
        bool m_disableUserName;
        /// <summary>
        /// Counts saved URL changes on storage manager family devices; when it is above zero, a
        /// successful reply reconnects the child server. Reset sets it back to zero.
        /// </summary>
        int m_changedDBServerCount;

        /// <summary>
        /// Sets/Reads the value of the SCNodeType property.
        /// </summary>
        public SCNodeType SCTarget
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        /// <summary>
        /// Sets/Reads the value of the InitProp property.
        /// </summary>
        public bool InitProp
        {
            get { return m_init; }
            set { m_init = value; }
        }

        /// <summary>
        /// Sets/Reads the value of the MultipleValue property (see <seealso cref="IValueProperties.MultipleValue"/>).
        /// </summary>
        public override bool MultipleValue
        {
            // True as soon as any of the four fields shows differing values across devices; the IP
            // field is not part of this check.
            get
            {
                return Protocol.MultipleValue || Port.MultipleValue || TextBoxUserName.MultipleValue || Password.MultipleValue;
            }
            set
            {

            }
        }

        SCNodeType m_mode = SCNodeType.device;

        /// <summary>
        /// Reads the username text.
        /// </summary>
        public string UsernameString
        {
            get
            {
                return TextBoxUserName.ValueString;
            }
        }

        /// <summary>
        /// Reads the password text.
        /// </summary>
        public string PasswordString
        {
            get
            {
                return Password.ValueString;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAccess"/> class.
        /// </summary>
        public DeviceAccess()
        {
            // Removes NotMultihostDevice from this control's own disable conditions and turns off
            // the base class's auto save.
            DisableCondition &= ~DisableConditionEnum.NotMultihostDevice;
            SupportAutoSave = false;
            // Starts in init mode, so protocol changes that arrive before the first load are
            // ignored.
            m_init = true;
            m_scAddRemoveItemsCollection.reply += new SCAddRemoveItemsCollection.ReplyDelegate(SCAddRemoveItemsCollectionReply);
        }

        /// <summary>
        /// Saves the values iscsi.
        /// </summary>
        protected void SaveValuesIscsi()
        {
            ISystemConfig sc = Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            m_canLoadValues = false;
            List<SCiSCSI> iscsiRootElements = new List<SCiSCSI>();
            // The set is expanded beyond the selection below. For every selected iSCSI device, all
            // drives of its controller and the controller itself are added, so a credential change
            // reaches the whole controller.
            HashSet<IscsiDevice> iscsiDevices = new HashSet<IscsiDevice>(Devices.Where(d => d is IscsiDevice).Cast<IscsiDevice>());

            // Iterates a snapshot taken with ToArray because the set grows inside the loop, and
            // adding to a HashSet while enumerating it would throw.
            foreach (IscsiDevice iscsiDevice in iscsiDevices.ToArray())
            {
                foreach (IscsiDevice drive in iscsiDevice.Controller.Drives)
                {
                    if (iscsiDevices.Contains(drive) == false)
                    {
                        iscsiDevices.Add(drive);
                    }
                }
                if (iscsiDevices.Contains(iscsiDevice.Controller) == false)
                {
                    iscsiDevices.Add(iscsiDevice.Controller);
                }
            }

            foreach (IscsiDevice iscsiDevice in iscsiDevices)
            {
                // Devices without Data are skipped; the rest are matched to their SCiSCSI storage
                // entry through the IP held in their iSCSI database info.
                if (iscsiDevice.Data != null)
                {
                    var x = sc.SCStorageCollection.GetById(iscsiDevice.Data.IscsiDbInfo.ip) as SCiSCSI;
                    if (x != null)
                    {
                        iscsiRootElements.Add(x);
                    }
                }
            }

            // With no matching storage entry, nothing is queued and ReadWriteError is set; the
            // load flag is restored first so a later load can still run.
            if (iscsiRootElements.Count == 0)
            {
                m_canLoadValues = true;
                ReadWriteError = true;
                return;
            }

            // Each device in the expanded set takes the new value, in its in-memory config and its
            // URL, only for the field that was actually edited.
            if (TextBoxUserName.IsValueChanged || Password.IsValueChanged)
            {
                foreach (IscsiDevice iscsi in iscsiDevices)
                {
                    if (TextBoxUserName.IsValueChanged)
                    {
                        if (iscsi.IscsiConfig != null)
                        {
                            iscsi.IscsiConfig.User = TextBoxUserName.ValueString;
                        }
                        iscsi.URL.Username = TextBoxUserName.ValueString;
                    }
                    if (Password.IsValueChanged)
                    {
                        if (iscsi.IscsiConfig != null)
                        {
                            iscsi.IscsiConfig.Password = SecureStringTools.SecureString(Password.ValueString, false);
                        }
                        iscsi.URL.Password = Password.ValueString;
                    }
                }

                // One credential update is queued per storage entry. A field that shows mixed
                // values keeps that entry's stored user or password, so only the edited side
                // changes.
                foreach (SCiSCSI iscsiRootElement in iscsiRootElements)
                    m_scAddRemoveItemsCollection.AddItemUpdateIscsiCredentials(
                        sc.ID,
                        TextBoxUserName.MultipleValue ? iscsiRootElement.User : TextBoxUserName.ValueString,
                        Password.MultipleValue ? iscsiRootElement.SecurePassword : SecureStringTools.SecureString(Password.ValueString, false),
                        iscsiRootElement);
            }

            // Collects the controllers of the selected devices, plus expanded devices that have no
            // controller. After Distinct, the reply handler reloads them once the write succeeds.
            List<IscsiDevice> iscsiControllers = Devices
                .Where(d => d is IscsiDevice).Cast<IscsiDevice>()
                .Where(d => d.Controller != null)
                .Select(d => d.Controller).ToList();

            iscsiControllers.AddRange(iscsiDevices.Where(d => d.Controller == null));

            iscsiControllers = iscsiControllers.Distinct().ToList();
            m_devicesToSCCheck.AddRange(iscsiControllers);

            m_canLoadValues = true;
            // The outcome is reported through the reply event, which
            // SCAddRemoveItemsCollectionReply handles.
            m_scAddRemoveItemsCollection.Start();
        }
        
        /// <summary>
        /// Saves the values.
        /// </summary>
        public override void SaveValues()
        {
            // The write queue and the pending Rcpp list are emptied before anything is added, so
            // every save starts from nothing.
            SetState(ControlState.Saving);
            m_scAddRemoveItemsCollection.Init();

            m_deviceListLoadInitialVal.Clear();

            m_canLoadValues = false;

            if (Devices == null)
            {
                return;
            }

            // iSCSI handling wins whenever SCTarget is iscsi or any selected device is an
            // IscsiDevice, even in a mixed selection.
            if (m_mode == SCNodeType.iscsi || Devices.Any(d => d is IscsiDevice))
            {
                SaveValuesIscsi();
                return;
            }

            SaveValuesDevices();
        }

        private void SaveValuesDevices()
        {
            ISystemConfig sc = Info.IDynParentControl.IResourceView.CurrentISystemConfig;

            if (sc == null)
            {
                m_canLoadValues = true;
                ReadWriteError = true;
                return;
            }

            // Each database entry is matched to a selected device, and when exactly one device is
            // selected it is used if the match fails. A single unmatched entry stops the save with
            // an error, and nothing queued so far is started.
            foreach (SCDevice sccDevice in ScDevices)
            {
                IDevice device = GetDevice(sccDevice);
                if (device == null && Devices.Count() == 1)
                {
                    device = Devices.First();
                }
                if (device == null || sccDevice == null || sccDevice.UpdatableURL == null)
                {
                    m_canLoadValues = true;
                    SetStatus(ControlStatus.Error, "Error looking up device");
                    return;
                }

                Url updatableUrl = sccDevice.UpdatableURL;
                // The stored URL is cloned so the edited URL can be compared with it afterwards
                // and unchanged entries skipped.
                Url oldUrl = sccDevice.URL.Clone();

                // The address is written only when exactly one device is selected, the IP was
                // edited and the port shows a single value.
                if (m_ip != null && m_ip.IsValueChanged && Port.MultipleValue == false && Devices.Count() == 1)
                {
                    updatableUrl.DomainName = string.Empty;
                    // An IPv6 address gets the brackets a URL needs unless the user already typed
                    // them, so fe80::1 becomes [fe80::1].
                    if (NetUtil.IsValidIpAddressV6(m_ip.ValueString) && m_ip.ValueString[0] != '[')
                    {
                        updatableUrl.IpAddress = string.Format("[{0}]", m_ip.ValueString);
                    }
                    else
                    {
                        updatableUrl.IpAddress = m_ip.ValueString;
                    }
                    // If IpAddress reads back empty after the assignment, the entered text is
                    // stored as the domain name instead.
                    if (string.IsNullOrEmpty(updatableUrl.IpAddress))
                    {
                        updatableUrl.IpAddress = string.Empty;
                        updatableUrl.DomainName = m_ip.ValueString;
                    }
                }

                // Any value other than http, https or none falls to the default case, which gives
                // h323 for HD6DualH323 devices and rcpp for every other device; none clears the
                // protocol.
                if (Protocol.IsValueChanged && !Port.MultipleValue)
                {
                    switch (Protocol.ValueString)
                    {
                        case "http":
                            updatableUrl.Protocol = "http";
                            break;
                        case "https":
                            updatableUrl.Protocol = "https";
                            break;
                        case "none":
                            updatableUrl.Protocol = "";
                            break;
                        default:
                            updatableUrl.Protocol = device.Type == DeviceType.HD6DualH323 ? "h323" : "rcpp";
                            break;
                    }
                }

                // The user name is written whenever it shows a single value, edited or not. The
                // password is written only when edited, so the masked text shown after a load is
                // never written back.
                if ((DisableUserName == false) && (TextBoxUserName != null) && (TextBoxUserName.MultipleValue == false))
                {
                    updatableUrl.Username = TextBoxUserName.ValueString;
                }
                if (Password.IsValueChanged)
                {
                    updatableUrl.Password = Password.ValueString;
                }

                // A user name with no protocol implies rcpp, unless the standard protocol is
                // disabled.
                if (updatableUrl.Username.Length > 0 && string.IsNullOrEmpty(updatableUrl.Protocol) && m_disableStandardProt == false)
                {
                    updatableUrl.Protocol = "rcpp";
                }

                // -1 means the stored port stays as it is, and the protocol's default port is
                // stored as 0. With rcpp, entering 1756 against a stored 8000 gives newPort 0,
                // while against a stored 0 nothing changes. Entering 8080 for http against a
                // stored 80 gives 8080.
                int newPort = -1;
                if (!Port.MultipleValue && !Protocol.MultipleValue)
                {

                    // The port text must be a number from 0 to 65535; Convert.ToUInt16 throws for
                    // anything else.
                    int port = System.Convert.ToUInt16(Port.ValueString);

                    switch (Protocol.ValueString)
                    {
                        case "rcpp":
                            if (port == 1756)
                            {
                                if (updatableUrl.Port == 0)
                                {
                                    break;
                                }
                                newPort = 0;
                            }
                            else
                            {
                                if (port == updatableUrl.Port)
                                {
                                    break;

                                }
                                newPort = port;
                            }
                            break;
                        case "http":
                            if (port == 80)
                            {
                                if (updatableUrl.Port == 0)
                                {
                                    break;
                                }
                                newPort = 0;
                            }
                            else
                            {
                                if (port == updatableUrl.Port)
                                {
                                    break;

                                }
                                newPort = port;
                            }
                            break;
                        case "https":
                            if (port == 443)
                            {
                                if (updatableUrl.Port == 0)
                                {
                                    break;

                                }
                                newPort = 0;
                            }
                            else
                            {
                                if (port == updatableUrl.Port)
                                {
                                    break;

                                }
                                newPort = port;
                            }
                            break;
                        // none always stores 0, and any other protocol value leaves the port
                        // alone.
                        case "none":
                            newPort = 0;
                            break;
                        default: break;
                    }
                }

                if (newPort != -1)
                {
                    updatableUrl.Port = (ushort)newPort;
                }

                // Only URLs that differ from the stored one are queued.
                if (!updatableUrl.Equals(oldUrl))
                {
                    // The follow-up steps run only when the queue accepts the update.
                    if (m_scAddRemoveItemsCollection.AddItemUpdateSCDeviceURL(sc.ID, updatableUrl, sccDevice, device))
                    {
                        if (device.IsStorageManagerFamily)
                        {
                            m_changedDBServerCount++;
                        }

                        // Another device object already known under the new URL ID with the same
                        // MAC would duplicate this one, so it is removed from DeviceManager.
                        IDevice overridingDevice = DeviceManager.GetDeviceByUrlIDAndMacAddress(updatableUrl.ID, device.MacAddress);

                        if ((overridingDevice != null) && (overridingDevice != device))
                        {
                            DeviceManager.Remove(overridingDevice);
                        }

                        // Non-Rcpp devices get the new URL with their change handler switched off
                        // and are reloaded after a successful write. Rcpp devices wait in
                        // m_deviceListLoadInitialVal until the next LoadValuesDevices.
                        if (Device.IsDeviceClassType(device.Type, DeviceClassType.Rcpp) == false)
                        {
                            device.OnUrlChangedEventHandlerEnabled = false;
                            device.SetUrl(updatableUrl);
                            device.OnUrlChangedEventHandlerEnabled = true;

                            m_devicesToSCCheck.Add(device);
                        }
                        else
                        {
                            device.SetUrl(updatableUrl);
                            m_deviceListLoadInitialVal.Add(device);
                        }

                        // In a fixed-root configuration, the resource view and the layout are
                        // rebuilt right after each change.
                        if (sc is FixedRootSystemConfig)
                        {
                            Info.IDynParentControl.IResourceView.Reload();
                            Info.IDynParentControl.DynTabControl?.ReloadLayout();
                        }
                    }
                }
            }

            m_canLoadValues = true;
            m_scAddRemoveItemsCollection.Start();
        }

        /// <summary>
        /// Reply to the permission read started in LoadValuesDevices. Calls from other threads are
        /// re-posted to the DeviceManager's synchronizing object and handled there.
        /// </summary>
        void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    OnValueResponse(id, val, vo);
                }), null);
                return;
            }
            // Only a byte value of 1 locks the IP field; any other reply leaves it untouched.
            if (val != null && val is byte && (byte)val == 1)
            {
                //DHCP
                m_ip?.SetStatus(ControlStatus.Locked, tr("DHCP"));
            }
        }

        /// <summary>
        /// Loads the values iscsi.
        /// </summary>
        private void LoadValuesIscsi()
        {
            // Init mode keeps OnProtocolChanged quiet while the fields are filled.
            m_init = true;
            ISystemConfig sc = Info.IDynParentControl.IResourceView.CurrentISystemConfig;

            if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                return;
            }

            // Only the first target is read, and nothing is loaded if it is not an IscsiDevice.
            // The storage entry is looked up by the URL's IP address.
            IscsiDevice iscsiDevice = Info.IDynParentControl.IResourceView.Targets.Devices.First() as IscsiDevice;
            if (iscsiDevice == null)
            {
                return;
            }
            var x = sc.SCStorageCollection.GetById(iscsiDevice.URL.IpAddress) as SCiSCSI;
            if (x == null)
            {
                SetStatus(ControlStatus.Error, "Error looking up iSCSI device");
                return;
            }

            TextBoxUserName.ValueString = string.IsNullOrEmpty(x.User) ? string.Empty : x.User;
            // The password is shown masked, and SaveValuesIscsi writes it only after the user
            // edits it.
            Password.ValueString = SecureStringTools.Mask(x.SecurePassword);

            // iSCSI entries show only the user name and password, so the protocol and port fields
            // are hidden.
            DisableProtocolGroup = true;
            m_init = false;
            SendEventValueReceived();
        }
        
        /// <summary>
        /// Loads the values.
        /// </summary>
        public override void LoadValues()
        {
            // A false m_canLoadValues here means SaveValues stopped before it finished building
            // its queue, as it does when it finds no devices. The flag is reset so the next load
            // can run, and an error is shown.
            if (m_canLoadValues == false || Devices == null)
            {
                m_canLoadValues = true;
                SetStatus(ControlStatus.Error, "No device");
                return;
            }

            if (m_mode == SCNodeType.iscsi || Devices.Any(d => d is IscsiDevice))
            {
                LoadValuesIscsi();
                return;
            }

            LoadValuesDevices();
        }


        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="scDevice">The sc device.</param>
        IDevice GetDevice(SCDevice scDevice)
        {
            // Returns the first selected device, in selection order, whose URL ID or MAC equals
            // the entry's, so a MAC match on an earlier device wins over a URL match on a later
            // one. Returns null if no device matches.
            foreach (IDevice device in Devices)
            {
                if (scDevice.URL.ID == device.URL.ID)
                {
                    return device;
                }
                if (scDevice.MAC == device.MacAddress)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the values devices.
        /// </summary>
        public void LoadValuesDevices()
        {
            IUrl url = null;
            bool multipleUsers = false;

            // Users are collected across all devices. If they differ, the whole group is locked
            // with MultipleUsersText and no field is filled.
            m_users = Ut.GetAuthenticationUsers(Devices, ref multipleUsers);

            if (multipleUsers)
            {
                LockControl(MultipleUsersText);
                return;
            }

            // HTTPS is offered only when the devices support it and the disablehttps option is
            // off.
            m_supportHttps = RcppUtil.SupportHTTPS(Devices);
            if (m_disableHTTPS)
            {
                m_supportHttps = false;
            }

            // The value map joins the enabled entries with '|'. For example, with vmprotocolnone,
            // disablestandardprot and disablehttps set and EncryptConnection below 2, it holds the
            // translated forms of none=None and http=HTTP.
            string valuemap = "";

            if (m_vmPotocolNone)
            {
                valuemap = tr("none=None");
            }

            // The standard and HTTP entries are both left out when EncryptConnection's numeric
            // value is 2 or more; the HTTPS entry does not depend on it.
            if (!m_disableStandardProt && (int)CMSecurity.EncryptConnection < 2)
            {
                if (valuemap.Length > 0)
                    valuemap += "|";
                valuemap += tr("");
            }

            if (!m_disableHTTP && (int)CMSecurity.EncryptConnection < 2)
            {
                if (valuemap.Length > 0)
                    valuemap += "|";
                valuemap += tr("http=HTTP");
            }

            if (!m_disableHTTPS && m_supportHttps)
            {
                if (valuemap.Length > 0)
                    valuemap += "|";
                valuemap += tr("https=HTTPS");
            }

            // Every field is cleared first because each device then adds one value of its own.
            m_ip?.Reset();
            Protocol.SetAttribute("valuemap", valuemap);
            Protocol.SetAttribute("displaymap", "none=None|rcpp=RCP+|http=HTTP|https=HTTPS");
            Protocol.Reset();
            Port.Reset();
            Password.Reset();
            TextBoxUserName.Reset();

            m_init = true;

            ISystemConfig sc = Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            // A missing configuration ends the load with an error on this control and on its
            // group, and leaves init mode. An empty entry list below is handled the same way.
            if (sc == null)
            {
                m_canLoadValues = true;
                m_init = false;
                SetStatus(ControlStatus.Error, "No database");
                SetErrorMessageInGroup(ParentControl);
                return;
            }

            List<SCDevice> lScDevice = ScDevices;

            if (lScDevice.Count == 0)
            {
                m_canLoadValues = true;
                m_init = false;
                SetStatus(ControlStatus.Error, "Database connection error");
                SetErrorMessageInGroup(ParentControl);
                return;
            }

            foreach (SCDevice sccDevice in lScDevice)
            {
                IDevice device = GetDevice(sccDevice);
                // Devices with an Rcpp device class are asked for the permission value, and
                // OnValueResponse locks the IP field when the reply is 1.
                if (device != null && device.RcppDeviceClass != null)
                {
                    device.ReadDeviceValue(DeviceVar.USER_CONFIGURATION_VMTELEMETRY_RA_PERMISSION, 0, GetValueOptions(OnValueResponse));
                }

                if (sccDevice != null)
                {
                    url = sccDevice.URL;

                    if (url != null)
                    {
                        ushort port = url.Port;

                        // A stored port of 0 stands for the protocol's default: 1756 for rcpp, 80
                        // for http and 443 for https. Any other protocol keeps 0.
                        if (port == 0)
                        {
                            switch (url.Protocol)
                            {
                                case "rcpp":
                                    port = 1756;
                                    break;
                                case "http":
                                    port = 80;
                                    break;
                                case "https":
                                    port = 443;
                                    break;
                            }
                        }
                        // The IP field shows the IP address, or the domain name when no address is
                        // stored.
                        m_ip?.AddValue(null,
                            string.IsNullOrEmpty(url.IpAddress) ? url.DomainName : url.IpAddress);
                        if (!DisableUserName)
                        {
                            TextBoxUserName.AddValue(null, url.Username ?? "");
                        }
                        Password.AddValue(null, SecureStringTools.Mask(url.SecurePassword));

                        string protocol = url.Protocol;
                        // With no stored protocol, the device class decides: legacy and Rcpp
                        // devices show rcpp, with port 1756 unless the standard protocol is
                        // disabled, and all other devices show https with 443. With vmprotocolnone
                        // set, every entry shows none.
                        if (string.IsNullOrEmpty(protocol) && device != null && !m_vmPotocolNone)
                        {
                            if ((device.DeviceClassType == DeviceClassType.LegacyDevice)
                            || (device.DeviceClassType == DeviceClassType.Rcpp))
                            {
                                protocol = "rcpp";
                                if (port == 0 && m_disableStandardProt == false)
                                {
                                    port = 1756;
                                }
                            }
                            else
                            {
                                protocol = "https";
                                if (port == 0)
                                {
                                    port = 443;
                                }
                            }
                        }
                        else if (m_vmPotocolNone)
                        {
                            protocol = "none";
                        }

                        Port.AddValue(null, port);
                        Protocol.AddValue(null, protocol);
                    }
                }
            }
            m_init = false;

            // Runs after m_init is cleared, when the protocol field holds the combined value of
            // all the devices.
            SetupPortSelection();

            // Rcpp devices changed by the last save are reloaded now. The list is copied because
            // it is cleared right after, and the finished load reloads the resource view.
            if (m_deviceListLoadInitialVal.Count > 0)
            {
                DeviceManager.LoadInitialValues(m_deviceListLoadInitialVal.ToList(), LoadInitialValuesMode.All, (success) => OnInitialValuesLoaded());
                m_deviceListLoadInitialVal.Clear();
            }
            SendEventValueReceived();
        }

        bool SetupPortSelection()
        {
            // The port field is shown only for a real protocol while neither port selection nor
            // the protocol group is disabled. The return value tells OnProtocolChanged whether to
            // fill in ports.
            var hasProtocol = Protocol.ValueString != "none" && !m_disablePortSelection && !m_disableProtocolGroup;
            Port.Visible = hasProtocol;

            // The port stays editable only when the protocol shows a single value. For rcpp, every
            // device must also be storage manager family or ITCDualH323; one device that is and
            // one that is not make the container mixed, which locks the port.
            var isRcppSelected = !Protocol.MultipleValue;

            if (Protocol.ValueString == "rcpp")
            {
                var isRcppCapable = new BoolValueContainer();
                foreach (var device in Devices)
                {
                    isRcppCapable.Value = device.IsStorageManagerFamily || device.Type == DeviceType.ITCDualH323;
                }
                isRcppSelected &= !isRcppCapable.MultipleValue && isRcppCapable.Value;
            }

            Port.AlwaysDisabled = !isRcppSelected || m_disablePortSelection;
            return hasProtocol;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            // Init mode around the resets keeps OnProtocolChanged from refilling the ports. The
            // save bookkeeping is cleared as well.
            m_init = true;
            m_canLoadValues = true;
            Protocol.Reset();
            Port.Reset();
            Password.Reset();
            TextBoxUserName.Reset();
            m_ip?.Reset();

            m_urlToSave.Clear();
            m_changedDBServerCount = 0;

            m_devicesToSCCheck.Clear();
            m_init = false;
        }

        public bool DisableUserName
        {
            get
            {
                return m_disableUserName;
            }
            set
            {
                m_disableUserName = value;
                // While no user field is registered, this only reaches the placeholder;
                // RegisterControl hides the real field when it arrives.
                TextBoxUserName.Visible = !value;
            }
        }

        public bool DisableProtocolGroup
        {
            get
            {
                return m_disableProtocolGroup;
            }
            set
            {
                m_disableProtocolGroup = value;
                Protocol.Visible = !m_disableProtocolGroup;
                Port.Visible = !m_disableProtocolGroup;
            }
        }

        /// <summary>
        /// Redirecting OnSCAddRemoveItemsCollectionReply.
        /// </summary>
        /// <param name="instance">Process instance.</param>
        /// <param name="success">If set to <c>true</c> success.</param>
        protected void SCAddRemoveItemsCollectionReply(SCAddRemoveItemsCollection instance, bool success)
        {
            // Replies can arrive on another thread, so they are re-posted to the DeviceManager's
            // synchronizing object and the fields are touched only there.
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() =>
                {
                    SCAddRemoveItemsCollectionReply(instance, success);
                }), null);
                return;
            }
            if (success)
            {
                // After a successful write, every field counts as unchanged, so the next save
                // sends only new edits.
                IsValueChanged = false;
                Protocol.IsValueChanged = false;
                Port.IsValueChanged = false;
                TextBoxUserName.IsValueChanged = false;
                Password.IsValueChanged = false;

                if (m_ip != null)
                {
                    m_ip.IsValueChanged = false;
                }

                if (m_changedDBServerCount > 0)
                {
                    // Changed storage manager URLs require the child server connection to be
                    // rebuilt.
                    SystemConfigCollection.ReconnectChildServer();
                }

                if (m_devicesToSCCheck.Count > 0)
                {
                    // Reloads the devices collected during saves; only Reset clears this list.
                    DeviceManager.LoadInitialValues(m_devicesToSCCheck, LoadInitialValuesMode.All);
                }

                SendEventValueSaved();
            }
            else
            {
                // On failure the change flags stay set, so the edits remain pending.
                SetStatus(ControlStatus.Error, "Error occured while writing to databases");
            }
        }

        /// <summary>
        /// Called when [initial values loaded].
        /// </summary>
        protected void OnInitialValuesLoaded()
        {
            // The reload is skipped when DisposeProperty is set.
            if (m_dispose)
            {
                return;
            }
            ParentControl.Info.IDynParentControl.IResourceView.Reload();
        }

        /// <summary>
        /// Called when [protocol changed].
        /// </summary>
        /// <param name="idc">The IDC.</param>
        public void OnProtocolChanged(IDynControl idc)
        {
            // Ignored while values are being loaded or reset.
            if (m_init == true)
            {
                return;
            }

            Port.Reset();

            // Each device adds one port for the selected protocol. The port comes first from the
            // device's Rcpp device class, and when that gives 0, from its XML details or else from
            // the shared Url.Ports table.
            if (SetupPortSelection())
            {
                foreach (IDevice device in Devices)
                {
                    ushort port = 0;
                    
                    if (device.RcppDeviceClass != null)
                    {
                        switch (Protocol.ValueString)
                        {
                            case "rcpp":
                                port = Url.Ports["rcpp"];
                                break;

                            case "http":
                                port = device.RcppDeviceClass.TryGetHttpPort();
                                break;

                            case "https":
                                port = device.RcppDeviceClass.TryGetHttpsPort();
                                break;
                        }
                    }

                    if (port == 0)
                    {
                        if (device.XmlDeviceDetails != null)
                        {
                            switch (Protocol.ValueString)
                            {
                                case "rcpp":
                                    port = device.XmlDeviceDetails.RCPPort;
                                    break;

                                case "http":
                                    port = device.XmlDeviceDetails.HTTPPort;
                                    break;

                                case "https":
                                    port = device.XmlDeviceDetails.HTTPSPort;
                                    break;
                            }
                        }
                        else
                        {
                            // TryGetValue leaves port at 0 when the protocol has no entry in the
                            // table.
                            Url.Ports.TryGetValue(Protocol.ValueString, out port);
                        }
                    }
                    Port.AddValue("", port);
                }
            }
        }
    }
}
