/*
 * Base for recording settings pages. It loads the recording list from each selected device and
 * parses it into per-device collections. It fetches recording options on demand and writes changed
 * controls back into configuration XML. Requests are staged: LoadValues or LoadRecordingOptions
 * sends them, and OnValuesReceived dispatches on m_valuesReceivedStageEn to the matching parser
 * after setting the stage back to None. m_deviceValueCollection is the shared state: it holds
 * parsed recordings, options per recording token, and the pending options request with its
 * callback. Subclasses hook in through InitSetIndexControl and ParseRecordingJobState, which do
 * nothing here.
 */
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsRecording : OnvifSettings
    {
        /// <summary>
        /// The class name is used as the translation context for every text of this page.
        /// </summary>
        protected string tr(string text)
        {
            return Translator.Translate(nameof(OnvifSettingsRecording), text);
        }

        public OnvifSettingsRecording(OnvifBaseControl parent) : base(parent)
        {
            m_eventTopics = new string[] { "RecordingConfig//." };
        }

        public override void LoadValues()
        {
            base.LoadValues();
            // m_init is set before the service check, so it is set both when requests are sent and
            // when the service is missing.
            m_init = true;
            if (!ServiceAvailable(ServiceEn.Recording))
            {
                // Without the Recording service, values are reported as received without any
                // request being sent, and the message replaces the settings.
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInGroup(tr("Selected devices do not support service 'Recording'."));
                return;
            }

            // One GetRecordings request per device. The stage is not set here, so the reply is
            // parsed only if the stage is still RecordingsAndJobs from the field initializer or
            // Reset.
            Dictionary<IDevice, List<DeviceValueRequest>> idOptionsDict = new Dictionary<IDevice, List<DeviceValueRequest>>();
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
                requests.Add(new DeviceValueRequest("onvif:/Recording/GetRecordings"));
                idOptionsDict.Add(device, requests);
            }
            m_onvifBaseControl.LoadValues(idOptionsDict);
        }
        void LoadRecordingOptions(IEnumerable<IDevice> devices, string recordingToken)
        {
            // The stage is set before sending, so that OnValuesReceived routes the reply to
            // ParseRecordingOptions.
            m_valuesReceivedStageEn = ValuesReceivedStageEn.RecordingOptions;
			Dictionary<IDevice, List<DeviceValueRequest>> idOptionsDict = new Dictionary<IDevice, List<DeviceValueRequest>>();
            // A single request list is shared by every device entry in the dictionary.
            List<DeviceValueRequest> requests = new List<DeviceValueRequest>();
            requests.Add(new DeviceValueRequest("onvif:/Recording/GetRecordingOptions", new OnvifDevice.OnvifOperationAttachment("RecordingToken", recordingToken)));

            foreach (IDevice device in devices)
            {
                idOptionsDict.Add(device, requests);
            }
            m_onvifBaseControl.LoadValues(idOptionsDict);
        }

        /// <summary>
        /// Reset puts the stage back to RecordingsAndJobs. Without this, a following LoadValues
        /// reply would arrive with stage None, match no case, and not be parsed. It also drops
        /// parsed data, collected errors and changed values.
        /// </summary>
        public override void Reset()
        {
            m_valuesReceivedStageEn = ValuesReceivedStageEn.RecordingsAndJobs;
            ResetErrorMessageInAllGroups();
            m_deviceValueCollection.Clear();
            m_errorMessage.Clear();
            m_changedValues.Clear();
        }
        #region private methods
        protected ValuesReceivedStageEn m_valuesReceivedStageEn = ValuesReceivedStageEn.RecordingsAndJobs;
        protected DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        /// <summary>
        /// Reads the cached GetRecordings reply of each device into a RecordingItem per
        /// RecordingItem child, with tracks keyed by token. Children with other local names are
        /// skipped. Items or tracks with an empty token are dropped, and for duplicate tokens the
        /// first one wins.
        /// </summary>
        void ParseReceivedValuesRecordingsAndJobs()
        {
            foreach (Device device in Devices)
            {
                // The device's collection is reused if it exists, so recordings from an earlier
                // parse remain unless Reset cleared them.
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddNewValueCollection(device);
                XmlNode recordings = device.OnvifDeviceClass.GetServiceOperationNode("Recording/GetRecordings", false, true);
                if (recordings != null)
                {
                    foreach (XmlNode recordingItemNode in recordings.ChildNodes)
                    {
                        if (recordingItemNode.LocalName != "RecordingItem")
                        {
                            continue;
                        }
                        RecordingItem recordingItem = new RecordingItem();
                        foreach (XmlNode recordingItemNNode in recordingItemNode.ChildNodes)
                        {
                            if (recordingItemNNode.LocalName == "RecordingToken")
                            {
                                recordingItem.RecordingToken = recordingItemNNode.InnerText;
                            }
                            else if (recordingItemNNode.LocalName == "Configuration")
                            {
                                // The whole Configuration node is kept. GetRecordingTokes only
                                // offers recordings where this node was found.
                                recordingItem.Configuration = recordingItemNNode;
                            }
                            else if (recordingItemNNode.LocalName == "Tracks")
                            {
                                foreach (XmlNode trackNode in recordingItemNNode.ChildNodes)
                                {
                                    if (trackNode.LocalName != "Track")
                                    {
                                        continue;
                                    }
                                    RecordingTrack track = new RecordingTrack();
                                    foreach (XmlNode trackNNode in trackNode.ChildNodes)
                                    {
                                        switch (trackNNode.LocalName)
                                        {
                                            case "TrackToken":
                                                track.TrackToken = trackNNode.InnerText;
                                                break;
                                            case "Configuration":
                                                foreach (XmlNode trackCfgNode in trackNNode.ChildNodes)
                                                {
                                                    switch (trackCfgNode.LocalName)
                                                    {
                                                        case "TrackType":
                                                            track.ConfigurationTrackType = trackCfgNode.InnerText;
                                                            break;
                                                        case "Description":
                                                            track.ConfigurationDescription = trackCfgNode.InnerText;
                                                            break;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    // A track whose token repeats within the same recording is
                                    // ignored after its first occurrence.
                                    if ((track.TrackToken.Length > 0) && !recordingItem.TracksByToken.ContainsKey(track.TrackToken))
                                    {
                                        recordingItem.TracksByToken.Add(track.TrackToken, track);
                                    }
                                }
                            }
                        }
                        if ((recordingItem.RecordingToken.Length > 0) && !valueCollection.RecordingItemsByToken.ContainsKey(recordingItem.RecordingToken))
                        {
                            valueCollection.RecordingItemsByToken.Add(recordingItem.RecordingToken, recordingItem);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Options for the given token are parsed for each device that already has a parsed
        /// collection; other devices are skipped. An existing entry for the token is cleared and
        /// refilled; otherwise a new entry is added.
        /// </summary>
        void ParseRecordingOptions(string sRecordingToken)
        {
            if (string.IsNullOrEmpty(sRecordingToken))
                return;
            foreach (Device device in Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                if (valueCollection == null)
                {
                    continue;
                }

                XmlNode recordingOptions = device.OnvifDeviceClass.GetServiceOperationNode("Recording/GetRecordingOptions", false, true);
                if (recordingOptions != null)
                {
                    XmlNode options = OnvifTools.GetNode(recordingOptions.ChildNodes, "Options");
                    if (options != null)
                    {
                        RecordingOptions sourceRecordingOptions = null;
                        if (!valueCollection.RecordingOptionsByToken.TryGetValue(sRecordingToken, out sourceRecordingOptions))
                        {
                            sourceRecordingOptions = new RecordingOptions();
                            valueCollection.RecordingOptionsByToken.Add(sRecordingToken, sourceRecordingOptions);
                        }
                        else
                            sourceRecordingOptions.Clear();
                        foreach (XmlNode optionsNNode in options.ChildNodes)
                        {
                            switch (optionsNNode.LocalName)
                            {
                                case "Job":
                                    // The CompatibleSources attribute is a space-separated list
                                    // that is split into JobCompatibleSources.
                                    sourceRecordingOptions.JobSpare = GuardedConvert.ToInt32(OnvifTools.GetAttribute(optionsNNode, "Spare"));
                                    OnvifTools.ParseSetListItems(sourceRecordingOptions.JobCompatibleSources, ' ', OnvifTools.GetAttribute(optionsNNode, "CompatibleSources"));
                                    break;
                                case "Track":
                                    sourceRecordingOptions.TrackSpareTotal = GuardedConvert.ToInt32(OnvifTools.GetAttribute(optionsNNode, "SpareTotal"));
                                    sourceRecordingOptions.TrackSpareVideo = GuardedConvert.ToInt32(OnvifTools.GetAttribute(optionsNNode, "SpareVideo"));
                                    sourceRecordingOptions.TrackSpareAudio = GuardedConvert.ToInt32(OnvifTools.GetAttribute(optionsNNode, "SpareAudio"));
                                    sourceRecordingOptions.TrackSpareMetadata = GuardedConvert.ToInt32(OnvifTools.GetAttribute(optionsNNode, "SpareMetadata"));
                                    break;
                            }
                        }
                    }
                }
            }
        }
        protected virtual void ParseRecordingJobState()
        {
        }

        /// <summary>
        /// Writes into rootNode each registered control that has changed, plus any registered
        /// control named in targetMandatory even when unchanged, at the node named by its key, such
        /// as "Target/Storage". The changed flag is only ever set to true, never cleared here.
        /// After writing, a Target whose Storage is empty is removed. Otherwise its children go
        /// through OrderNodes with targetOrder, and Encryption with encryptionOrder.
        /// </summary>
        protected void SetValuesToXML(XmlNode rootNode, ref bool changed)
        {
            foreach (KeyValuePair<string, IDynControl> kvp in m_onvifBaseControl.IControlManager.RegisteredControls)
            {
                if (kvp.Value.IsValueChanged || targetMandatory.Contains(kvp.Key))
                {
                    XmlNode configurationNode = OnvifTools.GetOrCreateNode(rootNode, kvp.Key);
                    string t = kvp.Value.ValueString;
                    var configurationXmlNode = kvp.Value.Info.ConfigXmlNode;
                    if (configurationXmlNode.Attributes.Get("type") == "Duration")
                    {
                        // Duration controls hold a plain seconds count, which becomes an ISO 8601
                        // duration: "30" becomes "PT30S".
                        t = "PT" + t + "S";
                    }
                    configurationNode.InnerText = t;
                    changed = true;
                }
            }
            XmlNode target = OnvifTools.GetChild(rootNode, "Target");
            if (target != null)
            {
                if (OnvifTools.GetValue(target, "Storage") != "")
                {
                    OnvifTools.OrderNodes(target, targetOrder);
                    XmlNode Encryption = OnvifTools.GetChild(target, "Encryption");
                    if (Encryption != null)
                        OnvifTools.OrderNodes(Encryption, encryptionOrder);
                }
                else
                    rootNode.RemoveChild(target);
            }
        }
        /// <summary>
        /// Lazily yields the tokens of recordings that have a Configuration node, device by device.
        /// A token present on two devices is yielded twice.
        /// </summary>
        protected IEnumerable<string> GetRecordingTokes()
        {
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                if (valueCollection == null)
                {
                    continue;
                }
                foreach (KeyValuePair<string, RecordingItem> kvp in valueCollection.RecordingItemsByToken)
                {
                    if (kvp.Value.Configuration != null && !string.IsNullOrEmpty(kvp.Value.RecordingToken))
                    {
                        yield return kvp.Value.RecordingToken;
                    }
                }
            }
        }
        /// <summary>
        /// With useToken false, values are running indexes in the order GetRecordingTokes yields
        /// them: tokens R1 and R2 give R1→"0" and R2→"1". With useToken true, each token maps to
        /// itself and the index stays unused.
        /// </summary>
        protected ValueMapCreator CreateValueMapRecordings(bool useToken = false)
        {
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            int index = 0;
            foreach (string token in GetRecordingTokes())
            {
                valueMapCreator.Add(token, useToken ? token : (index++).ToString());
            }
            return valueMapCreator;
        }
        /// <summary>
        /// Returns an empty string when the destination track token differs between devices or is
        /// empty. Otherwise it returns a tt:Tracks element pairing the source tag with the
        /// destination.
        /// </summary>
        protected string CreateRecordingJobTrackNodes(string sourceTag, StringValueContainer svcDestinationTrackToken)
        {
            if ((svcDestinationTrackToken.MultipleValue) || (svcDestinationTrackToken.Value.Length == 0))
            {
                return "";
            }
            return OnvifRules.CreateXmlNode("tt:Tracks"
                    , OnvifRules.CreateXmlNode("tt:SourceTag", sourceTag)
                    + OnvifRules.CreateXmlNode("tt:Destination", svcDestinationTrackToken.Value));
        }

        /// <summary>
        /// Keys written by SetValuesToXML even when their controls are unchanged.
        /// </summary>
        private static HashSet<string> targetMandatory = new HashSet<string>() { "Target/Storage", "Target/Format", "Target/SegmentDuration" };
        /// <summary>
        /// Target child names in the sequence handed to OrderNodes.
        /// </summary>
        private static string[] targetOrder = new string[]
        {
            "Storage",
            "Format",
            "Prefix",
            "Postfix",
            "SpanDuration",
            "SegmentDuration",
            "Encryption",
            "SegmentDurationOverride",
            "StorageStrategy",
        };
        private static string[] encryptionOrder = new string[] { "KID", "Key", };

        protected virtual void InitSetIndexControl()
        {
        }

        public class CIDs
        {
            public const string RecordingToken = "RecordingToken";

            public const string SourceID = "SourceId";
            public const string SourceName = "SourceName";
            public const string SourceLocation = "SourceLocation";
            public const string SourceDescription = "SourceDescription";
            public const string SourceAddress = "SourceAddress";

            public const string Content = "Content";
            public const string MaximumRetentionTime = "MaximumRetentionTime";

            public const string TrackType = "TrackType";
            public const string TrackDescription = "TrackDescription";
            public const string RemoveTrack = "RemoveTrack";
            public const string AddTrack = "AddTrack";

            public static string[] TrackConfig_Controls = { TrackType, TrackDescription };
        }

        public class ControlMode
        {
            public const string Recording = "recording";
        }

        #region settings data for control tree

        /// <summary>
        /// Distinct error messages collected by RWError, shown when a load or save fails.
        /// </summary>
        protected HashSet<string> m_errorMessage = new HashSet<string>();
        protected HashSet<string> m_changedValues = new HashSet<string>();

        /// <summary>
        /// Parsed data per device, plus the pending options request. Clear empties all of them
        /// together.
        /// </summary>
        public class DeviceValueCollection
        {
            public ValueCollection CreateAddNewValueCollection(IDevice device)
            {
                ValueCollection cfg = null;
                if (!ValueCollectionByDevice.TryGetValue(device, out cfg))
                {
                    cfg = new ValueCollection();
                    ValueCollectionByDevice.Add(device, cfg);
                }
                return cfg;
            }
            public void Clear()
            {
                ValueCollectionByDevice.Clear();
                RecordingTrackByIndex.Clear();
                GetRecordingOptionsJob.Clear();
            }
            /// <summary>
            /// Returns null for a device that has not been parsed; every caller here skips such
            /// devices.
            /// </summary>
            public ValueCollection GetValueCollection(IDevice device)
            {
                ValueCollection cfg = null;
                if (!ValueCollectionByDevice.TryGetValue(device, out cfg))
                {
                    return null;
                }
                return cfg;
            }
            public Dictionary<IDevice, ValueCollection> ValueCollectionByDevice = new Dictionary<IDevice, ValueCollection>();

            public Dictionary<int, RecordingTrack> RecordingTrackByIndex = new Dictionary<int, RecordingTrack>();
            public GetRecordingOptionsJob GetRecordingOptionsJob = new GetRecordingOptionsJob();
        }

        public delegate void CallbackDelegate();

        /// <summary>
        /// Holds the token and callback of the outstanding options request. CheckRecordingOptions
        /// clears it before deciding whether to send a new one.
        /// </summary>
        public class GetRecordingOptionsJob
        {
            public void Clear()
            {
                RecordingToken = "";
                DoneCallback = null;
            }
            public string RecordingToken = "";
            public CallbackDelegate DoneCallback = null;
        }
        public class ValueCollection
        {
            public Dictionary<string, RecordingOptions> RecordingOptionsByToken = new Dictionary<string, RecordingOptions>();
            public Dictionary<string, RecordingItem> RecordingItemsByToken = new Dictionary<string, RecordingItem>();
        }
        public class RecordingOptions
        {
            public void Clear()
            {
                RecordingToken = "";
                JobSpare = 0;
                JobCompatibleSources.Clear();
                TrackSpareTotal = 0;
                TrackSpareVideo = 0;
                TrackSpareAudio = 0;
                TrackSpareMetadata = 0;
            }
            public string RecordingToken = "";
            public int JobSpare = 0;
            public List<string> JobCompatibleSources = new List<string>();
            public int TrackSpareTotal = 0;
            public int TrackSpareVideo = 0;
            public int TrackSpareAudio = 0;
            public int TrackSpareMetadata = 0;
        }
        public class RecordingItem
        {
            public string RecordingToken = "";
            public XmlNode Configuration;
            public Dictionary<string, RecordingTrack> TracksByToken = new Dictionary<string, RecordingTrack>();
        }
        public class RecordingTrack
        {
            public string TrackToken = "";
            public string ConfigurationTrackType = "";
            public string ConfigurationDescription = "";

            public RecordingTrack()
            {
            }

            public RecordingTrack(RecordingTrack track)
            {
                TrackToken = track.TrackToken;
                ConfigurationTrackType = track.ConfigurationTrackType;
                ConfigurationDescription = track.ConfigurationDescription;
            }
        }

        public class JobItem
        {
            public string JobToken = "";
            public JobConfiguration Configuration;
        }
        public class JobConfiguration
        {
            public string RecordingToken = "";
            public string Mode = "";
            public int Priority;
            public JobSource JobSource;
            public XmlNode Xml;
        }
        public class JobSource
        {
            public StringValueContainer SourceToken = new StringValueContainer();
            public StringValueContainer SourceType = new StringValueContainer();
            public BoolValueContainer AutoCreateReceiver = new Collections.ValueContainer.BoolValueContainer();
            public List<JobTrack> Tracks = new List<JobTrack>();
        }
        public class JobTrack
        {
            public string SourceTag = "";
            public string Destination = "";
        }
        public class TrackState
        {
            public StringValueContainer State = new Collections.ValueContainer.StringValueContainer();
            public StringValueContainer Error = new Collections.ValueContainer.StringValueContainer();
        }

        #endregion
        #endregion

        #region funcs for OnvifBaseControl
        /// <summary>
        /// Errors from GetRecordingJobState and GetServiceCapabilities return true and add no
        /// message. For other requests, a non-empty message is collected (repeats collapse in the
        /// set) and false is returned.
        /// </summary>
        public override bool RWError(string id, ValueOptions vo)
        {
            if ((id == "onvif:/Recording/GetRecordingJobState")
                || (id == "onvif:/Recording/GetServiceCapabilities"))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(vo.ErrorMessage))
            {
                m_errorMessage.Add(vo.ErrorMessage);
            }
            return false;
        }
        /// <summary>
        /// The stage is set back to None before parsing, so a later reply in stage None matches no
        /// case and returns false. On failure, the collected errors are shown and the stage is left
        /// unchanged.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            bool handled = false;
            if (successful)
            {
                switch (m_valuesReceivedStageEn)
                {
                    case ValuesReceivedStageEn.RecordingsAndJobs:
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        ParseReceivedValuesRecordingsAndJobs();
                        InitSetIndexControl();
                        handled = true;
                        break;
                    case ValuesReceivedStageEn.RecordingOptions:
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        // Uses the token stored by CheckRecordingOptions. The callback runs only
                        // after the options are parsed.
                        ParseRecordingOptions(m_deviceValueCollection.GetRecordingOptionsJob.RecordingToken);
                        if (m_deviceValueCollection.GetRecordingOptionsJob.DoneCallback != null)
                            m_deviceValueCollection.GetRecordingOptionsJob.DoneCallback();
                        handled = true;
                        break;
                    case ValuesReceivedStageEn.RecordingJobState:
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        ParseRecordingJobState();
                        handled = true;
                        break;
                }
            }
            else
            {
                SetErrorMessageInGroup(m_errorMessage);
                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Returns false when nothing changed or the user answers No. In either answer the changed
        /// flag is cleared first. Only Yes saves and returns true.
        /// </summary>
        protected bool ShallSaveValues()
        {
            if (!m_onvifBaseControl.IDynControl.IsValueChanged)
            {
                return false;
            }
            DialogResult res = TopMostMessageBox.Show(tr("Settings for recordings contain unsaved changes.") + FormsDynTabPage.InfoText.DoYouWantToSave,
                FormsDynTabPage.InfoText.Warning,
                MessageBoxButtons.YesNo,
                  MessageBoxIcon.Exclamation);
            // values are saved or not - so no changes are pending
            m_onvifBaseControl.SetValueChanged(false);
            if (res != DialogResult.Yes)
            {
                return false;
            }
            SaveValues();
            return true;
        }
        /// <summary>
        /// An empty token returns without calling the callback. A device is requested only if it
        /// has parsed data, reports Recording.Options exactly "true", and has no options for this
        /// token. If, say, device A already has options for "R1" and device B does not, only B is
        /// asked, and the callback runs later from OnValuesReceived. With no device to ask, the
        /// callback runs at once unless callCallbackIfOptionsFound is false.
        /// </summary>
        protected void CheckRecordingOptions(string sRecordingToken, CallbackDelegate doneCallback, bool callCallbackIfOptionsFound = true)
        {
            m_deviceValueCollection.GetRecordingOptionsJob.Clear();
            if (string.IsNullOrEmpty(sRecordingToken))
                return;

            List<IDevice> devices = new List<IDevice>();
            foreach (IDevice device in m_onvifBaseControl.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.GetValueCollection(device);
                if (valueCollection == null)
                {
                    continue;
                }
                if (device.OnvifDeviceClass.ServiceCapabilities.Get("Recording.Options") != "true")
                {
                    continue;
                }

                RecordingOptions sourceRecordingOptions = null;
                if (!valueCollection.RecordingOptionsByToken.TryGetValue(sRecordingToken, out sourceRecordingOptions))
                {
                    devices.Add(device);
                }
            }
            if (devices.Count > 0)
            {
                m_deviceValueCollection.GetRecordingOptionsJob.RecordingToken = sRecordingToken;
                m_deviceValueCollection.GetRecordingOptionsJob.DoneCallback = doneCallback;
                LoadRecordingOptions(devices, sRecordingToken);
                return;
            }
            if (callCallbackIfOptionsFound && doneCallback != null)
            {
                doneCallback();
            }
        }

        /// <summary>
        /// Selects which parser OnValuesReceived runs for the next successful reply; None means no
        /// parser runs.
        /// </summary>
        public enum ValuesReceivedStageEn
        {
            None = 0,
            RecordingsAndJobs,
            RecordingOptions,
            RecordingJobState,
        }

        /// <summary>
        /// On success, the values are loaded again through ParentLoadValues; on failure, the
        /// collected errors are shown and nothing is reloaded.
        /// </summary>
        public override void OnValuesSaved(bool successful)
        {
            if (!successful)
            {
                SetErrorMessageInGroup(m_errorMessage);
                return;
            }
            ParentLoadValues();
        }
        #endregion
    }
}
