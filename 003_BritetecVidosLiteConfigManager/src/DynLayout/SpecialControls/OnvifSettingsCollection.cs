/*
 * Registers a factory for each ONVIF settings page under its settings ID, and implements the page
 * for a device's relay outputs. LoadValues asks every selected device for its relay outputs. Each
 * reply comes back through OnValuesReceived, and m_loadValuesModeEn tells SetReceivedValues
 * whether it holds the relay list or one round of relay output options. Options are then requested
 * one relay per device per round until none is left, and only after that is the live relay state
 * shown. Choosing a relay refreshes its options, values and state. Save sends the edited settings,
 * Activate and Deactivate switch the relay, and pushed events keep a per-token state cache.
 */
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Collections;
using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Drawing.Drawing2D;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Linq;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Static registry that maps a settings ID string to the factory delegate creating that
    /// settings page for a given OnvifBaseControl.
    /// </summary>
    public class OnvifSettingsCollection
    {
        public delegate IOnvifSettings CreateOnvifSettingsDelegate(OnvifBaseControl parent);

        /// <summary>
        /// Filled by LoadControls with Dictionary.Add, which throws ArgumentException on a
        /// duplicate key, so LoadControls must run only once per process.
        /// </summary>
        public static Dictionary<string, CreateOnvifSettingsDelegate> Control = new Dictionary<string, CreateOnvifSettingsDelegate>();

        public static void LoadControls()
        {
            Control.Add(OnvifSettingsDeviceNetworkInterface.SettingsID, OnvifSettingsDeviceNetworkInterface.CreateOnvifSettings);
            Control.Add(OnvifSettingsDeviceSystemDateAndTime.SettingsID, OnvifSettingsDeviceSystemDateAndTime.CreateOnvifSettings);
            Control.Add(OnvifSettingsDeviceIORelayOutputs.SettingsID, OnvifSettingsDeviceIORelayOutputs.CreateOnvifSettings);
            Control.Add(OnvifSettingsDeviceScopes.SettingsID, OnvifSettingsDeviceScopes.CreateOnvifSettings);
            Control.Add(OnvifSettingsDeviceStorageConfiguration.SettingsID, OnvifSettingsDeviceStorageConfiguration.CreateOnvifSettings);
            Control.Add(OnvifSettingsMediaProfilesVideoEncoder.SettingsID, OnvifSettingsMediaProfilesVideoEncoder.CreateOnvifSettings);
            Control.Add(OnvifSettingsMediaProfilesAudioEncoder.SettingsID, OnvifSettingsMediaProfilesAudioEncoder.CreateOnvifSettings);
            Control.Add(OnvifSettingsMediaOSD.SettingsID, OnvifSettingsMediaOSD.CreateOnvifSettings);
            Control.Add(OnvifSettingsMediaVideoSourceModes.SettingsID, OnvifSettingsMediaVideoSourceModes.CreateOnvifSettings);
            Control.Add(OnvifSettingsImagingImagingSettings.SettingsID, OnvifSettingsImagingImagingSettings.CreateOnvifSettings);
            Control.Add(OnvifSettingsSecurityCertificates.SettingsID, OnvifSettingsSecurityCertificates.CreateOnvifSettings);
            Control.Add(OnvifSettingsAnalyticsVAConfiguration.SettingsID, OnvifSettingsAnalyticsVAConfiguration.CreateOnvifSettings);
            Control.Add(OnvifSettingsAnalyticsModules.SettingsID, OnvifSettingsAnalyticsModules.CreateOnvifSettings);
            Control.Add(OnvifSettingsAnalyticsRules.SettingsID, OnvifSettingsAnalyticsRules.CreateOnvifSettings);
            Control.Add(OnvifSettingsRecordingRecordings.SettingsID, OnvifSettingsRecordingRecordings.CreateOnvifSettings);
            Control.Add(OnvifRecordingExport.SettingsID, OnvifRecordingExport.CreateOnvifSettings);
            Control.Add(OnvifSettingsAppManagement.SettingsID, OnvifSettingsAppManagement.CreateOnvifSettings);
        }
    }

    /// <summary>
    /// Settings page for relay outputs. Only relay tokens reported by every selected device are
    /// offered, and one set of edited values is written to all of those devices at once.
    /// </summary>
    class OnvifSettingsDeviceIORelayOutputs : OnvifSettings
    {
        /// <summary>
        /// Child control names, used both with GetSlave and as the target names that OnValueChanged
        /// switches on.
        /// </summary>
        public class CIDs
        {
            public const string Relays = "Relays";
            public const string Mode = "Mode";
            public const string IdleState = "IdleState";
            public const string DelayTime = "DelayTime";
            public const string State = "State";
            public const string Activate = "Activate";
            public const string Deactivate = "Deactivate";
        }

        /// <summary>
        /// Raw property strings of one relay as read from a GetRelayOutputs reply. Each field stays
        /// empty when its element is missing.
        /// </summary>
        public class RelayOutput
        {
            public string Token = "";
            public string Mode = "";
            public string DelayTime = "";
            public string IdleState = "";

            public RelayOutput(string token)
            {
                Token = token;
            }
        }

        /// <summary>
        /// Options of one relay on one device. ValuesReceivedStatus starts at Load, the first enum
        /// value, moves to Parse when the options request is queued, and reaches Done once the
        /// reply has been parsed.
        /// </summary>
        public class RelayOutputOptions
        {
            public enum ValuesReceivedStatusEn
            {
                Load,
                Parse,
                Done
            }

            public string Token = "";
            public List<string> Mode = new List<string>();
            public List<string> DelayTimes = new List<string>();
            public bool Discrete;
            public ValuesReceivedStatusEn ValuesReceivedStatus;

            public RelayOutputOptions(string token)
            {
                Token = token;
            }
        }

        /// <summary>
        /// Records which request is outstanding, so SetReceivedValues knows which kind of reply it
        /// is parsing.
        /// </summary>
        public enum LoadValuesModeEn
        {
            GetRelayOutputs,
            GetRelayOutputOptions,
            None
        }

        private LoadValuesModeEn m_loadValuesModeEn;
        /// <summary>
        /// Tree of the selectable relay tokens. Its last selected level-0 object is the token that
        /// saving, options, values and state all work on.
        /// </summary>
        private GTreeMap<string, string> m_treeMap = new GTreeMap<string, string>();

        /// <summary>
        /// Relay list per device, rebuilt on each GetRelayOutputs reply.
        /// </summary>
        private Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutput>> m_relayOutputsByDevice = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutput>>();
        /// <summary>
        /// Options entries per device. Only devices offering the DeviceIO service get an entry
        /// here.
        /// </summary>
        private Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutputOptions>> m_relayOutputOptionsByDevice = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutputOptions>>();

        /// <summary>
        /// Latest logical state per relay token, taken from events. It is keyed by token alone, so
        /// equal tokens on different devices share one entry.
        /// </summary>
        private Dictionary<string, string> m_relayStateByToken = new Dictionary<string, string>();

        /// <summary>
        /// Sends a change on a child control to its handler. When no key is given, the target is
        /// derived from the control's ID and parsed for its name.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(key))
            {
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            }
            CmTarget tr = ControlManagerTools.Parse(key);

            switch (tr.Name)
            {
                case CIDs.Relays:
                    // Picking a relay in the tree is not an edit of settings, so the tree's own
                    // changed flag is cleared.
                    iDynControl.IsValueChanged = false;
                    // If the user chooses to save unsaved changes, the selection change stops here
                    // instead of loading the new relay.
                    if (ShallSaveValues())
                    {
                        return;
                    }
                    // Must run after ShallSaveValues, which still reads the previous token for its
                    // prompt and save. After this call, every other method reads the newly
                    // selected token.
                    m_treeMap.UpdateLastSelectedNodes(iDynControl);

                    SelectedRelayIndexChanged();

                return;

                case CIDs.Activate:
                    SetRelayOutputState(true);
                    return;

                case CIDs.Deactivate:
                    SetRelayOutputState(false);
                    return;

                // Any other child is a settings field, so editing it marks the page as holding
                // unsaved changes.
                default:
                    SetControlChanged(iDynControl, key);
                break;
            }
        }
        
        /// <summary>
        /// Ignores both arguments and only sets the page-wide changed flag on the base control.
        /// </summary>
        private void SetControlChanged(IDynControl iDynControl, string key)
        {
            m_onvifBaseControl.SetValueChanged(true);
        }

        public static string SettingsID { get { return "deviceio.relayoutputs"; } }

        /// <summary>
        /// Looks up a translation of text under this page's translation context.
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("OnvifSettingsDeviceIORelayOutputs", text);
        }

        public OnvifSettingsDeviceIORelayOutputs(OnvifBaseControl parent)
            : base(parent)
        {
            // Subscribes to relay trigger events. The pushed messages arrive in
            // EventManagerPullMessagesReceived and feed m_relayStateByToken.
            m_eventTopics = new string[] { @"Device/Trigger/Relay//." };
        }

        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsDeviceIORelayOutputs(parent);
        }

        /// <summary>
        /// The mode is set before the request is issued, so the reply is parsed as the relay list.
        /// </summary>
        public override void LoadValues()
        {
            base.LoadValues();

            m_loadValuesModeEn = LoadValuesModeEn.GetRelayOutputs;
            List<string> commands = new List<string>();

            commands.Add("onvif:/Device/GetRelayOutputs");
            
            m_onvifBaseControl.LoadValues(commands);
        }

        /// <summary>
        /// Each call queues at most one options request per device: the first entry still in Load,
        /// which is marked Parse. The inner break also stops a second Add for the same device key,
        /// which would throw. Example: device A with R1 and R2, and device B with R1. Round one
        /// asks A for R1 and B for R1, round two asks A for R2, and round three queues nothing and
        /// returns false.
        /// </summary>
        private bool LoadRelayOutputOptions()
        {
            Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<DeviceValueRequest>> requestsByDevice = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<DeviceValueRequest>>();
            foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutputOptions>> pair in m_relayOutputOptionsByDevice)
            {
                foreach (RelayOutputOptions op in pair.Value)
                {
                    if (op.ValuesReceivedStatus == RelayOutputOptions.ValuesReceivedStatusEn.Load)
                    {
                        op.ValuesReceivedStatus = RelayOutputOptions.ValuesReceivedStatusEn.Parse;

                        List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
                        requests.Add(new DeviceValueRequest(
                            "onvif:/DeviceIO/GetRelayOutputOptions",
                            new Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice.OnvifOperationAttachment("RelayOutputToken", op.Token)));
                        
                        requestsByDevice.Add(pair.Key, requests);
                        break;
                    }
                }
            }


            if (requestsByDevice.Count > 0)
            {
                m_loadValuesModeEn = LoadValuesModeEn.GetRelayOutputOptions;
                m_onvifBaseControl.LoadValues(requestsByDevice);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one parameter set that is shared by all devices. A field whose control holds
        /// differing values across devices is sent as the multiple-value marker rather than as a
        /// value.
        /// </summary>
        public override void SaveValues()
        {
            string token = m_treeMap.GetLastSelectedNodeL0Object;
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            DeviceValueRequest.Parameters parameters = new DeviceValueRequest.Parameters();
            parameters.Add("Token", token);
            if (!GetSlave(CIDs.Mode).MultipleValue)
            {
                parameters.Add("Mode", GetSlave(CIDs.Mode).ValueString);
            }
            else
            {
                parameters.Add("Mode", "####_MULTIPLE_####");
            }

            if (!GetSlave(CIDs.IdleState).MultipleValue)
            {
                parameters.Add("IdleState", GetSlave(CIDs.IdleState).ValueString);
            }
            else
            {
                parameters.Add("IdleState", "####_MULTIPLE_####");
            }

            if (!GetSlave(CIDs.DelayTime).MultipleValue)
            {
                // The control holds whole seconds, and they are sent as an ISO 8601 duration, so 5
                // becomes PT5S. ParseDelayTimeSeconds turns the reply form back into digits.
                parameters.Add("DelayTime", String.Format("PT{0}S", GetSlave(CIDs.DelayTime).ValueString));
            }
            else
            {
                parameters.Add("DelayTime", "####_MULTIPLE_####");
            }

            Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<DeviceValueRequest>> requestsByDevice = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<DeviceValueRequest>>();
            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in Devices)
            {
                List<DeviceValueRequest> requests = new List<DeviceValueRequest>();

                // Devices offering the DeviceIO service get the DeviceIO operation, and all others
                // get the Device service operation with the same parameters.
                if ( device.OnvifDeviceClass.ServiceAvailable(ServiceEn.DeviceIO))
                {
                    requests.Add(new DeviceValueRequest(
                        "onvif:/DeviceIO/SetRelayOutputSettings",
                        parameters));
                }
                else
                {
                    requests.Add(new DeviceValueRequest(
                        "onvif:/Device/SetRelayOutputSettings",
                        parameters));
                }
                requestsByDevice.Add(device, requests);
            }

            m_onvifBaseControl.SaveValues(requestsByDevice);
        }
        
        /// <summary>
        /// Dispatches the reply by mode, then chains the next options round. When no request was
        /// queued, the round trip is over and the cached relay state is shown.
        /// </summary>
        private void SetReceivedValues()
        {
            if (m_loadValuesModeEn == LoadValuesModeEn.GetRelayOutputs)
            {
                SetReceivedValuesRelayOutputs();
            }
            else if (m_loadValuesModeEn == LoadValuesModeEn.GetRelayOutputOptions)
            {
                SetReceivedValuesRelayOutputOptions();
                // Refreshed after each options round, so the selected relay's choices grow as more
                // device replies come in.
                SelectedRelayIndexChanged();
            }

            if (!LoadRelayOutputOptions())
            {
                UpdateRelayState();
            }
        }

        /// <summary>
        /// Rebuilds all per-device data from scratch, including options tracking, so every options
        /// entry restarts in Load.
        /// </summary>
        private void SetReceivedValuesRelayOutputs()
        {
            m_treeMap.Clear();
            m_relayOutputsByDevice.Clear();
            m_relayOutputOptionsByDevice.Clear();

            // check how often every relay output token appears
            // if count is equal to #Devices, then this token is global
            Dictionary<string, int> relayOutputTokenCount = new Dictionary<string, int>();

            bool supportsDeviceIOService = false;

            XmlNode on = null;
            // For each device, reads the parsed GetRelayOutputs reply node and collects each
            // RelayOutputs element that carries a token attribute.
            foreach (Device device in Devices)
            {
                supportsDeviceIOService = false;
                if (device.OnvifDeviceClass.ServiceAvailable(ServiceEn.DeviceIO))
                {
                    supportsDeviceIOService = true;
                }
                
                on = device.OnvifDeviceClass.GetServiceOperationNode("Device/GetRelayOutputs", false, true);
                if (on != null)
                {
                    List<RelayOutput> outputs = new List<RelayOutput>();
                    List<RelayOutputOptions> outputOptions = new List<RelayOutputOptions>();

                    foreach (XmlNode node in on.ChildNodes)
                    {
                        if (node.LocalName == "RelayOutputs")
                        {
                            // Relay elements without a token attribute are skipped entirely and
                            // are not counted.
                            XmlNode attrToken = node.Attributes.GetNamedItem("token");
                            if (attrToken != null)
                            {
                                RelayOutput op = new RelayOutput(attrToken.InnerText);
                                foreach (XmlNode child in node.ChildNodes)
                                {
                                    if (child.LocalName == "Properties")
                                    {
                                        foreach (XmlNode pop in child.ChildNodes)
                                        {
                                            switch (pop.LocalName)
                                            {
                                                case "Mode":
                                                    op.Mode = pop.InnerText;
                                                    break;

                                                case "DelayTime":
                                                    op.DelayTime = pop.InnerText;
                                                    break;

                                                case "IdleState":
                                                    op.IdleState = pop.InnerText;
                                                    break;
                                            }
                                        }
                                    }
                                }
                                outputs.Add(op);

                                // Options are tracked only where the DeviceIO service exists, so
                                // devices without it never take part in option requests or in
                                // SetOptions.
                                if (supportsDeviceIOService)
                                {
                                    outputOptions.Add(new RelayOutputOptions(op.Token));
                                }

                                // Counts the devices reporting each token. Example: with three
                                // devices, R1 reported by all three reaches 3 and is listed, while
                                // R2 reported by two stays at 2 and is hidden.
                                if (relayOutputTokenCount.ContainsKey(op.Token))
                                {
                                    int v = relayOutputTokenCount[op.Token];
                                    ++v;
                                    relayOutputTokenCount[op.Token] = v;
                                }
                                else
                                {
                                    relayOutputTokenCount.Add(op.Token, 1);
                                }
                            }
                        }
                    }

                    // Guards against a repeated device in Devices, where Add would throw. The
                    // first list stored wins.
                    if (!m_relayOutputsByDevice.ContainsKey(device))
                    {
                        m_relayOutputsByDevice.Add(device, outputs);
                    }

                    if (supportsDeviceIOService && !m_relayOutputOptionsByDevice.ContainsKey(device))
                    {
                        m_relayOutputOptionsByDevice.Add(device, outputOptions);
                    }
                }
            }

            // filling m_treeMap
            foreach (KeyValuePair<string, int> pair in relayOutputTokenCount)
            {
                // Only tokens whose count equals the number of devices reach the tree, so a
                // selection always names a relay known to every device.
                if (pair.Value == Devices.Count())
                {
                    m_treeMap.AddNode(null, pair.Key, pair.Key, pair.Key);
                }
            }

            // Hands the new nodes to the Relays control, then reselects the previously chosen
            // relay, so a reload keeps the user's selection.
            GetSlave(CIDs.Relays).Set("AddNodes", m_treeMap.Nodes);
            m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.Relays));
        }

        /// <summary>
        /// For each DeviceIO device, matches the RelayOutputOptions elements in its reply against
        /// that device's entries by token. Only entries in Parse take values, so entries already
        /// Done are never filled twice.
        /// </summary>
        private void SetReceivedValuesRelayOutputOptions()
        {
            foreach (Device device in Devices)
            {
                if (device.OnvifDeviceClass.ServiceAvailable(ServiceEn.DeviceIO))
                {
                    List<RelayOutputOptions> options = null;
                    if (m_relayOutputOptionsByDevice.TryGetValue(device, out options))
                    {
                        XmlNode on = null;
                        on = device.OnvifDeviceClass.GetServiceOperationNode("DeviceIO/GetRelayOutputOptions", false, true);
                        if (on != null)
                        {
                            foreach(XmlNode node in on.ChildNodes)
                            {
                                if (node.LocalName == "RelayOutputOptions")
                                {
                                    XmlNode token = node.Attributes.GetNamedItem("token");
                                    if (token == null)
                                    {
                                        // An element without a token ends parsing of the rest of
                                        // this device's reply, not just of this element.
                                        break;
                                    }

                                    RelayOutputOptions outputOption = null;
                                    foreach (RelayOutputOptions op in options)
                                    {
                                        if (op.Token == token.InnerText)
                                        {
                                            if (op.ValuesReceivedStatus == RelayOutputOptions.ValuesReceivedStatusEn.Parse)
                                            {
                                                outputOption = op;
                                            }
                                            break;
                                        }
                                    }

                                    if (outputOption == null)
                                    {
                                        // A token that is unknown, or whose entry is not waiting
                                        // in Parse, also ends the scan of this device's reply.
                                        break;
                                    }

                                    outputOption.ValuesReceivedStatus = RelayOutputOptions.ValuesReceivedStatusEn.Done;

                                    foreach (XmlNode child in node.ChildNodes)
                                    {
                                        switch (child.LocalName)
                                        {
                                            case "Mode":
                                                outputOption.Mode.Add(child.InnerText);
                                                break;

                                            case "DelayTimes":
                                                {
                                                    // DelayTimes is a space-separated list, so "1 5 10"
                                                    // becomes three entries. Trim drops the outer
                                                    // whitespace first.
                                                    string[] delayTimes = child.InnerText.Trim().Split(" ".ToCharArray());
                                                    foreach (string delayTime in delayTimes)
                                                    {
                                                        outputOption.DelayTimes.Add(delayTime);
                                                    }
                                                }
                                                break;

                                            case "Discrete":
                                                outputOption.Discrete = GuardedConvert.ToBoolean(child.InnerText);
                                                break;
                                        }                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Clears the three setting controls, then merges the parsed options for the selected token
        /// from all devices into value maps for Mode and DelayTime. Only entries in Done
        /// contribute.
        /// </summary>
        private void SetOptions()
        {
            GetSlave(CIDs.Mode).Reset();
            GetSlave(CIDs.DelayTime).Reset();
            GetSlave(CIDs.IdleState).Reset();
            
            string token = m_treeMap.GetLastSelectedNodeL0Object;
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            // falls es mehr als ein device gibt
            ValueMapCreator mode = new ValueMapCreator();
            ValueMapCreator delayTime = new ValueMapCreator();
            // Collects Discrete from every device that has options for this token. Its
            // MultipleValue case below gives DelayTime an empty value map.
            ValueContainer.BoolValueContainer discrete = new ValueContainer.BoolValueContainer();

            foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutputOptions>> pair in m_relayOutputOptionsByDevice)
            {
                foreach(RelayOutputOptions op in pair.Value)
                {
                    if (op.Token == token && op.ValuesReceivedStatus == RelayOutputOptions.ValuesReceivedStatusEn.Done)
                    {
                        foreach(string m in op.Mode)
                        {
                            mode.Add(m);
                        }

                        foreach(string o in op.DelayTimes)
                        {
                            delayTime.Add(o);
                        }
                        discrete.Value = op.Discrete;
                    }
                }
            }

            // The value map is built from all collected modes together with the device count.
            string modeValueMap = mode.Create(Devices.Count());
            DynComboBox ctrl = GetSlave(CIDs.Mode) as DynComboBox;

            // The combo's map is replaced only when the new map is non-empty and differs from the
            // current one. An empty map leaves the previous choices in place.
            if (ctrl != null && modeValueMap.Length > 0 && modeValueMap != ctrl.GetValueMap())
            {
                ctrl.SetValueMap(modeValueMap);
            }

            if (discrete.MultipleValue)
            {
                GetSlave(CIDs.DelayTime).SetAttribute("valuemap", "");
            }
            else
            {
                // Only discrete relays get a list of allowed delay times. Non-discrete ones get an
                // empty value map.
                if (discrete.Value)
                {
                    string delayTimeValueMap = delayTime.Create(Devices.Count());

                    if (delayTimeValueMap.Length > 0)
                    {
                        GetSlave(CIDs.DelayTime).SetAttribute("valuemap", delayTimeValueMap);
                    }
                }
                else
                {
                    GetSlave(CIDs.DelayTime).SetAttribute("valuemap", "");
                }
            }
        }

        /// <summary>
        /// Fills the controls from each device's relay with the selected token. AddValue runs once
        /// per matching device, so the controls collect one value per device. With no selection,
        /// the fields are emptied and locked.
        /// </summary>
        private void SetRelayOutputValues()
        {
            string token = m_treeMap.GetLastSelectedNodeL0Object;

            if (string.IsNullOrEmpty(token))
            {
                GetSlave(CIDs.Mode).ValueString = "";
                GetSlave(CIDs.IdleState).ValueString = "";
                GetSlave(CIDs.DelayTime).ValueString = "";

                GetSlave(CIDs.Mode).AlwaysDisabled = true;
                GetSlave(CIDs.DelayTime).AlwaysDisabled = true;
                GetSlave(CIDs.IdleState).AlwaysDisabled = true;

                return;
            }

            foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<RelayOutput>> pair in m_relayOutputsByDevice)
            {
                foreach (RelayOutput op in pair.Value)
                {
                    if (token == op.Token)
                    {
                        GetSlave(CIDs.Mode).AddValue(null, op.Mode);
                        GetSlave(CIDs.IdleState).AddValue(null, op.IdleState);
                        // The stored duration is reduced to its digits, so PT5S is shown as 5.
                        GetSlave(CIDs.DelayTime).AddValue(null, ParseDelayTimeSeconds(op.DelayTime));
                    }
                }
            }

            GetSlave(CIDs.Mode).AlwaysDisabled = false;
            GetSlave(CIDs.DelayTime).AlwaysDisabled = false;
            GetSlave(CIDs.IdleState).AlwaysDisabled = false;
        }

        /// <summary>
        /// Sends one SetRelayOutputState request with the selected token, marked active or
        /// inactive. It uses the list overload of SaveValues with no per-device map, and always the
        /// Device service operation.
        /// </summary>
        private void SetRelayOutputState(bool on)
        {

            string token = m_treeMap.GetLastSelectedNodeL0Object;
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            DeviceValueRequest.Parameters parameters = new DeviceValueRequest.Parameters();
            parameters.Add("RelayOutputToken", token);
            parameters.Add("LogicalState", on ? "active" : "inactive");

            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            requests.Add(new DeviceValueRequest(
                "onvif:/Device/SetRelayOutputState",
                parameters));

            m_onvifBaseControl.SaveValues(requests);
        }

        /// <summary>
        /// Empties the state field and drops all cached event states, so only events received after
        /// this call are shown.
        /// </summary>
        public override void Reset()
        {
            GetSlave(CIDs.State).ValueString = "";

            m_relayStateByToken.Clear();

        }
  
        /// <summary>
        /// Returns true only when there were unsaved edits for a selected relay and the user chose
        /// Yes, which starts the parent's save. Without a selection or without edits, it returns
        /// false and asks nothing.
        /// </summary>
        private bool ShallSaveValues()
        {
            if (!m_onvifBaseControl.IDynControl.IsValueChanged)
            {
                return false;
            }

            string token = m_treeMap.GetLastSelectedNodeL0Object;
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            DialogResult dr = Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(
                string.Format(tr("Settings for relay '{0}' contain unsaved changes."), token) + FormsDynTabPage.InfoText.DoYouWantToSave,
                FormsDynTabPage.InfoText.Warning,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation);

            if (dr == DialogResult.Yes)
            {
                m_onvifBaseControl.IDynControl.Info.IDynParentControl.SaveValues();
                return true;
            }   
            else
            {
                // A No answer drops the edits; the new relay's values replace them.
                m_onvifBaseControl.SetValueChanged(false);
                return false;
            }
        }

        /// <summary>
        /// Keeps only the decimal digits of the input, in order. Example: PT5S gives 5 and an empty
        /// string gives an empty string.
        /// </summary>
        private string ParseDelayTimeSeconds(string delayTime)
        {
            StringBuilder result = new StringBuilder();
            foreach (char ch in delayTime)
            {
                switch(ch)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        result.Append(ch);
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Enables Activate and Deactivate only while a relay is selected. It shows the cached
        /// event state for that token, and an empty field when no event has arrived for it yet.
        /// </summary>
        private void UpdateRelayState()
        {
            string token = m_treeMap.GetLastSelectedNodeL0Object;

            GetSlave(CIDs.Activate).AlwaysDisabled = String.IsNullOrEmpty(token);
            GetSlave(CIDs.Deactivate).AlwaysDisabled = String.IsNullOrEmpty(token);

            if (String.IsNullOrEmpty(token))
            {
                GetSlave(CIDs.State).ValueString = "";
                return;
            }

            string value = "";
            if (m_relayStateByToken.TryGetValue(token, out value))
            {
                GetSlave(CIDs.State).ValueString = value;
            }
            else
            {
                GetSlave(CIDs.State).ValueString = "";
            }
        }

        /// <summary>
        /// SetOptions resets the three setting controls, so it must run before
        /// SetRelayOutputValues. Run the other way round, the freshly added values would be wiped.
        /// </summary>
        private void SelectedRelayIndexChanged()
        {
            SetOptions();
            SetRelayOutputValues();
            UpdateRelayState();
        }

#region Interface

        /// <summary>
        /// Only a successful reply is parsed. A failed one returns false and leaves all state and
        /// controls untouched.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            if (successful)
            {
                SetReceivedValues();
                return true;
            }
    
            return false;
        }

        /// <summary>
        /// Reads each pushed message: the relay token comes from a source item named RelayToken or
        /// OutputToken, and the state from any data item whose name contains LogicalState. The
        /// result is stored under that token in the state cache.
        /// </summary>
        protected override void EventManagerPullMessagesReceived(OnvifEventManager sender, OEPullMessagesResponse response)
        {
            if (response == null)
            {
                return;
            }

            bool change = false;
            string relayToken = "";
            string state = "";
            foreach (OENotificationMessage nm in response.NotificationMessages)
            {
                foreach (StringPairObject source in nm.Source)
                {
                    if (source.Name == "RelayToken" || source.Name == "OutputToken")
                    {
                        relayToken = source.Value;
                    }
                }

                foreach (StringPairObject data in nm.Data.SimpleItems)
                {
                    if (data.Name.Contains("LogicalState"))
                    {
                        state = data.Value;
                    }
                }

                // Messages with no relay token are ignored. Any stored state marks the batch as
                // changed.
                if (relayToken.Length > 0)
                {
                    change = true;
                    if (m_relayStateByToken.ContainsKey(relayToken))
                    {
                        m_relayStateByToken[relayToken] = state;
                    }
                    else
                    {
                        m_relayStateByToken.Add(relayToken, state);
                    }
                }
            }

            // The display is refreshed once per batch, and only when at least one state was
            // stored.
            if (!change)
            {
                return;
            }
            
            UpdateRelayState();          
        }

#endregion
        
    }

}
