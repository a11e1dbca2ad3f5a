/*
 * Edits the ONVIF storage configurations of one or more devices at the same time. LoadValues
 * requests GetStorageConfigurations and, in parallel, loads certificate path validation policies
 * whose callback fills the policy dropdown. On a successful receive, the per-device responses are
 * parsed into a device → token → StorageConfiguration map, the Type dropdown is built from the
 * supported storage types, and InitIndexControl builds the SCToken tab control.
 * SetIndexControlsValues copies the selected token's fields from every device into the field
 * controls. SaveValues sends one Set or Create request per device, depending on whether the
 * pending "New" tab is selected, and deleting a tab sends DeleteStorageConfiguration. A successful
 * save reloads everything, and a failed one shows the errors collected by RWError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    class OnvifSettingsDeviceStorageConfiguration : OnvifSettings
    {
        #region CIDs
        public static string SettingsID
        {
            get { return "device.storage-configuration"; }
        }
        public class CIDs
        {
            public const string SCToken = "SCToken";
            public const string Type = "Type";
            public const string LocalPath = "LocalPath";
            public const string StorageUri = "StorageUri";
            public const string UserName = "UserName";
            public const string Password = "Password";
            public const string CertPathValidationPolicyID = "CertPathValidationPolicyID";
        }
        #endregion

        /// <summary>
        /// The SCToken tab control; InitIndexControl sets it, and IndexControlIndexChanged replaces
        /// it with the control that raised the event.
        /// </summary>
        protected IDynIndexControl m_index;
        /// <summary>
        /// While true, IndexControlIndexChanged ignores every event, so the value map can be
        /// rebuilt without triggering add or remove handling; InitIndexControl clears it and Reset
        /// sets it again.
        /// </summary>
        protected bool m_indexControlLocked = true;
        /// <summary>
        /// Value key of the "New" tab that exists only after the user adds a tab, null otherwise;
        /// comparing the index value with it separates an unsaved configuration from an existing
        /// one.
        /// </summary>
        private string m_new;
        protected DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// A set, so the same message reported by several devices is shown once.
        /// </summary>
        protected HashSet<string> m_errorMessage = new HashSet<string>();
        CertPathValidationPolicyHelper m_certPathValidationPolicyHelper = new CertPathValidationPolicyHelper();

        public OnvifSettingsDeviceStorageConfiguration(OnvifBaseControl parent)
            : base(parent)
        {
        }

        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsDeviceStorageConfiguration(parent);
        }

        private string tr(string text)
        {
            return Translator.Translate("OnvifSettingsDeviceStorageConfiguration", text);
        }

        public override void LoadValues()
        {
            List<string> checkLoadIDs = new List<string>();
            checkLoadIDs.Add("onvif:/Device/GetStorageConfigurations");
            // A reload discards any unsaved "New" tab.
            m_new = null;
            m_onvifBaseControl.LoadValues(checkLoadIDs);

            // The callback, OnCertificateListLoaded, fills the policy dropdown once the
            // certificate list arrives.
            m_certPathValidationPolicyHelper.Load(m_onvifBaseControl.IDynControl.Info.IDynParentControl.Sync, Devices, OnCertificateListLoaded);
        }

        public override void SaveValues()
        {
            // The display string of the selected tab serves as the configuration token, and
            // nothing is saved while no tab is selected.
            string token = GetSelectedConfiguration();
            if (String.IsNullOrEmpty(token))
                return;
            string onvifPrefix = OnvifServiceCollection.GetPrefix(ServiceEn.Device);
            StringBuilder sb = new StringBuilder();
            Dictionary<IDevice, List<DeviceValueRequest>> requestDevices = new Dictionary<IDevice, List<DeviceValueRequest>>();
            foreach (IDevice iDevice in m_onvifBaseControl.Devices)
            {
                // Each device gets its own request, so the builder is emptied per device.
                sb.Clear();

                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(iDevice);
                if (valueCollection != null)
                {
                    StorageConfiguration scFound;
                    // A device that lacks this token, which includes the unsaved "New" case,
                    // starts from an empty configuration.
                    valueCollection.StorageConfigurations.TryGetValue(token, out scFound);
                    if (scFound == null)
                        scFound = new StorageConfiguration("new");

                    // A field showing differing values across devices is left alone, so each
                    // device keeps its own; for example, if two devices hold different LocalPaths
                    // and the user leaves the field untouched, each device resends its own path.
                    IDynControl slave = GetSlave(CIDs.Type);
                    if (!slave.MultipleValue) scFound.Type = slave.ValueString;
                    slave = GetSlave(CIDs.LocalPath);
                    if (!slave.MultipleValue) scFound.LocalPath = slave.ValueString;
                    slave = GetSlave(CIDs.StorageUri);
                    if (!slave.MultipleValue) scFound.StorageUri = slave.ValueString;
                    slave = GetSlave(CIDs.UserName);
                    if (!slave.MultipleValue) scFound.UserName = slave.ValueString;
                    slave = GetSlave(CIDs.Password);
                    if (!slave.MultipleValue) scFound.Password = slave.ValueString;
                    slave = GetSlave("Region");
                    if (!slave.MultipleValue) scFound.Region = slave.ValueString;
                    slave = GetSlave(CIDs.CertPathValidationPolicyID);
                    if (!slave.MultipleValue) scFound.CertPathValidationPolicyID = slave.ValueString;

                    // Only null fields are omitted; an empty field value still produces an empty
                    // element.
                    string xmlNodeLocalPath = scFound.LocalPath == null ? "" : OnvifRules.CreateXmlNode(onvifPrefix + ":LocalPath", SecurityElement.Escape(scFound.LocalPath));
                    string xmlNodeStorageUri = scFound.StorageUri == null ? "" : OnvifRules.CreateXmlNode(onvifPrefix + ":StorageUri", SecurityElement.Escape(scFound.StorageUri));
                    string xmlNodeUserName = scFound.UserName == null ? "" : OnvifRules.CreateXmlNode(onvifPrefix + ":UserName", SecurityElement.Escape(scFound.UserName));
                    // User-entered values are XML-escaped before they are placed in the request.
                    string xmlNodePassword = scFound.Password == null ? "" : OnvifRules.CreateXmlNode(onvifPrefix + ":Password", SecurityElement.Escape(scFound.Password));
                    string xmlNodeCertPathValidationPolicyID = scFound.CertPathValidationPolicyID == null ? "" : OnvifRules.CreateXmlNode(onvifPrefix + ":CertPathValidationPolicyID", scFound.CertPathValidationPolicyID.Replace("|", "-"));

                    // The User element is written when at least one of user name or password is
                    // non-null.
                    string user = scFound.UserName != null || scFound.Password != null ? OnvifRules.CreateXmlNode(onvifPrefix + ":User", xmlNodeUserName + xmlNodePassword) : "";
                    // The type attribute is always written, while Region is added only when it is
                    // non-empty.
                    string type = "type='" + SecurityElement.Escape(scFound.Type) + "'";
                    if (!String.IsNullOrEmpty(scFound.Region))
                        type += " Region='" + SecurityElement.Escape(scFound.Region) + "'";
                    List<DeviceValueRequest> l = new List<DeviceValueRequest>();
                    // Any tab other than "New" updates the existing configuration by token, so
                    // this branch is also taken while m_new is null.
                    if (m_index.ValueString != m_new)
                    {
                        sb.Append(OnvifRules.CreateXmlNode(onvifPrefix + ":StorageConfiguration", "token='" + token + "'",
                            OnvifRules.CreateXmlNode(onvifPrefix + ":Data", type, xmlNodeLocalPath + xmlNodeStorageUri + user + xmlNodeCertPathValidationPolicyID)));
                        l.Add(new DeviceValueRequest("onvif:/Device/SetStorageConfiguration", sb.ToString(), null));
                    }
                    else
                    {
                        // A create request carries no token attribute.
                        sb.Append(OnvifRules.CreateXmlNode(onvifPrefix + ":StorageConfiguration",
                            type, xmlNodeLocalPath + xmlNodeStorageUri + user + xmlNodeCertPathValidationPolicyID));
                        l.Add(new DeviceValueRequest("onvif:/Device/CreateStorageConfiguration", sb.ToString(), null));
                    }
                    requestDevices.Add(iDevice, l);
                }
            }

            // The change flag is cleared before sending, and nothing is sent when no device has
            // parsed configurations.
            m_onvifBaseControl.SetValueChanged(false);
            if (requestDevices.Count > 0)
                m_onvifBaseControl.SaveValues(requestDevices);
        }

        public override void Reset()
        {
            // Locking the index first keeps tab events from acting on the collections while they
            // are cleared.
            m_indexControlLocked = true;
            ResetErrorMessageInAllGroups();
            m_deviceValueCollection.Clear();
            m_errorMessage.Clear();
        }

        #region IndexControl
        void OnCertificateListLoaded(string id, object val, ValueOptions vo)
        {
            // The policy dropdown's value map is replaced whenever the certificate list finishes
            // loading.
            IDynControl cid = GetSlave(OnvifSettingsDeviceStorageConfiguration.CIDs.CertPathValidationPolicyID);
            string valuemap = m_certPathValidationPolicyHelper.getValueMap();
            cid.SetAttribute("valuemap", valuemap);
        }

        /// <summary>
        /// Numbers every token in device order, adds a "New" entry on request, and lets more tabs
        /// be added only below the smallest MaxStorageConfigurations among the devices (999 when
        /// none report one). For example, device A with SC_0 and SC_1 and device B with SC_0
        /// produce the pairs (SC_0,1), (SC_1,2), (SC_0,3), and with add set m_new becomes "4".
        /// </summary>
        void InitIndexControl(bool add = false)
        {
            var vmc = new ValueMapCreator();

            int iCount = 0;
            int max = 999;
            var sl = new SortedList<int, int>();

            foreach (IDevice iDevice in m_onvifBaseControl.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(iDevice);
                if (valueCollection != null)
                {
                    sl[valueCollection.StorageConfigurations.Count] = valueCollection.StorageConfigurations.Count;
                    foreach (KeyValuePair<string, StorageConfiguration> kvp in valueCollection.StorageConfigurations)
                    {
                        vmc.Add(kvp.Key, (++iCount).ToString());
                    }
                    if (iDevice != null && iDevice.OnvifDeviceClass != null && iDevice.OnvifDeviceClass.OnvifDeviceInfo != null)
                    {
                        int maxSC = iDevice.OnvifDeviceClass.OnvifDeviceInfo.MaxStorageConfigurations;
                        if (maxSC < max)
                            max = maxSC;
                    }
                }
            }
            if (add)
            {
                m_new = (iCount + 1).ToString();
                vmc.Add("New", m_new);
            }

            // For example, with max 2 and two entries, canAddTab becomes false.
            bool subscript = max > vmc.Items.Count;

            m_index = GetSlave(CIDs.SCToken) as IDynIndexControl;
            m_index.SetAttribute("edit", "true");
            m_index.SetAttribute("canAddTab", subscript.ToString().ToLower());
            m_index.SetAttribute("valuemap", vmc.Create(m_onvifBaseControl.Devices.Count()));
            // Adding selects the new tab; otherwise the first entry is selected when nothing is
            // selected yet.
            if (add)
            {
                m_index.ValueString = m_new;
            }
            else if (m_index.IdIndex < 0 && vmc.Items.Count > 0)
            {
                m_index.ValueString = vmc.GetFirstKey();
            }
            // The lock is lifted only after the value map and selection are in place.
            m_indexControlLocked = false;
            if (!add)
                SetIndexControlsValues();

            m_init = false;
        }

        void SetIndexControlsValues()
        {
            // With no tab selected, every field except the index is blanked.
            if (m_index.IdIndex < 0)
            {
                foreach (IDynControl idc in GetSlaves(null))
                {
                    if (idc != m_index)
                        idc.ValueString = "";
                }
                return;
            }

            // Fields are reset first, then AddValue is called once for each device holding the
            // selected token, so the fields collect one value per device; SaveValues later skips
            // any field reported as MultipleValue.
            foreach (IDynControl idc in GetSlaves(null))
            {
                if (idc != m_index)
                    idc.Reset();
            }

            string sKey = GetSelectedConfiguration();

            foreach (IDevice iDevice in m_onvifBaseControl.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(iDevice);
                if (valueCollection != null)
                {
                    foreach (KeyValuePair<string, StorageConfiguration> kvp in valueCollection.StorageConfigurations)
                    {
                        if (sKey == kvp.Key)
                        {
                            GetSlave(CIDs.Type).AddValue("", kvp.Value.Type, null);
                            GetSlave(CIDs.LocalPath).AddValue("", String.IsNullOrEmpty(kvp.Value.LocalPath) ? "" : kvp.Value.LocalPath, null);
                            GetSlave(CIDs.StorageUri).AddValue("", String.IsNullOrEmpty(kvp.Value.StorageUri) ? "" : kvp.Value.StorageUri, null);
                            GetSlave(CIDs.UserName).AddValue("", String.IsNullOrEmpty(kvp.Value.UserName) ? "" : kvp.Value.UserName, null);
                            GetSlave(CIDs.Password).AddValue("", String.IsNullOrEmpty(kvp.Value.Password) ? "" : kvp.Value.Password, null);
                            GetSlave(CIDs.CertPathValidationPolicyID).AddValue("", String.IsNullOrEmpty(kvp.Value.CertPathValidationPolicyID) ? "" : kvp.Value.CertPathValidationPolicyID, null);
                            GetSlave("Region").AddValue("", String.IsNullOrEmpty(kvp.Value.Region) ? "" : kvp.Value.Region, null);
                            break;
                        }
                    }
                }
            }
            // A Type field still in Loading state means no device supplied values, so every slave
            // control is blanked.
            if (GetSlave(CIDs.Type).State == ControlState.Loading)
            {
                foreach (IDynControl idc in GetSlaves(null))
                    idc.ValueString = "";
            }
        }

        protected String GetSelectedConfiguration()
        {
            var o = GetSlave(CIDs.SCToken).Get("displayString");
            return o.ToString();
        }
        #endregion

        void ParseReceivedValues()
        {
            foreach (Device device in Devices)
            {
                // The collection is created even without a response, so the device later counts as
                // having zero configurations.
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddNewValueCollection(device);

                XmlNode xmlNodeStorageConfigurations = device.OnvifDeviceClass.GetServiceOperationNode("Device/GetStorageConfigurations");
                if (xmlNodeStorageConfigurations != null)
                {
                    // get value from device
                    foreach (XmlNode xmlNode in xmlNodeStorageConfigurations.ChildNodes)
                    {
                        if (xmlNode.LocalName != "StorageConfigurations")
                            continue;
                        StorageConfiguration storageConfiguration = StorageConfiguration.Parse(xmlNode);
                        // Entries without a token are skipped by Parse, and for a repeated token
                        // the first entry is kept.
                        if (storageConfiguration != null && !valueCollection.StorageConfigurations.ContainsKey(storageConfiguration.Token))
                            valueCollection.StorageConfigurations.Add(storageConfiguration.Token, storageConfiguration);
                    }
                }
            }
        }

        void RemoveStorageConfiguration(System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            // An unsaved "New" tab exists only in the UI, so removing it needs no device call.
            if (m_index.ValueString == m_new)
            {
                m_index.IsValueChanged = false;
                return;
            }

            DialogResult dr = TopMostMessageBox.Show(tr("Do you want to remove the selected storage configuration?"), tr("Remove storage configuration"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            m_onvifBaseControl.IDynControl.IsValueChanged = false;
            if (dr != DialogResult.Yes)
            {
                // Cancelling keeps the tab in the index control.
                cancelEventArgs.Cancel = true;
                return;
            }

            string token = GetSelectedConfiguration();
            if (String.IsNullOrEmpty(token))
            {
                cancelEventArgs.Cancel = true;
                return;
            }

            // Sends the delete for the selected token; OnValuesSaved reloads on success.
            SaveValue("onvif:/Device/DeleteStorageConfiguration", new StringPairObject("Token", token));
        }
        #region IDynControl
        public override void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            if (m_indexControlLocked || iDynControl == null)
                return;
            m_index = iDynControl as IDynIndexControl;
            switch (action)
            {
                // Added rebuilds the index with a "New" entry, Removed asks for confirmation and
                // deletes, and Changed refreshes the fields for the chosen tab.
                case ValueChangedAction.Added:
                    InitIndexControl(true);
                    break;
                case ValueChangedAction.Removed:
                    RemoveStorageConfiguration(cancelEventArgs);
                    break;
                case ValueChangedAction.Changed:
                    if (ControlManagerTools.GetTarget(iDynControl.Info.ID) == CIDs.SCToken)
                    {
                        // Choosing the unsaved tab blanks every other registered control, so the
                        // new configuration starts empty.
                        if (iDynControl.ValueString == m_new)
                        {
                            // reset values
                            foreach (IDynControl idc in m_onvifBaseControl.IControlManager.RegisteredControls.Values)
                            {
                                if (idc != iDynControl)
                                    idc.ValueString = "";
                            }
                        }
                        else
                        {
                            // set selected values
                            SetIndexControlsValues();
                        }
                    }
                    break;
            }
        }

        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
                return;

            if (String.IsNullOrEmpty(key))
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);

            // A control with a read or write error does not mark the settings as changed.
            if (iDynControl.ReadWriteError)
                return;

            CmTarget cmt = ControlManagerTools.Parse(key);

            m_onvifBaseControl.SetValueChanged(true);
        }
        #endregion

        public override bool OnValuesReceived(bool successful)
        {
            if (successful)
            {
                ParseReceivedValues();
                ValueMapCreator vmc = new ValueMapCreator();
                foreach (IDevice device in m_onvifBaseControl.Devices)
                {
                    // Each device's supported storage types go into the builder; GetKeys and
                    // Create receive the device count.
                    if (device.OnvifDeviceClass?.OnvifDeviceInfo?.StorageTypesSupported != null)
                        foreach (string item in device.OnvifDeviceClass?.OnvifDeviceInfo?.StorageTypesSupported)
                        {
                            vmc.Add(item);
                        }
                }
                m_deviceValueCollection.StorageTypesSupported = vmc.GetKeys(m_onvifBaseControl.Devices.Count());

                var controlType = GetSlave(CIDs.Type);
                controlType.SetAttribute("valuemap", vmc.Create(m_onvifBaseControl.Devices.Count()));
                InitIndexControl();
                return true;
            }
            return false;
        }

        public override bool RWError(string id, ValueOptions vo)
        {
            // Errors are only collected here and are shown by OnValuesSaved if the save fails.
            if (!String.IsNullOrEmpty(vo.ErrorMessage))
                m_errorMessage.Add(vo.ErrorMessage);
            return false;
        }

        public override void OnValuesSaved(bool successful)
        {
            if (!successful)
            {
                // On success, the reload makes the tabs reflect tokens that were created or
                // deleted on the devices.
                SetErrorMessageInGroup(m_errorMessage);
                return;
            }
            ParentLoadValues();
        }

        public class DeviceValueCollection
        {
            public Dictionary<IDevice, ValueCollection> ValueCollectionByDevice = new Dictionary<IDevice, ValueCollection>();
            public List<string> StorageTypesSupported { get; set; } = new List<string>();

            public EditMultipleValuesDialog CurrentEditDialog { get; set; }

            /// <summary>
            /// Get-or-create, so a device parsed twice keeps a single collection.
            /// </summary>
            public ValueCollection CreateAddNewValueCollection(IDevice device)
            {
                ValueCollection valueCollection = null;
                if (!ValueCollectionByDevice.TryGetValue(device, out valueCollection))
                {
                    valueCollection = new ValueCollection();
                    ValueCollectionByDevice.Add(device, valueCollection);
                }
                return valueCollection;
            }

            public void Clear()
            {
                ValueCollectionByDevice.Clear();
            }

            /// <summary>
            /// Returns null for devices without parsed data, and callers skip those devices.
            /// </summary>
            public ValueCollection GetValueCollection(IDevice device)
            {
                ValueCollection valueCollection = null;
                if (!ValueCollectionByDevice.TryGetValue(device, out valueCollection))
                {
                    return null;
                }
                return valueCollection;
            }
        }

        public class ValueCollection
        {
            public Dictionary<string, StorageConfiguration> StorageConfigurations = new Dictionary<string, StorageConfiguration>();
        }

        public class StorageConfiguration
        {
            public string Token { get; set; } = "";
            public string LocalPath { get; set; }
            public string StorageUri { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string Type { get; set; } = "";
            /// <summary>
            /// Support Generic Integration configuration for Storage 
            /// cidl said NVR: If p:Type is set to “Onvif” then the p:Region parameter must be of type #AllStrings to reference a device.
            /// </summary>
            public string Region;
            public string CertPathValidationPolicyID { get; set; } = "";

            public StorageConfiguration(string token)
            {
                Token = token;
            }

            /// <summary>
            /// Expected:
            /// <tt:StorageConfigurations token="SC_0">
            ///  <tt:Data>
            ///      <tt:LocalPath>D:/Recorded_Data/FD1B1E44_00/</tt:LocalPath>
            ///      <tt:StorageUri></tt:StorageUri>
            ///      <tt:User>
            ///      <tt:UserName></tt:UserName>
            ///      <tt:Password></tt:Password>
            ///      </tt:User>
            ///  </tt:Data>
            /// </tt:StorageConfigurations>
            /// </summary>
            /// <param name="xmlNodeStorageConfigurations"></param>
            /// <returns></returns>
            public static StorageConfiguration Parse(XmlNode xmlNodeStorageConfigurations)
            {
                // A configuration without a token yields null. Type and Region come from the Data
                // attributes, and child elements that are absent leave LocalPath, StorageUri,
                // UserName and Password null.
                string token = OnvifTools.GetAttribute(xmlNodeStorageConfigurations, "token");
                if (String.IsNullOrEmpty(token))
                    return null;

                StorageConfiguration result = new StorageConfiguration(token);

                foreach (XmlNode xmlNode in xmlNodeStorageConfigurations.ChildNodes)
                {
                    if (xmlNode.LocalName != "Data")
                        continue;
                    result.Type = OnvifTools.GetAttribute(xmlNode, "type");
                    result.Region = OnvifTools.GetAttribute(xmlNode, "Region");
                    foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
                    {
                        switch (xmlNode2.LocalName)
                        {
                            case "LocalPath":
                                result.LocalPath = xmlNode2.InnerText;
                                break;
                            case "StorageUri":
                                result.StorageUri = xmlNode2.InnerText;
                                break;
                            case "User":
                                result.UserName = OnvifTools.GetValue(xmlNode2, "UserName");
                                result.Password = OnvifTools.GetValue(xmlNode2, "Password");
                                break;
                            case "CertPathValidationPolicyID":
                                result.CertPathValidationPolicyID = xmlNode2.InnerText;
                                break;
                        }
                    }
                }
                return result;
            }

        }
    }
}
