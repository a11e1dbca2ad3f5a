/*
 * Connects the ONVIF recording settings page to the devices being edited. InitSetIndexControl
 * fills the recording token selector from capabilities shared by all devices. It then passes
 * InitSetRecordingControls as the callback for CheckRecordingOptions; that callback loads the
 * selected recording's configuration into the controls and builds the index-to-track map in
 * m_deviceValueCollection. SaveValues reads that same map back, together with the per-index track
 * controls, and builds SetRecordingConfiguration and SetTrackConfiguration requests for each
 * device. The add and remove actions show a dialog or a confirmation first and then send a single
 * Create or Delete request through the parent control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Settings handler for the "recording" mode of the parent OnvifBaseControl; it adds recording
    /// and track editing on top of OnvifSettingsRecording.
    /// </summary>
    public class OnvifSettingsRecordingRecordings : OnvifSettingsRecording
    {
        /// <summary>
        /// Handles the recording selector's index events: Added and Removed open the create and
        /// delete flows, and Changed reloads the controls for the newly chosen recording.
        /// </summary>
        public override void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            switch (action)
            {
                case ValueChangedAction.Added:
                    AddRecording();
                    break;

                case ValueChangedAction.Removed:
                    RemoveRecording();
                    break;

                case ValueChangedAction.Changed:
                    // Only a change of the RecordingToken selector reloads the page; Changed
                    // events from other index controls are ignored here.
                    string target = ControlManagerTools.GetTarget(iDynControl.Info.ID);
                    if (target == "RecordingToken")
                    {
                        // When ShallSaveValues returns true, the method leaves before the controls
                        // are reloaded for the new token.
                        if (ShallSaveValues())
                        {
                            // prevent tabpage value changed
                            return;
                        }

                        // Reloads options and values for the selected recording; the controls are
                        // filled later by the InitSetRecordingControls callback.
                        InitCheckRecordingControls();
                    }
                    break;
            }
        }

        /// <summary>
        /// Routes a value change either to a track action button or to change tracking. A null
        /// control is ignored.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
            {
                return;
            }

            // With no explicit key, the target derived from the control's ID is used. This gives
            // the same key format that ControlManagerTools.Parse expects.
            if (string.IsNullOrEmpty(key))
            {
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            }

            // The parsed target supplies both the action name and the row index, so a per-row
            // RemoveTrack button deletes the track at that row.
            CmTarget cmTarget = ControlManagerTools.Parse(key);
            switch (cmTarget.Name)
            {
                case "RemoveTrack":
                    RemoveTrack(cmTarget.Index);
                    break;

                case "AddTrack":
                    AddTrack();
                    break;

                // Any other control counts as an edit: its key is remembered in m_changedValues
                // and the parent is marked as having unsaved changes.
                default:
                    m_changedValues.Add(key);
                    m_onvifBaseControl.SetValueChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Fixed identifier of this settings page.
        /// </summary>
        public static string SettingsID
        {
            get
            {
                return "RecordingRecordings";
            }
        }

        /// <summary>
        /// Switches the parent control into "recording" mode as soon as the handler is created.
        /// </summary>
        public OnvifSettingsRecordingRecordings(OnvifBaseControl parent)
            :
            base(parent)
        {
            m_onvifBaseControl.Mode = "recording";
        }

        /// <summary>
        /// Writes the edited recording and its tracks back to every device that holds a recording
        /// with the same token. Nothing is sent if no token can be resolved.
        /// </summary>
        public override void SaveValues()
        {
            // The token is looked up through the displayString entry indexed by the selector's
            // current ValueString, not through the plain displayString used elsewhere.
            string recordingToken = GetLastSelectedRecordingToken();
            if (string.IsNullOrEmpty(recordingToken))
            {
                return;
            }

            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Recording);
            StringBuilder sbody = new StringBuilder();
            Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                // sbody is reused for each device and each track, so it must be emptied before
                // each request body is built.
                sbody.Clear();

                ValueCollection deviceValueCollection = m_deviceValueCollection.GetValueCollection(device);
                // Devices with no value collection, or without this recording token, are skipped
                // and get no request.
                if (deviceValueCollection == null)
                {
                    continue;
                }

                RecordingItem recordingItem;
                if (!deviceValueCollection.RecordingItemsByToken.TryGetValue(recordingToken, out recordingItem))
                {
                    continue;
                }

                List<DeviceValueRequest> lInput = new List<DeviceValueRequest>();
                bool encryptionModified = false;

                // The recording configuration XML is resent only when this call reports through
                // encryptionModified that it changed; other configuration edits do not trigger
                // SetRecordingConfiguration here.
                SetValuesToXML(recordingItem.Configuration, ref encryptionModified);

                if (encryptionModified)
                {
                    sbody.Append(OnvifRules.CreateXmlNode(prefix + ":RecordingToken", recordingToken));
                    sbody.Append(OnvifRules.CreateXmlNode(prefix + ":RecordingConfiguration", recordingItem.Configuration.InnerXml));
                    lInput.Add(new DeviceValueRequest("onvif:/Recording/SetRecordingConfiguration", sbody.ToString()));
                }

                // Track rows come from the shared index map, which is the same for every device.
                // They are grouped by track token so each token gives one request, and each group
                // is a new RecordingTrack, so the map entries themselves are not changed.
                Dictionary<string, RecordingTrack> recordingTracksByToken = new Dictionary<string, RecordingTrack>();
                foreach (KeyValuePair<int, RecordingTrack> kv in m_deviceValueCollection.RecordingTrackByIndex)
                {
                    RecordingTrack gui = kv.Value;
                    RecordingTrack recordingTrack;
                    if (!recordingTracksByToken.TryGetValue(gui.TrackToken, out recordingTrack))
                    {
                        recordingTrack = new RecordingTrack(gui);
                        recordingTracksByToken.Add(recordingTrack.TrackToken, recordingTrack);
                    }

                    IDynControl typeControl = GetSlave(ControlManagerTools.ComposeTarget(kv.Key, "TrackType"));
                    IDynControl descriptionControl = GetSlave(ControlManagerTools.ComposeTarget(kv.Key, "TrackDescription"));

                    // MultipleValue means the devices showed different values in this control; the
                    // track's own loaded value is then kept instead of the control's text.
                    recordingTrack.ConfigurationTrackType = (typeControl.MultipleValue) ? gui.ConfigurationTrackType : typeControl.ValueString;
                    recordingTrack.ConfigurationDescription = (descriptionControl.MultipleValue) ? gui.ConfigurationDescription : descriptionControl.ValueString;
                }

                // One SetTrackConfiguration is queued for each distinct track token, whether or
                // not its type or description was edited.
                foreach (KeyValuePair<string, RecordingTrack> kv in recordingTracksByToken)
                {
                    sbody.Clear();
                    Serializer.Encode(sbody, prefix + ":RecordingToken", recordingToken);
                    Serializer.Encode(sbody, prefix + ":TrackToken", kv.Value.TrackToken);
                    sbody.Append(OnvifRules.CreateXmlNode(prefix + ":TrackConfiguration",
                        OnvifRules.CreateXmlNode("tt:TrackType", kv.Value.ConfigurationTrackType) +
                        OnvifRules.CreateXmlNode("tt:Description", kv.Value.ConfigurationDescription)));
                    lInput.Add(new DeviceValueRequest("onvif:/Recording/SetTrackConfiguration", sbody.ToString()));
                }

                // Devices without any queued request are left out, so the sequential save only
                // talks to devices that have work.
                if (lInput.Count > 0)
                {
                    deviceValueRequests.Add(device, lInput);
                }
            }

            // The unsaved-changes flag is cleared before sending, even when no device produced a
            // request.
            m_onvifBaseControl.SetValueChanged(false);

            if (deviceValueRequests.Count > 0)
            {
                m_onvifBaseControl.SaveValuesSequential(deviceValueRequests);
            }
        }

        /// <summary>
        /// Factory that creates this settings handler for a given parent control.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsRecordingRecordings(parent);
        }

        /// <summary>
        /// Token of the recording currently chosen in the RecordingToken selector, read from its
        /// displayString attribute.
        /// </summary>
        private string GetSelectedRecordingToken()
        {
            return GetSlave("RecordingToken").Get("displayString").ToString();
        }

        /// <summary>
        /// Same selector, but the display string is taken from the entry indexed by the selector's
        /// ValueString.
        /// </summary>
        private string GetLastSelectedRecordingToken()
        {
            return GetSlave("RecordingToken").Get("displayString[" + GetSlave("RecordingToken").ValueString + "]").ToString();
        }

        /// <summary>
        /// Asks for the new recording's source, content and retention values and sends one
        /// CreateRecording request.
        /// </summary>
        private void AddRecording()
        {
            List<SettingsItem> settingsItems = new List<SettingsItem>();
            TextBox textbox;

            textbox = new TextBox();
            // The source id is pre-filled with a fresh GUID, so accepting the dialog unchanged
            // still gives a distinct id.
            textbox.Text = Guid.NewGuid().ToString();
            settingsItems.Add(new SettingsItem("SourceId", tr("Source id"), textbox, true));
            settingsItems.Add(new SettingsItem("SourceName", tr("Source name"), new TextBox()));
            settingsItems.Add(new SettingsItem("SourceLocation", tr("Source location"), new TextBox()));
            settingsItems.Add(new SettingsItem("SourceDescription", tr("Source description"), new TextBox()));
            settingsItems.Add(new SettingsItem("SourceAddress", tr("Source address"), new TextBox(), true));
            settingsItems.Add(new SettingsItem("Content", tr("Content"), new TextBox()));

            textbox = new TextBox();
            // PT0S is the ISO 8601 duration of zero seconds and is used as the default maximum
            // retention time.
            textbox.Text = "PT0S";
            settingsItems.Add(new SettingsItem("MaximumRetentionTime", tr("Maximum retention time"), textbox, true));

            EditMultipleValuesDialog esd = new EditMultipleValuesDialog(tr("Add Recording"), settingsItems);

            DialogResult dr = esd.ShowDialog();
            if (dr != DialogResult.OK)
            {
                esd.Dispose();
                // On cancel, the selector's tabpage attribute is set back to its current value so
                // the page stays on the existing recording.
                var comboBoxStorageStrategy = GetSlave("RecordingToken");
                comboBoxStorageStrategy.Set("tabpage", comboBoxStorageStrategy.ValueString);
                return;
            }

            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Recording);
            StringBuilder sbody = new StringBuilder();
            Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();

            // The configuration is nested as Source (id, name, location, description, address),
            // then Content and MaximumRetentionTime. The dialog values are inserted as entered.
            sbody.Append(OnvifRules.CreateXmlNode(prefix + ":RecordingConfiguration",
                OnvifRules.CreateXmlNode("tt:Source",
                OnvifRules.CreateXmlNode("tt:SourceId", esd.GetControlValue("SourceId")) +
                OnvifRules.CreateXmlNode("tt:Name", esd.GetControlValue("SourceName")) +
                OnvifRules.CreateXmlNode("tt:Location", esd.GetControlValue("SourceLocation")) +
                OnvifRules.CreateXmlNode("tt:Description", esd.GetControlValue("SourceDescription")) +
                OnvifRules.CreateXmlNode("tt:Address", esd.GetControlValue("SourceAddress"))) +
                OnvifRules.CreateXmlNode("tt:Content", esd.GetControlValue("Content")) +
                OnvifRules.CreateXmlNode("tt:MaximumRetentionTime", esd.GetControlValue("MaximumRetentionTime"))));
            esd.Dispose();
            List<DeviceValueRequest> lInput = new List<DeviceValueRequest>();
            lInput.Add(new DeviceValueRequest("onvif:/Recording/CreateRecording", sbody.ToString()));

            // The request goes through the parent's SaveValues as a single list, not through the
            // per-device sequential save.
            m_onvifBaseControl.SaveValues(lInput);
        }

        /// <summary>
        /// Creates a track on the selected recording. Nothing happens when no recording is selected
        /// or the dialog is cancelled.
        /// </summary>
        private void AddTrack()
        {
            string recordingToken = GetSelectedRecordingToken();
            if (string.IsNullOrEmpty(recordingToken))
            {
                return;
            }

            List<SettingsItem> settingsItems = new List<SettingsItem>();
            ComboBox comboBox;

            // A drop-down list limits the track type to Video, Audio or Metadata, with Video
            // preselected. Each item shows translated text while "Video", "Audio" or "Metadata" is
            // its value.
            comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Video"), "Video"));
            comboBox.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Audio"), "Audio"));
            comboBox.Items.Add(new Britetec.Controls.ComboBoxItem(tr("Metadata"), "Metadata"));
            comboBox.SelectedIndex = 0;
            settingsItems.Add(new SettingsItem("TrackType", tr("Track type"), comboBox));
            settingsItems.Add(new SettingsItem("TrackDescription", tr("Description"), new TextBox()));

            EditMultipleValuesDialog esd = new EditMultipleValuesDialog(tr("Add Track"), settingsItems);

            DialogResult dr = esd.ShowDialog();
            if (dr != DialogResult.OK)
            {
                esd.Dispose();
                return;
            }

            string prefix = OnvifServiceCollection.GetPrefix(ServiceEn.Recording);
            StringBuilder sbody = new StringBuilder();
            Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequests = new Dictionary<IDevice, List<DeviceValueRequest>>();

            // The CreateTrack body holds the recording token followed by a TrackConfiguration with
            // type and description.
            sbody.Append(OnvifRules.CreateXmlNode(prefix + ":RecordingToken", recordingToken));
            sbody.Append(OnvifRules.CreateXmlNode(prefix + ":TrackConfiguration",
                OnvifRules.CreateXmlNode("tt:TrackType", esd.GetControlValue("TrackType")) +
                OnvifRules.CreateXmlNode("tt:Description", esd.GetControlValue("TrackDescription"))));
            esd.Dispose();

            List<DeviceValueRequest> lInput = new List<DeviceValueRequest>();
            lInput.Add(new DeviceValueRequest("onvif:/Recording/CreateTrack", sbody.ToString()));

            m_onvifBaseControl.SaveValues(lInput);
        }

        /// <summary>
        /// Deletes the selected recording after a Yes/No confirmation. The token check happens only
        /// after the user confirms.
        /// </summary>
        private void RemoveRecording()
        {
            DialogResult dr = TopMostMessageBox.Show(tr("Do you want to remove the selected recording?"), tr("Remove Recording"),
                               MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr != DialogResult.Yes)
            {
                return;
            }

            string recordingToken = GetSelectedRecordingToken();
            if (string.IsNullOrEmpty(recordingToken))
            {
                return;
            }

            SaveValue("onvif:/Recording/DeleteRecording", new StringPairObject("RecordingToken", recordingToken));
        }

        /// <summary>
        /// Deletes the track whose row index came from the parsed RemoveTrack target, after
        /// confirmation.
        /// </summary>
        private void RemoveTrack(int index)
        {
            DialogResult dr = TopMostMessageBox.Show(tr("Do you want to remove the selected track?"), tr("Remove track"),
                               MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr != DialogResult.Yes)
            {
                return;
            }

            string recordingToken = GetSelectedRecordingToken();
            if (string.IsNullOrEmpty(recordingToken))
            {
                return;
            }

            RecordingTrack recordingTrack;
            // The row index is resolved through the map built by InitSetRecordingControls; an
            // index that is not in the map sends nothing.
            if (!m_deviceValueCollection.RecordingTrackByIndex.TryGetValue(index, out recordingTrack))
            {
                return;
            }

            SaveValue("onvif:/Recording/DeleteTrack", new StringPairObject("RecordingToken", recordingToken),
                                               new StringPairObject("TrackToken", recordingTrack.TrackToken));
        }

        /// <summary>
        /// Prepares the recording selector from the capabilities of all devices together, then
        /// starts loading the selected recording.
        /// </summary>
        protected override void InitSetIndexControl()
        {
            ValueMapCreator valueMapCreator = CreateValueMapRecordings(false);

            // MaxRecordings is the smallest value across the devices, so the most limited device
            // sets the cap.
            uint maxRecordings = OnvifServiceCapabilities.Minimum("Recording.MaxRecordings", m_onvifBaseControl.Devices);
            bool DynamicRecordings = OnvifServiceCapabilities.Enabled("Recording.DynamicRecordings", m_onvifBaseControl.Devices);
            // Creation needs dynamic recordings, a non-zero cap and a current count below the cap;
            // for example, a cap of 4 with 4 recordings already listed disables creation.
            bool canCreateRecording = DynamicRecordings && maxRecordings > 0 &&
                (valueMapCreator.GetItemsCount(m_onvifBaseControl.Devices.Count()) < maxRecordings);
            bool canDeleteRecording = DynamicRecordings && maxRecordings != 0;

            IDynControl guiRecordingToken = GetSlave("RecordingToken");
            // The selector becomes editable, which enables adding and removing, if either creation
            // or deletion is possible.
            guiRecordingToken.SetAttribute("edit", (canCreateRecording || canDeleteRecording) ? "true" : "false");
            guiRecordingToken.SetAttribute("valuemap", valueMapCreator.Create(1));

            // The AddTrack button is shown only when the DynamicTracks capability is enabled.
            m_onvifBaseControl.IControlManager.GetSlave("AddTrack").Visible = OnvifServiceCapabilities.Enabled("Recording.DynamicTracks", m_onvifBaseControl.Devices);

            // The tracks table valuemap is emptied here and rebuilt once the selected recording's
            // tracks are loaded.
            GetSlave("TableTracks").SetAttribute("valuemap", "");

            // The InvalidNumDesc status is cleared on every slave except the token selector.
            foreach (IDynControl iDynControl in GetSlaves())
            {
                if (guiRecordingToken != iDynControl)
                {
                    iDynControl.ClearStatus(StatusInfo.InvalidNumDesc);
                }
            }

            InitCheckRecordingControls();
        }

        private void InitCheckRecordingControls()
        {
            CheckRecordingOptions(GetSelectedRecordingToken(), new CallbackDelegate(InitSetRecordingControls), true);
        }

        /// <summary>
        /// Callback that fills all controls with the selected recording's values and rebuilds the
        /// shared row-index-to-track map.
        /// </summary>
        private void InitSetRecordingControls()
        {
            string recordingToken = GetSelectedRecordingToken();
            if (string.IsNullOrEmpty(recordingToken))
            {
                return;
            }

            // Every registered control is reset first, so values from the previously selected
            // recording do not remain.
            foreach (var item in m_onvifBaseControl.IControlManager.RegisteredControls.Values)
            {
                item.Reset();
            }

            m_deviceValueCollection.RecordingTrackByIndex.Clear();
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                ValueCollection deviceValueCollection = m_deviceValueCollection.GetValueCollection(device);
                if (deviceValueCollection == null)
                {
                    continue;
                }

                // The format and encryption-mode valuemaps are set inside the device loop, so the
                // values from the last device processed are the ones that stay.
                string supprtedEncryptionM =
                    device.OnvifDeviceClass.ServiceCapabilities.Get("Recording.SupportedEncryptionModes");
                string listEncryptionM =
                    OnvifTools.GetCapsListValuemap(supprtedEncryptionM);

                string supportedFormats =
                     device.OnvifDeviceClass.ServiceCapabilities.Get("Recording.SupportedTargetFormats");
                string listFormat =
                    OnvifTools.GetCapsListValuemap(supportedFormats);
                IDynControl controlFormat = m_onvifBaseControl.IControlManager.GetSlave("Target/Format");
                controlFormat.SetAttribute("valuemap", listFormat);

                IDynControl encryptionExpanded = m_onvifBaseControl.IControlManager.GetSlave("Target/Encryption/@mode");
                encryptionExpanded.SetAttribute("valuemap", listEncryptionM);

                IDynControl KID = m_onvifBaseControl.IControlManager.GetSlave("Target/Encryption/KID");
                IDynControl Key = m_onvifBaseControl.IControlManager.GetSlave("Target/Encryption/Key");
                // The encryption mode, KID and Key controls are disabled when the device lists no
                // supported encryption modes.
                bool lHide = encryptionExpanded.AlwaysDisabled = Key.AlwaysDisabled = String.IsNullOrEmpty(listEncryptionM);
                KID.AlwaysDisabled = lHide;


                // Only the recording whose token matches the selection is loaded; its
                // configuration XML goes into the controls by path.
                foreach (KeyValuePair<string, RecordingItem> kv in deviceValueCollection.RecordingItemsByToken)
                {
                    if (kv.Value.RecordingToken != recordingToken)
                    {
                        continue;
                    }

                    if (kv.Value.Configuration != null)
                    {
                        InitSetValues(kv.Value.Configuration.ChildNodes);
                    }

                    // Track rows are numbered by position within each device's track list, and the
                    // first device to supply an index keeps it. For example, if device A has 2
                    // tracks and device B has 3, rows 0 and 1 come from A and row 2 from B.
                    int trackId = 0;
                    foreach (KeyValuePair<string, RecordingTrack> kvtrack in kv.Value.TracksByToken)
                    {
                        if (!m_deviceValueCollection.RecordingTrackByIndex.ContainsKey(trackId))
                        {
                            m_deviceValueCollection.RecordingTrackByIndex.Add(trackId, kvtrack.Value);
                        }
                        trackId++;
                    }
                }
            }

            // Each control still in the Loading state gets empty values until its state changes;
            // StorageStrategy is given "External" instead. The while loop depends on AddValue
            // eventually moving the control out of Loading.
            foreach (var item in m_onvifBaseControl.IControlManager.RegisteredControls.Values)
            {
                while (item.State == ControlState.Loading)
                {
                    if (item.Info.ControlID == "StorageStrategy")
                        item.AddValue(null, "External");
                    else
                    item.AddValue(null, "");
                }
            }

            // The track valuemap lists the row indices ("0", "1", ...); it determines which
            // per-row TrackType, TrackDescription and RemoveTrack controls are used below.
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            foreach (var item in m_deviceValueCollection.RecordingTrackByIndex)
            {
                valueMapCreator.Add(item.Key.ToString());
            }
            GetSlave("ValmapTracks").SetAttribute("valuemap", valueMapCreator.Create(1));

            foreach (var item in m_deviceValueCollection.RecordingTrackByIndex)
            {
                GetSlave(ControlManagerTools.ComposeTarget(item.Key, "TrackType")).ValueString = item.Value.ConfigurationTrackType;
                GetSlave(ControlManagerTools.ComposeTarget(item.Key, "TrackDescription")).ValueString = item.Value.ConfigurationDescription;

                // The per-row RemoveTrack buttons follow the same DynamicTracks capability as the
                // AddTrack button.
                bool dynamicTracks = OnvifServiceCapabilities.Enabled("Recording.DynamicTracks", m_onvifBaseControl.Devices);
                m_onvifBaseControl.IControlManager.GetSlave(ControlManagerTools.ComposeTarget(item.Key, "RemoveTrack")).Visible = dynamicTracks;
            }

            // m_init is set to false only at the end of a load that found a selected recording
            // token.
            m_init = false;
        }

        /// <summary>
        /// Walks the configuration XML recursively and joins local names into a slash-separated
        /// control path; for example, Source/Name sets the control "Source/Name".
        /// </summary>
        private void InitSetValues(XmlNodeList nodes, string path = "")
        {
            foreach (XmlNode xmlNode in nodes)
            {
                // A node whose first child is an element is treated as a container and descended
                // into; all other nodes are treated as leaf values.
                if (xmlNode.HasChildNodes && xmlNode.FirstChild.NodeType == XmlNodeType.Element)
                {
                    InitSetValues(xmlNode.ChildNodes, path + xmlNode.LocalName + "/");
                }
                else
                {
                    IDynControl iDynControl = GetSlave(path + xmlNode.LocalName);
                    // Only controls that have a ConfigXmlNode receive the node's inner text; XML
                    // nodes without such a control are ignored.
                    if (iDynControl.Info.ConfigXmlNode != null)
                    {
                        string value = xmlNode.InnerText;
                        iDynControl.AddValue(null, value);
                    }
                }
            }
        }
    }
}
