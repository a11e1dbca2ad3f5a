/*
 * Edits ONVIF recording jobs across the selected devices, showing one tab per job token.
 * LoadValues asks every target device for its recordings and recording jobs. OnValuesReceived
 * flattens each job configuration into m_values by job token and element path, and fills
 * m_recordings and m_tracks. After the last device answers, UpdateIndex builds the tab list and
 * SetValuesToControl fills the controls. Adding a tab inserts a "New" job and fetches recording
 * tokens, and removing one sends DeleteRecordingJob. SaveValues builds a JobConfiguration per
 * device and sends it as a create or set request, which the nested Serializer classes render as
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Onvif;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// User control for Onvif recording job editing. It supports adding and removing of recording jobs.
    /// </summary>
    public class OnvifRecordingJobs : DynControlManager<Object> // elements used : tab
    {
        #region Members
        /// <summary>
        /// Shared by every instance and handed out through the ClassInfo property.
        /// </summary>
        private static ClassInfo m_classInfo = new ClassInfo();
        /// <summary>
        /// The tab control that selects the job. It is captured in RegisterControl, and UpdateIndex
        /// and CurrentKey dereference it, so it must be registered before values load.
        /// </summary>
        private IDynIndexControl m_index;
        /// <summary>
        /// Job tokens in the order shown by the tabs, plus "New" while a job is being added. It
        /// stays null until UpdateIndex runs, and CurrentKey indexes it by the tab's IdIndex.
        /// </summary>
        private string[] m_keys = null;
        /// <summary>
        /// Lowest MaxRecordingJobs capability over all target devices. Adding tabs is turned off
        /// once the number of loaded jobs reaches it.
        /// </summary>
        private int m_max;
        private AutoDictionary<AutoDictionary<StringValuePairContainer>> m_values =
            new AutoDictionary<AutoDictionary<StringValuePairContainer>>();
        /// <summary>
        /// Keyed by recording token + "\0" + track token, and holds the track type per device.
        /// </summary>
        private AutoDictionary<StringValuePairContainer> m_recordings =
            new AutoDictionary<StringValuePairContainer>();
        /// <summary>
        /// Per job token, the destinations of its tracks in the same recording + "\0" + track form
        /// as the m_recordings keys.
        /// </summary>
        private AutoDictionary<HashSet<String>> m_tracks =
            new AutoDictionary<HashSet<String>>();
        #endregion
        #region Functions

        /// <summary>
        /// Keeps the index control and subscribes to its add and remove events. Other controls are
        /// only registered by the base class.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, String attibuteName, String key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            if (iDynControl.IsIndexControl)
            {
                m_index = iDynControl as IDynIndexControl;
                m_index.indexValueChanged += indexValueChanged;
            }
        }

        public override ClassInfo ClassInfo
        {
            get { return m_classInfo; }
        }
        /// <summary>
        /// Null when the tab index is out of range, for example IdIndex -1 with nothing selected,
        /// or 2 when only two keys exist.
        /// </summary>
        private string CurrentKey
        {
            get
            {
                int idx = m_index.IdIndex;
                if (idx < 0 || idx >= m_keys.Length)
                {
                    return null;
                }
                return m_keys[idx];
            }
        }

        /// <summary>
        /// RequestCount is set to the number of devices. Only the GetRecordingJobs request carries
        /// a callback, so each device produces one OnValuesReceived call, which reads the
        /// recordings through the device's operation node instead.
        /// </summary>
        public override void LoadValues()
        {
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();

            Reset();

            m_values.Clear();
            m_recordings.Clear();
            m_tracks.Clear();

            // Taking the minimum means a new job must fit on every selected device.
            m_max = (int)OnvifServiceCapabilities.Minimum("Recording.MaxRecordingJobs", Info.IDynParentControl.IResourceView.Targets.Devices);

            List<DeviceValueRequest> requests = new List<DeviceValueRequest> {
                new DeviceValueRequest("onvif:/Recording/GetRecordings", null),
                new DeviceValueRequest("onvif:/Recording/GetRecordingJobs", new VOOnvif(Info.IDynParentControl.Sync,OnValuesReceived))
            };
            OnvifRequest.RequestInOwnThread(requests, Info.IDynParentControl.IResourceView.Targets.Devices);
            // The control stays Loading until OnValuesReceived has counted one answer per device.
            SetState(ControlState.Loading);
        }

        private bool assign(XmlNode node, string path, IDevice dev, string token)
        {
            // set all available attributes
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    m_values[token][path + "/@" + attr.Name].SetValue(dev, attr.Value);
                }
            }
            bool last = true;
            foreach (XmlNode child in node.ChildNodes)
            {
                var newpath = path + "/" + child.LocalName;
                if (child.NodeType == XmlNodeType.Element)
                {
                    if (assign(child, newpath, dev, token))
                    {
                        // store value
                        m_values[token][newpath].SetValue(dev, child.InnerText);
                        // Once any child holds a value, this node is treated as a container and
                        // gets no InnerText value of its own.
                        last = false;
                    }

                    // A Destination is recorded as recording token + "\0" + destination, which is the
                    // same key format used by m_recordings, so the two sets can be matched later.
                    // This relies on "/RecordingToken" already having been assigned, which holds
                    // because it comes before Source in the job configuration.
                    if (child.LocalName == "Destination")
                    {
                        var recording = m_values[token]["/RecordingToken"].Value;
                        m_tracks[token].Add(recording + "\0" + child.InnerText);
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// Runs once per device. Answers that arrive in the Freeze state are dropped. Error answers
        /// go to RWError and return before ReceivedCount is increased.
        /// </summary>
        private void OnValuesReceived(string id, object val, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }
            if (vo.Error)
            {
                RWError(id, vo);
                return;
            }

            // Add recordings to the m_recordings
            XmlNode getRecordingsNode = vo.Device.OnvifDeviceClass.GetServiceOperationNode("Recording/GetRecordings", false, true);
            if (getRecordingsNode != null)
            {
                foreach (XmlNode recordingNode in getRecordingsNode.ChildNodes)
                {
                    // The first child of a recording is used as its token.
                    string recordingToken = recordingNode.FirstChild != null ? recordingNode.FirstChild.InnerText : "";
                    XmlNode tracksNode = OnvifTools.GetNode(recordingNode.ChildNodes, "Tracks");

                    if (tracksNode != null)
                    {
                        foreach (XmlNode trackNode in tracksNode.ChildNodes)
                        {
                            // The track token is the first child, and the type is the first child
                            // of the track's second child. A track missing either one is skipped.
                            string trackToken = trackNode.FirstChild?.InnerText;
                            string type = trackNode.FirstChild?.NextSibling?.FirstChild?.InnerText;
                            
                            if (trackToken != null && type != null)
                            {
                                // The key is recording token + "\0" + track token, and the value is the
                                // track type per device, for example "Audio" or "Video". A
                                // recording without a first child falls back to an empty recording
                                // token.
                                m_recordings[recordingToken + "\0" + trackToken][vo.Device] = type;
                            }
                        }
                    }
                }
            }
            
            // Fill in m_values

            var voonvif = vo as VOOnvif;

            // Each job node carries its token in the first child and its configuration in the last
            // child. Walking the configuration from path "" makes every key start with "/". Jobs
            // with the same token on several devices merge into one entry, with one value per
            // device.
            foreach (XmlNode recordingJobNode in voonvif.Operation.GetResponse().ChildNodes)
            {
                string rjt = recordingJobNode.FirstChild.InnerText;
                assign(recordingJobNode.LastChild, "", vo.Device, rjt);
            }

            ReceivedCount++;

            // Only after the last device has answered are the tabs rebuilt and the controls
            // filled. The loop runs once in total, not once per device.
            if (ReceivedCount == RequestCount)
            {
                UpdateIndex();

                SetValuesToControl();

                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// Rebuilds the tab list from the loaded job tokens in sorted order. For keys J2 and J1
        /// with addNew, m_keys becomes J1, J2, New and the valuemap becomes "J1=J1|J2=J2|New=New".
        /// canAddTab counts only loaded jobs, so the "New" tab is not included in that count.
        /// </summary>
        private void UpdateIndex(bool addNew = false)
        {
            m_keys = m_values.Keys.OrderBy(x => x).ToArray();

            if (addNew)
            {
                m_keys = m_keys.Append("New").ToArray();
            }

            StringBuilder sb = new StringBuilder();
            foreach (string k in m_keys)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(k).Append('=').Append(k);
            }
            m_index.SetAttribute("valuemap", sb.ToString());
            m_index.SetAttribute("canAddTab", m_values.Count >= m_max ? "false" : "true");

            // With no jobs at all, every control except the tabs is cleared so no stale job stays
            // visible.
            if (m_keys.Length == 0)
            {
                foreach (var control in m_registeredControlsByKey.Values)
                {
                    if (control != m_index)
                    {
                        control.ValueString = "";
                    }
                }
            }
        }

        /// <summary>
        /// Fills each non-index control from the selected job, or clears it when no tab is
        /// selected. It then sets the Audio and Metadata checkboxes. A track type found in any
        /// recording scores 1, and 2 when one of the job's destinations matches a recording track
        /// of that type. A checkbox is checked at 2 and disabled at 0. For example, if the
        /// recordings hold Video and Audio tracks and the job records the audio track, Audio is
        /// checked and enabled, while Metadata is unchecked and disabled.
        /// </summary>
        private void SetValuesToControl()
        {
            string key = CurrentKey;
            foreach (var it in m_registeredControlsByKey.Where(x => x.Value != m_index))
            {
                if (key == null)
                {
                    it.Value.ValueString = "";
                }
                else
                {
                    // assign control to value
                    m_values[key][it.Key].Assign(it.Value);
                }
            }

            if (key != null)
            {
                Dictionary<string, int> track_usage = new Dictionary<string, int>();

                foreach (var recording in m_recordings.Values)
                {
                    track_usage[recording.Value] = 1;
                }
                foreach(var track in m_tracks[key])
                {
                    StringValuePairContainer container;
                    if (m_recordings.TryGetValue(track, out container))
                    {
                        track_usage[container.Value] = 2;
                    }
                }
                
                // A type that is absent leaves the value at 0, which disables its checkbox.
                track_usage.TryGetValue("Audio", out var audio);
                GetSlave("Audio").ValueString = audio > 1 ? "true" : "false";
                GetSlave("Audio").AlwaysDisabled = audio == 0;

                track_usage.TryGetValue("Metadata", out var metadata);
                GetSlave("Metadata").ValueString = metadata > 1 ? "true" : "false";
                GetSlave("Metadata").AlwaysDisabled = metadata == 0;
            }

        }

        /// <summary>
        /// Sends a separate request per device, so values that differ between devices can be
        /// written per device through GetValue. The create or set decision depends on the tab
        /// selected when saving.
        /// </summary>
        public override void SaveValues()
        {
            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                var requests = new List<DeviceValueRequest>();
                var recordingToken = GetValue("/RecordingToken", device);
                var priority = GetValue("/Priority", device);
                var mode = GetValue("/Mode", device);

                var scheduleToken = GetValue("/@ScheduleToken", device);

                var c = new JobConfiguration()
                {
                    param = new Dictionary<string, string>(){
                        { "RecordingToken",recordingToken},
                        { "Mode",mode},
                        { "Priority",priority}
                    }
                };
                // An empty ScheduleToken is left out of param, and JobConfiguration then writes no
                // ScheduleToken attribute.
                if (scheduleToken != "")
                {
                    c.param["ScheduleToken"] = scheduleToken;
                }

                // An event filter is sent only when a topic is entered. The topic comes from the
                // shared control, while Source, Before and After are read per device.
                var filter_topic = GetSlave("/EventFilter/Filter/Topic");
                if (filter_topic.ValueString != "")
                {
                    var filters = new EventFilter();
                    filters.Filters = new List<EventFilterFilter>();
                    filters.Filters.Add(new EventFilterFilter()
                    {
                        param = new Dictionary<string, string>(){
                                {"Topic",filter_topic.ValueString},
                                {"Source",GetValue("/EventFilter/Filter/Source",device)},
                            }
                    });

                    filters.param["Before"] = GetValue("/EventFilter/Before", device);
                    filters.param["After"] = GetValue("/EventFilter/After", device);
                    c.EventFilter = filters;
                }

                // AutoCreateReceiver is true only for the exact text "True".
                c.Source = new RecordingJobSource()
                {
                    SourceToken = GetValue("/Source/SourceToken/Token", device),
                    SourceTokenType = GetValue("/Source/SourceToken/@Type", device),
                    AutoCreateReceiver = GetValue("/Source/AutoCreateReceiver", device) == "True"
                };

                // Tracks are matched by the prefix recording + "\0", as the keys are recording + "\0" + track tokens.
                // Video tracks are always included. Other track types are included only when the
                // checkbox named after their type reads "True".
                foreach (var track in m_recordings)
                {
                    if (track.Key.StartsWith(recordingToken + "\0", StringComparison.Ordinal))
                    {
                        var trackType = track.Value[device.OnvifDeviceClass];
                        if (trackType == "Video" || GetSlave(trackType).ValueString == "True")
                        {
                            c.Source.Tracks.Add(new RecordingJobTrack(track.Key.Substring(recordingToken.Length + 1)));
                        }
                    }
                }
                // The "New" tab creates a job. Any other tab updates the job whose token is the
                // tab key.
                if (CurrentKey == "New")
                {
                    requests.Add(
                        new DeviceValueRequest("onvif:/Recording/CreateRecordingJob",
                            new CreateRecordingJob()
                            {
                                JobConfiguration = c
                            },
                            new VOOnvif(this)
                            )
                    );
                }
                else
                {
                    requests.Add(
                        new DeviceValueRequest("onvif:/Recording/SetRecordingJobConfiguration",
                            new SetRecordingJob()
                            {
                                token = CurrentKey,
                                JobConfiguration = c
                            },
                            new VOOnvif(this)
                        )
                    );
                }
                OnvifRequest.RequestInOwnThread(requests, new List<IDevice>() { device });
            }
        }

        /// <summary>
        /// Any edit in a registered control marks the job as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            SetState(ControlState.Changed);
        }

        /// <summary>
        /// On remove, an existing job is deleted on all target devices, while a "New" tab needs no
        /// request because the device never had it. On add, a "New" tab is appended and selected,
        /// recording tokens are fetched, and the controls are cleared and made editable. Both cases
        /// end by refilling the controls for whatever tab is now current.
        /// </summary>
        private void indexValueChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs args)
        {
            if (action == ValueChangedAction.Removed)
            {
                if (CurrentKey != "New")
                {
                    var requests = new List<DeviceValueRequest>(){
                        new DeviceValueRequest("onvif:/Recording/DeleteRecordingJob",
                            "<trc:JobToken>" + CurrentKey + "</trc:JobToken>",
                            new VOOnvif(this))
                    };
                    OnvifRequest.RequestInOwnThread(requests, Info.IDynParentControl.IResourceView.Targets.Devices);
                    m_keys = m_keys.Where(x => x != CurrentKey).ToArray();
                    // Removing a job can bring the count below the device limit, so adding is
                    // allowed again.
                    if (m_keys.Length < m_max)
                    {
                        m_index.SetAttribute("canAddTab", "true");
                    }
                    SetState(ControlState.Saving);
                }
            }
            else if (action == ValueChangedAction.Added)
            {
                UpdateIndex(addNew: true);
                // Selecting "New" makes CurrentKey return "New", which SaveValues uses to choose
                // CreateRecordingJob.
                m_index.ValueString = "New";

                var requests = new List<DeviceValueRequest>() {
                        new DeviceValueRequest("onvif:/Recording/GetRecordings", new VOOnvif(Info.IDynParentControl.Sync,OnGetRecordings))
                };
                OnvifRequest.RequestInOwnThread(requests, Info.IDynParentControl.IResourceView.Targets.Devices);
                // clear all values
                foreach (var control in m_registeredControlsByKey.Values)
                {
                    if (control != m_index)
                    {
                        control.ValueString = "";
                        control.ReadOnly = false;
                    }
                }
            }

            this.SetValuesToControl();
        }

        /// <summary>
        /// Fills the RecordingToken choices for a new job and preselects the first one. For
        /// recordings R1 and R2, the valuemap is "R1=R1|R2=R2" and the value is R1. With no
        /// recordings, the valuemap is empty and the value is left as it was. The new job also
        /// starts in Idle mode with AutoCreateReceiver shown.
        /// </summary>
        private void OnGetRecordings(string id, object val, ValueOptions vo)
        {
            var voonvif = vo as VOOnvif;
            string recordingTokens = "";
            string firstRecordingToken = null;
            foreach (XmlNode recordingToken in voonvif.Operation.GetResponse().ChildNodes)
            {
                string rt = recordingToken.FirstChild.InnerText;
                if (firstRecordingToken == null)
                {
                    firstRecordingToken = rt;
                }
                else
                {
                    recordingTokens += "|";
                }
                recordingTokens += rt + "=" + rt;
            }

            var rec = GetSlave("/RecordingToken");
            rec.SetAttribute("valuemap", recordingTokens);
            if (firstRecordingToken != null)
            {
                rec.ValueString = firstRecordingToken;
            }
            GetSlave("/Mode").ValueString = "Idle";
            GetSlave("/Source/AutoCreateReceiver").Visible = true;
        }

        /// <summary>
        /// When a control shows multiple values, the devices differ, so this device's own stored
        /// value for the current job is returned. Otherwise the control's single shared value
        /// applies to every device.
        /// </summary>
        private string GetValue(string key, IDevice device)
        {
            var control = GetSlave(key);

            if (control.MultipleValue)
            {
                return m_values[CurrentKey][key][device.OnvifDeviceClass];
            }
            return control.ValueString;
        }

        /// <summary>
        /// Topic is always written. Source is written only when non-empty.
        /// </summary>
        private class EventFilterFilter : Serializer
        {
            public Dictionary<string, string> param = new Dictionary<string, string>();

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tt:Topic", param["Topic"]);
                if (param["Source"].Length > 0)
                    Encode(sb, "tt:Source", param["Source"]);
            }
        }

        /// <summary>
        /// Writes the filters first, then Before and After. A missing value or the zero duration
        /// "PT0S" is omitted.
        /// </summary>
        private class EventFilter : Serializer
        {
            public List<EventFilterFilter> Filters;
            public Dictionary<string, string> param = new Dictionary<string, string>();

            protected override void Serialize(StringBuilder sb)
            {
                foreach (var f in Filters)
                {
                    f.Encode(sb, "tt:Filter");
                }
                DoEncode(sb, "Before");
                DoEncode(sb, "After");
            }

            private void DoEncode(StringBuilder sb, string name)
            {
                if (param.TryGetValue(name, out string val) && val != "PT0S")
                {
                    Encode(sb, "tt:" + name, param[name]);
                }
            }
        }

        /// <summary>
        /// Writes an empty SourceTag followed by the destination track token.
        /// </summary>
        private class RecordingJobTrack : Serializer
        {
            public string Destination;

            public RecordingJobTrack(string dest)
            {
                this.Destination = dest;
            }

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tt:SourceTag", "");
                Encode(sb, "tt:Destination", Destination);
            }
        }

        /// <summary>
        /// SourceToken and its Type attribute are appended as raw text rather than through Encode.
        /// AutoCreateReceiver is written only when true, and each track becomes its own tt:Tracks
        /// element.
        /// </summary>
        private class RecordingJobSource : Serializer
        {
            public string SourceToken;
            public string SourceTokenType;
            public bool AutoCreateReceiver;
            public List<RecordingJobTrack> Tracks = new List<RecordingJobTrack>();

            protected override void Serialize(StringBuilder sb)
            {
                if (SourceToken != null)
                {
                    sb.Append("<tt:SourceToken Type='" + SourceTokenType + "'><tt:Token>" + SourceToken + "</tt:Token></tt:SourceToken>");
                }
                if (AutoCreateReceiver)
                {
                    Encode(sb, "tt:AutoCreateReceiver", AutoCreateReceiver ? "true" : "false");
                }
                foreach (var track in Tracks)
                {
                    track.Encode(sb, "tt:Tracks");
                }
            }
        }

        /// <summary>
        /// Writes RecordingToken, Mode and Priority in that order, then the optional Source and
        /// EventFilter. The three param keys must be present for Serialize to succeed.
        /// ScheduleToken becomes an attribute of the element rather than a child.
        /// </summary>
        private class JobConfiguration : Serializer
        {
            public Dictionary<string, string> param = new Dictionary<string, string>();
            public RecordingJobSource Source;
            public EventFilter EventFilter;

            protected override void SerializeAttributes(StringBuilder sb)
            {
                if (param.ContainsKey("ScheduleToken"))
                {
                    EncodeAttr(sb, "ScheduleToken", param["ScheduleToken"]);
                }
            }

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "tt:RecordingToken", param["RecordingToken"]);
                Encode(sb, "tt:Mode", param["Mode"]);
                Encode(sb, "tt:Priority", param["Priority"]);
                if (Source != null)
                {
                    Source.Encode(sb, "tt:Source");
                }
                if (this.EventFilter != null)
                {
                    this.EventFilter.Encode(sb, "tt:EventFilter");
                }
            }
        }

        /// <summary>
        /// The job token comes before the configuration, which names the existing job to update.
        /// </summary>
        private class SetRecordingJob : Serializer
        {
            public string token;
            public JobConfiguration JobConfiguration;

            protected override void Serialize(StringBuilder sb)
            {
                Encode(sb, "trc:JobToken", token);
                JobConfiguration.Encode(sb, "trc:JobConfiguration");
            }
        }

        /// <summary>
        /// Carries only the configuration, because no job token exists yet for a new job.
        /// </summary>
        private class CreateRecordingJob : Serializer
        {
            public JobConfiguration JobConfiguration;

            protected override void Serialize(StringBuilder sb)
            {
                JobConfiguration.Encode(sb, "trc:JobConfiguration");
            }
        }
        #endregion
    }
}
