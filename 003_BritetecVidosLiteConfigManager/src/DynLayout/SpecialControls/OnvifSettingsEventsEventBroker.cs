/*
 * Manages the ONVIF event brokers of the selected devices. Each device is sent a GetEventBrokers
 * request, and the replies are merged into m_values, keyed first by broker address and then by
 * field name, before the table rows are filled in address order. Adding or editing a broker goes
 * through a shared dialog. On OK, each device first resolves a certificate path validation policy
 * ID, and SaveValues is the callback that sends DeleteEventBroker (only when an edit changes the
 * address) and AddEventBroker. When every device has answered an add or delete, the control
 * reloads. After the first full load a 4-second timer refreshes only the status icons, and only
 * while the state stays Loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Design.Icons;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsEventsEventBroker :
        DynControlManager<Object>
    {
        /// <summary>
        /// Control IDs used to look up slave controls. The IDs that start with "Param-" are fields
        /// in the create/edit dialog, and CreateDialogShown clears those fields when adding a
        /// broker.
        /// </summary>
        public class CIDs
        {
            public const String EBList = "EBList";
            public const String AddBroker = "AddBroker";
            public const String EditBroker = "EditBroker";
            public const String RemoveBroker = "RemoveBroker";
            public const String Protocol = "Param-Protocol";
            public const String Address = "Param-Address";
            public const String TopicPrefix = "Param-TopicPrefix";
            public const String UserName = "Param-UserName";
            public const String Password = "Param-Password";
            public const String CertificateID = "Param-CertificateID";
            public const String CertPathValidationPolicyID = "Param-CertPathValidationPolicyID";
            public const String PublishFilter = "Param-PublishFilter";
            public const String QoS = "Param-QoS";
            public const String Status = "Status";
            internal const String CreateEditDialog = "CreateEditDialog";
            internal const String Ok = "Ok";
        }
        
        /// <summary>
        /// Snapshot of the target devices, taken in LoadValues. Its count decides when all replies
        /// have arrived and whether a broker exists on every device.
        /// </summary>
        List<IDevice> Devices;
        /// <summary>
        /// Stays null until the dialog registers under CreateEditDialog. While it is null,
        /// AddEventBroker does nothing.
        /// </summary>
        DynDialog m_createEditDialog;
        string m_createEditAddress;
        /// <summary>
        /// Outer key is the broker address, taken from the first child of each broker element.
        /// Inner key is an element's local name such as "TopicPrefix", "QoS" or "Status". Each
        /// container holds one value per device.
        /// </summary>
        AutoDictionary<AutoDictionary<StringValuePairContainer>> m_values =
            new AutoDictionary<AutoDictionary<StringValuePairContainer>>();
        System.Timers.Timer m_updateTimer;
        /// <summary>
        /// Smallest limit reported by any selected device. The Add button is disabled once the list
        /// reaches it.
        /// </summary>
        uint MaxEventBrokers;
        /// <summary>
        /// Protocols that all selected devices share. While this is empty, AddEventBroker refuses
        /// to open the dialog.
        /// </summary>
        IEnumerable<string> m_eventBrokerProtocols = new List<string>();

        /// <summary>
        /// Indexed in SetStatus by the EventIcon value cast to int.
        /// </summary>
        private static String[] ListImages =
            new String[] { "None_17x16",
                "StateError_24",
                "Check_green",
                "Button_Reload" };

        private String[] DialogControlIDs =
        {
            CIDs.Address,
            CIDs.TopicPrefix,
            CIDs.UserName,
            CIDs.Password,
            CIDs.CertificateID,
            CIDs.PublishFilter,
            CIDs.QoS
        };

        /// <summary>
        /// Maps each QoS level sent to the device to a translated label. CreateDialogShown builds
        /// the QoS valuemap from it, with the label as display text and the level as value.
        /// </summary>
        public static Dictionary<string, string> QoSMap =
            new Dictionary<string, string>
            {
                { "0", tr("At most once") },
                { "1", tr("At least once") },
                { "2", tr("Exactly once") }
            };

        /// <summary>
        /// The timer is created here but not started; AddValue starts it after the first complete
        /// load. SynchronizingObject makes Elapsed run on the thread of that object rather than a
        /// thread-pool thread.
        /// </summary>
        public OnvifSettingsEventsEventBroker()
        {
            m_updateTimer = new System.Timers.Timer();
            m_updateTimer.Interval = 4000;
            m_updateTimer.Elapsed += OnUpdateTimerElapsed;
            m_updateTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
        }

        /// <summary>
        /// Dispatches by control ID. Dialog field changes re-evaluate whether OK may be enabled.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (iDynControl == null)
            {
                return;
            }

            bool checkValues = false;

            switch (iDynControl.Info.ControlID)
            {
                case CIDs.EBList:
                    CheckButtons();
                    break;
                case CIDs.AddBroker:
                    AddEventBroker();
                    break;
                case CIDs.Protocol:
                    // The duplicate check runs on a protocol change too, because the stored key
                    // combines protocol and address.
                    checkForAddressDuplicate();
                    ProtocolChanged(iDynControl);
                    break;
                case CIDs.Address:
                    checkForAddressDuplicate();
                    checkValues = true;
                    break;
                case CIDs.TopicPrefix:
                case CIDs.UserName:
                case CIDs.Password:
                case CIDs.CertificateID:
                case CIDs.PublishFilter:
                case CIDs.QoS:
                    checkValues = true;
                    break;
            }

            // Any control whose ID ends in "Edit" opens the dialog in edit mode for its row.
            if (iDynControl.Info.ControlID.EndsWith("Edit"))
            {
                AddEventBroker(iDynControl);
            }

            if (checkValues)
            {
                // OK is enabled only when the address is non-empty and has no read/write error,
                // and the topic prefix is non-empty. A prefix that shows multiple values across
                // devices also counts as filled.
                GetSlave(CIDs.Ok).SetAttribute("enabled", String.IsNullOrEmpty(GetSlave(CIDs.Address).ValueString) || GetSlave(CIDs.Address).ReadWriteError || (String.IsNullOrEmpty(GetSlave(CIDs.TopicPrefix).ValueString) && !GetSlave(CIDs.TopicPrefix).MultipleValue) ? false.ToString() : true.ToString());
            }
        }

        /// <summary>
        /// Translates text within the "OnvifSettingsEventsEventBroker" context. QoSMap and
        /// s_duplicate call it during static initialisation.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("OnvifSettingsEventsEventBroker", text);
        }

        /// <summary>
        /// Loaded in LoadValues, which then raises RequestCount by one, so the first load counts
        /// one more reply than the number of devices.
        /// </summary>
        CertPathValidationPolicyHelper m_cpHelper = new CertPathValidationPolicyHelper();

        /// <summary>
        /// The dialog's Shown handler is removed before it is added, so registering again does not
        /// subscribe twice. Row delete buttons bypass the base registration and call
        /// DeleteEventBroker directly.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, String attibuteName, String key)
        {
            if (key == CIDs.CreateEditDialog)
            {
                m_createEditDialog = iDynControl as DynDialog;
                m_createEditDialog.DControl.Shown -= CreateDialogShown;
                m_createEditDialog.DControl.Shown += CreateDialogShown;
            }
            else if ((key == CIDs.AddBroker) || (key.EndsWith(".Edit")))
            {
                base.RegisterControl(iDynControl, attibuteName, key);
            }
            else if (key.EndsWith(".Delete"))
            {
                iDynControl.valueChanged -= DeleteEventBroker;
                iDynControl.valueChanged += DeleteEventBroker;
            }
            else
            {
                base.RegisterControl(iDynControl, attibuteName, key);
            }
        }

        /// <summary>
        /// Only releases the dialog, and only if the one being deregistered is the one held.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, String attibuteName, String key)
        {
            if ((key == CIDs.CreateEditDialog) && (m_createEditDialog == (iDynControl as DynDialog)))
            {
                m_createEditDialog.DControl.Shown -= CreateDialogShown;
                m_createEditDialog = null;
            }
        }


        private static ClassInfo m_classInfo = new ClassInfo();

        public override ClassInfo ClassInfo
        {
            get
            {
                return m_classInfo;
            }
        }

        /// <summary>
        /// Runs both for full loads and for timer polls. Every device gets one GetEventBrokers
        /// request, and RequestCount is set to the device count before any reply can arrive.
        /// </summary>
        public override void LoadValues()
        {
            Devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList<IDevice>();
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            ReceivedCount = 0;

            // A full load resets the base state, clears all stored values and reloads certificate
            // data. For example, with 2 devices RequestCount becomes 3. A poll in the Loaded state
            // only resets the Status containers, so fresh statuses replace the old ones while the
            // other fields stay.
            if (State != ControlState.Loaded)
            {
                base.Reset();

                m_values.Clear();

                m_cpHelper.Load(this);

                ++RequestCount;

                SetState(ControlState.Loading);
            }
            else
            {
                foreach (var device in m_values.Values)
                {
                    device["Status"].Reset();
                }
            }
            
            // Replies arrive later through AddValue, which counts them against RequestCount.
            OnvifRequest.RequestInOwnThread(new List<DeviceValueRequest>()
                    {
                        new DeviceValueRequest(
                            "onvif:/Events/GetEventBrokers",
                            new VOOnvif(this)
                        ),
                    }, Devices);
        }

        /// <summary>
        /// Freezing stops polling. Unfreezing does not restart the timer here; only AddValue starts
        /// it again, after a full load.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
            {
                m_updateTimer.Stop();
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty value, so optional elements are left out of
        /// the request.
        /// </summary>
        private string CreateOptionalNode(string qname, string val)
        {
            if (String.IsNullOrEmpty(val))
            {
                return "";
            }
            return OnvifRules.CreateXmlNode(qname, val);
        }

        /// <summary>
        /// Uses the minimum broker limit and the common protocol set, so the offered choices are
        /// valid on every selected device.
        /// </summary>
        private void SetReceivedValues()
        {
            MaxEventBrokers = OnvifServiceCapabilities.Minimum("Events.MaxEventBrokers", Devices);
            m_eventBrokerProtocols = OnvifServiceCapabilities.CommonSet("Events.EventBrokerProtocols", Devices);
            
            InitSetEventBrokerList();

            CheckButtons();
        }

        /// <summary>
        /// Builds the table valuemap and fills one row per broker. For example, 3 brokers give
        /// "0=1|1=x|2=x" and 0 brokers give an empty string.
        /// </summary>
        private void InitSetEventBrokerList()
        {
            String valuemap = (m_values.Count > 0) ? "0=1" : "";
            for (int i = 1; i < m_values.Count; i++)
            {
                valuemap += "|" + i + "=x";
            }
            GetSlave("Table").SetAttribute("valuemap", valuemap);

            // Sorting by key gives the same row order here and in UpdateStatus, so row i always
            // refers to the i-th address in sorted order.
            var sortedResult = from v in m_values orderby v.Key select v;
            int index = 0;
            foreach (var res in sortedResult)
            {
                string address = res.Value["Address"].Value;
                
                SetStatus(GetSlave(index, ".Icon"), res.Value["Status"]);
                
                GetSlave(index, ".Address").ValueString = address;

                IDynControl prefixctrl = GetSlave(index, ".Prefix");
                prefixctrl.ValueString = res.Value["TopicPrefix"].Value;
                prefixctrl.SetAttribute("tooltip", prefixctrl.ValueString);
                
                IDynControl filterctrl = GetSlave(index, ".Filter");
                filterctrl.ValueString = res.Value["PublishFilter"].Value;
                filterctrl.SetAttribute("tooltip", filterctrl.ValueString);

                index++;
            }
        }

        /// <summary>
        /// Builds a slave ID from a row index and a suffix. For example, (2, ".Icon") gives
        /// "2.Icon".
        /// </summary>
        private IDynControl GetSlave(int index, String name)
        {
            return GetSlave(index.ToString() + name);
        }

        /// <summary>
        /// Used on timer polls; only the row icons and tooltips change.
        /// </summary>
        private void UpdateStatus()
        {
            var sortedResult = from v in m_values orderby v.Key select v;
            int index = 0;
            foreach (var res in sortedResult)
            {
                SetStatus(GetSlave(index++, ".Icon"), res.Value["Status"]);
            }
        }

        /// <summary>
        /// When the status container holds fewer values than there are devices, the broker is
        /// missing on some device: the Offline icon is shown with a warning tooltip. A status text
        /// not listed in the switch also keeps the Offline icon, with an empty tooltip.
        /// </summary>
        private void SetStatus(IDynControl control, StringValuePairContainer status)
        {
            String tooltip = "";
            int icon = (int)EventIcon.Offline;
            
            if (status.Count != Devices.Count())
            {
                tooltip = tr("The broker is not existing on all selected devices.");
            }
            else
            {
                switch (status.Value)
                {
                    case "Connecting":
                        tooltip = tr("Connecting...");
                        icon = (int)EventIcon.Connecting;
                        break;
                    case "Connected":
                        tooltip = tr("Connected");
                        icon = (int)EventIcon.Connected;
                        break;
                    case "Offline":
                        tooltip = tr("Offline");
                        icon = (int)EventIcon.Offline;
                        break;
                }
            }

            control.SetAttribute("image", ListImages[icon]);
            control.SetAttribute("tooltip", tooltip);
        }

        /// <summary>
        /// A null control means add. A row control means edit: the row index is the number before
        /// the first '/' in its control ID, and the address is read from that row.
        /// </summary>
        private void AddEventBroker(IDynControl control = null)
        {
            if (m_createEditDialog == null
                || State == ControlState.Freeze)
            {
                return;
            }

            // The message depends on whether one device or several are selected.
            if (m_eventBrokerProtocols.Count() == 0)
            {
                string reason;
                if (Devices.Count > 1)
                {
                    reason = tr("Selected devices don't have common protocols");
                }
                else
                {
                    reason = tr("This device does not support MQTT protocols.");
                }
                TopMostMessageBox.Show(reason, tr("Event broker"),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (control != null)
            {
                int index;
                if (int.TryParse(control.Info.ControlID.Split('/')[0], out index))
                {
                    m_createEditAddress = GetSlave(index, ".Address").ValueString;
                }
            }
            else
            {
                m_createEditAddress = null;
            }

            m_createEditDialog.SetAttribute("title", m_createEditAddress != null ? tr("Edit broker") : tr("Add broker"));

            DialogResult res = m_createEditDialog.Show();
            if (res != DialogResult.OK)
            {
                return;
            }

            // Enters Saving and restarts the reply count, which OnAddDelete then counts per
            // device.
            IsValueChanged = false;
            SetState(ControlState.Saving);
            ReceivedCount = 0;

            // For each device, the helper resolves the policy ID chosen in the dialog. SaveValues
            // receives that ID as its value, through the ValueOptions callback.
            foreach (var device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ValueOptions vo = new ValueOptions(this, SaveValues, device.OnvifDeviceClass);
                m_cpHelper.GetPolicyID(device.OnvifDeviceClass, GetSlave(CIDs.CertPathValidationPolicyID).ValueString, vo);
            }
        }

        private void SaveValues(string id, object val, ValueOptions vo)
        {
            var device = vo.Device;
            string address = GetSlave(CIDs.Protocol).ValueString + "://" + GetSlave(CIDs.Address).ValueString;
            bool deleteOld = (m_createEditAddress != null) && (address != m_createEditAddress);
            string valuesKey = m_createEditAddress ?? address;
            String publishFilter = "";
            var pubfilter = GetSlave(CIDs.PublishFilter).ValueString;
            // A non-empty filter is wrapped in a TopicExpression using the ONVIF ConcreteSet
            // dialect. An empty filter leaves out the whole PublishFilter element.
            if (!String.IsNullOrEmpty(pubfilter))
            {
                publishFilter = OnvifRules.CreateXmlNode("tev:PublishFilter",
                                        OnvifRules.CreateXmlNode("wsnt:TopicExpression",
                                            "Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\"",
                                            pubfilter));
            }
            
            // TopicPrefix, UserName, CertificateID and QoS come from this device's stored values
            // combined with the dialog control. The password comes only from the dialog, and an
            // empty password is left out.
            StringBuilder requestValue = new StringBuilder();
            requestValue.Append(
                OnvifRules.CreateXmlNode("tev:EventBroker",
                    OnvifRules.CreateXmlNode("tev:Address",
                        GetSlave(CIDs.Protocol).ValueString + "://" + GetSlave(CIDs.Address).ValueString) +
                    OnvifRules.CreateXmlNode("tev:TopicPrefix",
                        m_values[valuesKey]["TopicPrefix"].Get(device, GetSlave(CIDs.TopicPrefix))) +
                    CreateOptionalNode("tev:UserName",
                        m_values[valuesKey]["UserName"].Get(device, GetSlave(CIDs.UserName))) +
                    CreateOptionalNode("tev:Password",
                        GetSlave(CIDs.Password).ValueString) +
                    CreateOptionalNode("tev:CertificateID",
                        m_cpHelper.GetCertToken(GetSlave(CIDs.CertificateID), device, m_values[valuesKey]["CertificateID"])) +
                    publishFilter +
                    OnvifRules.CreateXmlNode("tev:QoS",
                        m_values[valuesKey]["QoS"].Get(device, GetSlave(CIDs.QoS))) +
                    CreateOptionalNode("tev:CertPathValidationPolicyID", val as String)
                )
            );


            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();

            // When an edit changes the address, the old broker is deleted first, in the same
            // request list and so before the add.
            if (deleteOld)
            {
                requests.Add(
                    new DeviceValueRequest(
                        "onvif:/Events/DeleteEventBroker",
                        OnvifRules.CreateXmlNode("tev:Address", m_createEditAddress)
                    )
                );
            }

            // Only the add carries the OnAddDelete callback, so each device contributes exactly
            // one counted reply.
            requests.Add(
                new DeviceValueRequest(
                    "onvif:/Events/AddEventBroker",
                    requestValue.ToString(),
                    new ValueOptions(this, OnAddDelete)
                )
            );

            device.RequestAsync(requests);
        }

        /// <summary>
        /// Asks for confirmation, then sends DeleteEventBroker for the row's address to every
        /// device. Rows with an empty address are ignored.
        /// </summary>
        private void DeleteEventBroker(IDynControl control)
        {
            int index;
            if (int.TryParse(control.Info.ControlID.Split('/')[0], out index))
            {
                string address = GetSlave(index, ".Address").ValueString;
                if (String.IsNullOrEmpty(address))
                {
                    return;
                }

                DialogResult res = TopMostMessageBox.Show(
                        tr("Do you want to remove the selected event broker " + address + "?"),
                        tr("Remove event broker"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    SetState(ControlState.Saving);
                    foreach (var device in Devices)
                    {
                        
                        device.RequestAsync(
                            new DeviceValueRequest(
                                "onvif:/Events/DeleteEventBroker",
                                OnvifRules.CreateXmlNode("tev:Address", address),
                                new ValueOptions(this, OnAddDelete)
                            )
                        );
                    }
                }
                // The counter is reset even when the user answers No.
                ReceivedCount = 0;
            }
        }

        /// <summary>
        /// Once one reply per device has arrived, the list reloads. The state is Saving at that
        /// point, so LoadValues does a full reset rather than a status-only poll.
        /// </summary>
        protected void OnAddDelete(string id, object val, ValueOptions vo)
        {
            if (++ReceivedCount == Devices.Count())
            {
                LoadValues();
            }
        }

        /// <summary>
        /// Layout is suspended while the dialog fields are rebuilt. The protocol list comes from
        /// the common protocols, and the first entry is preselected.
        /// </summary>
        void CreateDialogShown(object sender, System.EventArgs e)
        {
            var form = sender as Form;
            if (form != null)
            {
                form.SuspendLayout();
            }
            ValueMapCreator mapCreator = new ValueMapCreator();
            foreach (String p in m_eventBrokerProtocols)
            {
                mapCreator.Add(p + "://", p);
            }
            var protocol = GetSlave(CIDs.Protocol);
            protocol.SetAttribute("valuemap", mapCreator.Create(1));
            // The option value is the bare protocol name; the "://" appears only in the display
            // text.
            protocol.ValueString = mapCreator.GetFirstKey();

            mapCreator = new ValueMapCreator();
            foreach (KeyValuePair<string, string> qos in QoSMap)
            {
                mapCreator.Add(qos.Value, qos.Key);
            }
            GetSlave(CIDs.QoS).SetAttribute("valuemap", mapCreator.Create(1));
            GetSlave(CIDs.QoS).ValueString = mapCreator.GetFirstKey();

            // In edit mode the stored URL is split into protocol and remainder. Stored field
            // values are then copied into the controls, and the password is cleared because it is
            // never read back.
            if (m_createEditAddress != null)
            {
                RcppTools.Url url = new RcppTools.Url(m_createEditAddress);
                GetSlave(CIDs.Protocol).ValueString = url.Protocol;
                GetSlave(CIDs.Address).ValueString = url.ID;
                m_values[m_createEditAddress]["TopicPrefix"].Assign(GetSlave(CIDs.TopicPrefix));
                m_values[m_createEditAddress]["UserName"].Assign(GetSlave(CIDs.UserName));
                GetSlave(CIDs.Password).ValueString = "";
                m_cpHelper.Set(GetSlave(CIDs.CertificateID), m_values[m_createEditAddress]["CertificateID"], true);
                m_cpHelper.Set(GetSlave(CIDs.CertPathValidationPolicyID), m_values[m_createEditAddress]["CertPathValidationPolicyID"], false);
                m_values[m_createEditAddress]["PublishFilter"].Assign(GetSlave(CIDs.PublishFilter));
                m_values[m_createEditAddress]["QoS"].Assign(GetSlave(CIDs.QoS));
            }
            else
            {
                foreach (var kv in m_registeredControlsByKey)
                {
                    // QoS and Protocol are skipped because they were already set to their first
                    // entry above. Clearing them would leave no level or protocol selected.
                    if (kv.Key != CIDs.QoS && kv.Key != CIDs.Protocol && kv.Key.StartsWith("Param-"))
                    {
                        kv.Value.ValueString = "";
                    }
                }
                // In add mode OK starts disabled, until OnValueChanged finds a valid address and
                // prefix.
                GetSlave(CIDs.Ok).SetAttribute("enabled", "False");
                m_cpHelper.Set(GetSlave(CIDs.CertificateID), new StringValuePairContainer(), true);
                m_cpHelper.Set(GetSlave(CIDs.CertPathValidationPolicyID), new StringValuePairContainer(), false);
            }

            // Applies the secure-protocol rule to the preselected or restored protocol.
            ProtocolChanged(protocol);

            // The certificate selector stays visible when a certificate is already set, or when
            // any device offers the AdvancedSecurity service.
            bool showCertSelector = !String.IsNullOrEmpty(GetSlave(CIDs.CertificateID).ValueString);
            foreach (IDevice device in Devices)
            {
                if (device.OnvifDeviceClass.ServiceAvailable(ServiceEn.AdvancedSecurity))
                {
                    showCertSelector = true;
                }
            }
            GetSlave(CIDs.CertificateID).Visible = showCertSelector;
            if (form != null)
            {
                form.ResumeLayout();
            }
        }

        /// <summary>
        /// Runs only for a single device. It flags an address whose combined key already exists in
        /// m_values. The address being edited is not compared, so keeping it unchanged is not
        /// flagged.
        /// </summary>
        private void checkForAddressDuplicate()
        {
            if (Devices.Count == 1)
            {
                var address = GetSlave(CIDs.Address);
                bool alreadyExists = false;
                var newAddress = GetSlave(CIDs.Protocol).ValueString + "://" + address.ValueString;
                if (newAddress != m_createEditAddress)
                {
                    alreadyExists = m_values.ContainsKey(newAddress);
                }
                address.SetStatus(s_duplicate, alreadyExists);
            }
        }

        static StatusInfo s_duplicate = new StatusInfo(ControlStatus.Error, tr("Duplicate Address"));

        /// <summary>
        /// For example, with MaxEventBrokers 2 and 2 stored brokers, Add is disabled. A limit of 0
        /// also disables it.
        /// </summary>
        private void CheckButtons()
        {
            GetSlave(CIDs.AddBroker).AlwaysDisabled = (m_values.Count >= MaxEventBrokers);
        }

        /// <summary>
        /// Polls run only in the Loaded state, so they never overlap a load or a save.
        /// </summary>
        private void OnUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (State != ControlState.Loaded)
            {
                return;
            }
            LoadValues();
        }

        /// <summary>
        /// Replies that arrive while the control is neither Loading nor Loaded are ignored, for
        /// example during Saving.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo)
        {
            if (State != ControlState.Loading
                && State != ControlState.Loaded)
            {
                return;
            }

            VOOnvif volist = vo as VOOnvif;

            if (volist.Operation.Name == "GetEventBrokers")
            {
                // Each broker is stored under the text of its first child. Every child element is
                // recorded under its local name, with a value per device.
                foreach (XmlNode broker in volist.Operation.GetResponse().ChildNodes)
                {
                    string addressKey = broker.FirstChild.InnerText;
                    foreach (XmlNode entry in broker.ChildNodes)
                    {
                        m_values[addressKey][entry.LocalName].SetValue(vo.Device, entry.InnerText);
                    }
                }
            }

            // Replies of any kind, including the certificate helper's, count toward RequestCount.
            // A poll that completes in the Loaded state only refreshes the icons. A first load
            // fills the list, starts polling and switches to Loaded.
            if (++ReceivedCount == RequestCount)
            {
                if (State == ControlState.Loaded)
                {
                    UpdateStatus();
                }
                else
                {
                    SetReceivedValues();

                    m_updateTimer.Start();
                    SetState(ControlState.Loaded);
                }
            }
        }

        /// <summary>
        /// Only "mqtts" and "wss" enable the certificate and policy fields. For any other protocol
        /// these fields are disabled and cleared, so no stale values are sent.
        /// </summary>
        private void ProtocolChanged(IDynControl dc)
        {
            bool useSecureComm = (dc.ValueString == "mqtts") || (dc.ValueString == "wss");
            GetSlave(CIDs.CertificateID).AlwaysDisabled = !useSecureComm;
            GetSlave(CIDs.CertPathValidationPolicyID).AlwaysDisabled = !useSecureComm;

            if (!useSecureComm)
            {
                GetSlave(CIDs.CertificateID).ValueString = "";
                GetSlave(CIDs.CertPathValidationPolicyID).ValueString = "";
            }
        }
    }
}
