/*
 * Shows and saves the audio encoder settings of the selected ONVIF media profile for one or more
 * devices at once, for both the Media and Media2 service versions. CheckSetProfileValues works out
 * which devices still lack encoder configuration options for the profile's token and asks the
 * parent control to load them. Otherwise it fills the controls straight away.
 * SetAudioProfileValuesVideoEncoderConfigurationOptions passes the queued tokens to the options
 * collection and then fills the controls. SetAudioProfileValues builds the encoding choices and
 * the per-device values, then calls SetAudioProfileValuesEncodingDependent, which limits bitrate
 * and sample rate to what the chosen encoding allows. Saving adds XML set requests to
 * m_saveRequestListByDevice, one list per device; Media2 also adds an audio source request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Settings page for the audio encoder of one media profile; it reads the device replies and
    /// the options collection kept by its base class.
    /// </summary>
    class OnvifSettingsMediaProfilesAudioEncoder : OnvifSettingsMediaProfiles
    {
        #region Public-Methods

        /// <summary>
        /// Fixed key, the same for every instance, so it can be read without creating the page.
        /// </summary>
        public static string SettingsID { get { return "MediaProfilesAudioEncoder"; } }

        #endregion

        #region Constructor

        public OnvifSettingsMediaProfilesAudioEncoder(OnvifBaseControl parent) : base(parent)
        {
            m_onvifBaseControl.Mode = "AudioEncoder";
        }

        #endregion

        #region Override-Methods

        /// <summary>
        /// Used only with Media2. For each device that has a source configuration in the selected
        /// profile, it finds the matching AudioSource element in the device's GetProfiles reply. It
        /// writes the edited name into that element and queues a SetAudioSourceConfiguration
        /// request built from it.
        /// </summary>
        protected override void SaveSourceConfiguration()
        {
            // With the Media service nothing is queued here.
            if (m_serviceVersionMedia != ServiceEn.Media2) return;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null) return;

            // Read once, outside the loop, so the same edited name is written to every device.
            IDynControl audioSourceName = GetSlave(CIDs.AudioSource_Name);
            foreach (Device device in Devices)
            {
                SourceConfiguration sourceConfiguration;
                profileInfo.SourceConfigurationByDevice.TryGetValue(device, out sourceConfiguration);
                // TryGetValue leaves the variable null when the profile has no entry for this
                // device, so such devices are skipped.
                if (sourceConfiguration == null) continue;

                // Save Name of settings if settings exist and has been changed
                XmlNode getProfiles = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles", false, true);
                // A device with no GetProfiles reply gets no source request.
                if (getProfiles == null) continue;
                // Matches an AudioSource child whose token attribute equals the token of this
                // device's source configuration.
                XmlNode audioSource = OnvifTools.GetNode(getProfiles.ChildNodes, "AudioSource", "token", sourceConfiguration.Token, true);
                if (audioSource != null)
                {
                    // The name is written only when the control was edited and Name is the
                    // element's first child. In every other case the element is sent with its
                    // current content, and a request is still queued.
                    if (audioSourceName.IsValueChanged && audioSource.FirstChild.LocalName == "Name")
                    {
                        audioSource.FirstChild.InnerText = audioSourceName.ValueString;
                    }
                    List<DeviceValueRequest> deviceValueRequestCollection;
                    // Creates the device's request list on first use. SaveEncoderConfiguration
                    // adds to the same dictionary, so a device's source and encoder requests end
                    // up in one list.
                    if (!m_saveRequestListByDevice.TryGetValue(device, out deviceValueRequestCollection))
                    {
                        deviceValueRequestCollection = new List<DeviceValueRequest>();
                        m_saveRequestListByDevice.Add(device, deviceValueRequestCollection);
                    }
                    // The request body is the device's own AudioSource element from GetProfiles
                    // with the text "AudioSource" replaced by "Configuration", so its tags become
                    // the Configuration element the set call takes. Only the outer element's own
                    // tags are renamed, so names and tokens keep their text.
                    string sourceXml = RenameElement(audioSource, audioSource.Name.Substring(0, audioSource.Name.Length - audioSource.LocalName.Length) + "Configuration");
                    deviceValueRequestCollection.Add(new DeviceValueRequest("onvif:/Media2/SetAudioSourceConfiguration", sourceXml));
                }
            }
        }

        /// <summary>
        /// For each device whose profile node has an encoder element, it builds a Configuration
        /// body that copies the encoder's token. Each field is taken from its control or from the
        /// device's current node, and the version-specific SetAudioEncoderConfiguration request is
        /// queued.
        /// </summary>
        protected override void SaveEncoderConfiguration()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null) return;

            // This service prefix is used only for the outer Configuration element and for
            // ForcePersistence. The fields inside are written with the "tt" prefix.
            string prefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);

            // One builder is shared by all devices; the Clear at the start of each pass keeps one
            // device's body out of the next.
            StringBuilder request = new StringBuilder();

            foreach (Device device in Devices)
            {
                XmlNode profiles = GetXmlNodeMediaProfiles(device, profileInfo);
                if (profiles != null)
                {
                    // Media names the element AudioEncoderConfiguration and Media2 names it
                    // AudioEncoder. A profile without one is skipped, and no list is created for
                    // it.
                    XmlNode audioEncoder = OnvifTools.GetNode(profiles.ChildNodes, "AudioEncoder" + (m_serviceVersionMedia == ServiceEn.Media ? "Configuration" : ""), true);
                    if (audioEncoder == null) continue;

                    List<DeviceValueRequest> deviceValueRequestCollection;
                    if (!m_saveRequestListByDevice.TryGetValue(device, out deviceValueRequestCollection))
                    {
                        deviceValueRequestCollection = new List<DeviceValueRequest>();
                        m_saveRequestListByDevice.Add(device, deviceValueRequestCollection);
                    }

                    request.Clear();
                    // The token attribute is copied from the device's own encoder element, so each
                    // device gets its own token even when the controls are shared.
                    request.Append(string.Format("<{0}:Configuration {1}>", prefix, OnvifTools.GetCreateStringAttribute(audioEncoder, "token")));
                    // Modify Name
                    request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_Name, audioEncoder, "Name", "tt", "Name"));
                    // Modify UseCount
                    request.Append(CreateStringXMLNodeWithValue(audioEncoder, "UseCount", "tt", "UseCount"));
                    // Modify Encoding
                    request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_Encoding, audioEncoder, "Encoding", "tt", "Encoding"));
                    // Modify Bitrate
                    if (m_serviceVersionMedia == ServiceEn.Media) request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_Bitrate, audioEncoder, "Bitrate", "tt", "Bitrate"));
                    // Modify SampleRate
                    if (m_serviceVersionMedia == ServiceEn.Media) request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_SampleRate, audioEncoder, "SampleRate", "tt", "SampleRate"));
                    // Modify Multicast
                    SaveValuesMulticast(request, OnvifTools.GetNode(audioEncoder.ChildNodes, "Multicast"), CIDs.AudioEncoder_Address, CIDs.AudioEncoder_Port, CIDs.AudioEncoder_TTL);
                    // Modify Bitrate
                    if (m_serviceVersionMedia == ServiceEn.Media2) request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_Bitrate, audioEncoder, "Bitrate", "tt", "Bitrate"));
                    // Modify SampleRate
                    if (m_serviceVersionMedia == ServiceEn.Media2) request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_SampleRate, audioEncoder, "SampleRate", "tt", "SampleRate"));
                    // Modify Session Timeout
                    if (m_serviceVersionMedia == ServiceEn.Media) request.Append(CreateStringXMLNodeWithValue(CIDs.AudioEncoder_SessionTimeout, audioEncoder, "SessionTimeout", "tt", "SessionTimeout"));

                    // The fields above go in an order that depends on the version. Media puts
                    // Bitrate and SampleRate before Multicast and SessionTimeout after it. Media2
                    // puts Bitrate and SampleRate after Multicast and has no SessionTimeout.
                    request.Append(string.Format("</{0}:Configuration>", prefix));
                    // ForcePersistence is appended after the closing tag, as a sibling of
                    // Configuration rather than a child, and only for Media.
                    if (m_serviceVersionMedia == ServiceEn.Media) request.Append(OnvifTools.CreateStringXMLNode(prefix, "ForcePersistence", "true"));

                    // For example, Media gives "onvif:/Media/SetAudioEncoderConfiguration" and
                    // Media2 gives "onvif:/Media2/SetAudioEncoderConfiguration".
                    deviceValueRequestCollection.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/SetAudioEncoderConfiguration" : "onvif:/Media2/SetAudioEncoderConfiguration", request.ToString()));
                }
            }
        }

        /// <summary>
        /// Factory with the signature the settings registry expects; it just wraps the constructor.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsMediaProfilesAudioEncoder(parent);
        }
		
        /// <summary>
        /// With Media the SessionTimeout value and its label are both shown. With Media2 the label
        /// stays but the value is hidden. Any other version leaves visibility unchanged.
        /// </summary>
        protected override void ShowHideControls()
        {
            switch (m_serviceVersionMedia)
            {
                case ServiceEn.Media:
                    SetSlaveControlsVisible(new string[] { CIDs.AudioEncoder_SessionTimeout }, val: true, label: true);
                    break;
                case ServiceEn.Media2:
                    SetSlaveControlsVisible(new string[] { CIDs.AudioEncoder_SessionTimeout }, val: false, label: true);
                    break;
            }
        }

        /// <summary>
        /// Audio encoder settings belong to profiles that already exist, so the add and remove
        /// profile buttons are hidden.
        /// </summary>
        public override void Init()
        {
            GetSlave(CIDs.AddProfile).Visible = false;
            GetSlave(CIDs.RemoveProfile).Visible = false;
		}

        /// <summary>
        /// Only devices that CheckSetProfileValues queued with a non-empty token are passed on.
        /// Afterwards the controls are filled for all devices, whatever the result.
        /// </summary>
        protected override void SetAudioProfileValuesVideoEncoderConfigurationOptions()
        {
            // Save options to collection
            foreach (Device device in Devices)
            {
                string token;
                // A missing, null or empty token is skipped, so Set is never called for it.
                if (m_audioEncoderConfigurationOptionsTokenToLoad.TryGetValue(device, out token) && token != null && token.Length > 0)
                {
                    m_audioEncoderConfigurationOptionsCollection.Set(device, token, m_serviceVersionMedia);
                }
            }
            // Set Profile Values
            SetAudioProfileValues();
        }

        /// <summary>
        /// The options are keyed by the token attribute of the device's profile node. The method
        /// returns null when there is no profile node or no token attribute, and callers skip such
        /// devices.
        /// </summary>
        private AudioEncoderConfigurationOptions GetAudioEncoderConfigurationOptions(Device device, ProfileInfo profileInfo)
        {
            XmlNode profiles = GetXmlNodeMediaProfiles(device, profileInfo);
            if (profiles == null) return null;
            XmlNode profilesToken = profiles.Attributes.GetNamedItem("token");
            if (profilesToken == null) return null;
            return m_audioEncoderConfigurationOptionsCollection.Get(device, profilesToken.Value);
        }

        /// <summary>
        /// Takes the token TokenByDevice holds for this device, finds the Profiles child in the
        /// GetProfiles reply that carries that token, and returns its encoder element. It returns
        /// null as soon as any step finds nothing.
        /// </summary>
        private XmlNode GetXmlNodeMediaProfilesAudioEncoderConfiguration(IDevice device, ProfileInfo profileInfo)
        {
            // Get profile of Device
            XmlNode getProfiles = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles", false, true);
            if (getProfiles == null) return null;
            string videoEncoderToken;
            if (!profileInfo.TokenByDevice.TryGetValue(device, out videoEncoderToken)) return null;
            // The token is placed into the filter as text; for example, token "P1" gives
            // "Profiles[@token='P1']".
            XmlNode videoEncoder = OnvifTools.GetNode(getProfiles.ChildNodes, "Profiles[@token='" + videoEncoderToken + "']");
            if (videoEncoder == null) return null;
            return OnvifTools.GetNode(videoEncoder.ChildNodes, "AudioEncoder" + (m_serviceVersionMedia == ServiceEn.Media ? "Configuration" : ""), true);
        }

        /// <summary>
        /// Fills the name, encoding and multicast controls from each device's encoder element, then
        /// the controls that depend on the encoding.
        /// </summary>
        protected override void SetAudioProfileValues()
        {
            ProfileInfo selectedProfileInfo = SelectedProfileInfo;
            if (selectedProfileInfo == null)
            {
                // With no profile selected, all eight audio controls are blanked.
                SetDummyValuesForEncoderAndMulticast();
                return;
            }

            ResetSlaveControls(CIDs.AudioProfileControlIDs);
            bool haveCurrentEncoderConfigurationOptions = selectedProfileInfo.EncoderConfigurationByDevice.Count > 0;
            // When no device has an encoder configuration in the selected profile, every audio
            // control is locked as disabled and blanked.
            SetSlaveControlsAlwaysDisabled(CIDs.AudioProfileControlIDs, !haveCurrentEncoderConfigurationOptions, false);
            if (!haveCurrentEncoderConfigurationOptions)
            {
                SetDummyValuesForEncoderAndMulticast();
                return;
            }
            // Get Encoding List
            ValueMapCreator valueMapCreatorEncoder = new ValueMapCreator();
            // The encoding choices are the union of the encodings listed in each device's options.
            // Devices without options add nothing.
            foreach (Device device in Devices)
            {
                AudioEncoderConfigurationOptions audioEncoderConfigurationOptions = GetAudioEncoderConfigurationOptions(device, selectedProfileInfo);
                if (audioEncoderConfigurationOptions != null)
                {
                    foreach (KeyValuePair<string, AudioEncodingItem> encoding in audioEncoderConfigurationOptions.Encoding)
                    {
                        valueMapCreatorEncoder.Add(encoding.Key);
                    }
                }
            }
            // The map is built from all devices' encodings together with the device count.
            GetSlave(CIDs.AudioEncoder_Encoding).SetAttribute("valuemap", valueMapCreatorEncoder.Create(Devices.Count()));
            // Set AudioEncoderConfiguration values
            foreach (Device device in Devices)
            {
                XmlNode profiles = GetXmlNodeMediaProfiles(device, selectedProfileInfo);
                if (profiles != null)
                {
                    XmlNode audioEncoder = OnvifTools.GetNode(profiles.ChildNodes, "AudioEncoder" + (m_serviceVersionMedia == ServiceEn.Media ? "Configuration" : ""), true);
                    if (audioEncoder != null)
                    {
                        // Children are matched by local name, so any prefix works. The controls
                        // get one value per device, added in turn, so devices that disagree leave
                        // a control holding several values.
                        foreach (XmlNode child in audioEncoder.ChildNodes)
                        {
                            if (child.LocalName == "Name")
                            {
                                GetSlave(CIDs.AudioEncoder_Name).AddValue(null, child.InnerText);
                            }
                            else if (child.LocalName == "Encoding")
                            {
                                GetSlave(CIDs.AudioEncoder_Encoding).AddValue(null, child.InnerText);
                            }
                            else if (child.LocalName == "Multicast")
                            {
                                // The Type value selects the address child; for example, Type
                                // "IPv4" reads "Address/IPv4Address".
                                string addressType = OnvifTools.GetValue(child, "Address/Type");
                                GetSlave(CIDs.AudioEncoder_Address).AddValue(null, OnvifTools.GetValue(child, "Address/" + addressType + "Address"));
                                GetSlave(CIDs.AudioEncoder_Port).AddValue(null, OnvifTools.GetValue(child, "Port"));
                                GetSlave(CIDs.AudioEncoder_TTL).AddValue(null, OnvifTools.GetValue(child, "TTL"));
                            }
                        }
                    }
                }
            }
            // Called with chngedByUser false, so the values the devices report are shown as they
            // are.
            SetAudioProfileValuesEncodingDependent();
        }

        /// <summary>
        /// Sets the bitrate and sample-rate choices to those the selected encoding allows on each
        /// device, then loads each device's current values. When chngedByUser is true, a value the
        /// new encoding does not allow is replaced.
        /// </summary>
        protected override void SetAudioProfileValuesEncodingDependent(bool chngedByUser = false)
        {
            ProfileInfo selectedProfileInfo = SelectedProfileInfo;
            if (selectedProfileInfo == null) return;

            ResetSlaveControls(new string[] { CIDs.AudioEncoder_Bitrate, CIDs.AudioEncoder_SampleRate, CIDs.AudioEncoder_SessionTimeout });
            IDynControl audioEncoder_Encoding = GetSlave(CIDs.AudioEncoder_Encoding);
            // When devices report different encodings, the control holds several values and there
            // is no single encoding to look up, so the three dependent controls stay reset.
            if (audioEncoder_Encoding.MultipleValue) return;
            IDynControl audioEncoder_Bitrate = GetSlave(CIDs.AudioEncoder_Bitrate);
            IDynControl audioEncoder_SampleRate = GetSlave(CIDs.AudioEncoder_SampleRate);
            IDynControl audioEncoder_SessionTimeout = GetSlave(CIDs.AudioEncoder_SessionTimeout);
            // Get Lists
            ValueMapCreator valueMapCreatorBitrate = new ValueMapCreator();
            ValueMapCreator valueMapCreatorSampleRate = new ValueMapCreator();
            foreach (Device device in Devices)
            {
                AudioEncoderConfigurationOptions audioEncoderConfigurationOptions = GetAudioEncoderConfigurationOptions(device, selectedProfileInfo);
                if (audioEncoderConfigurationOptions != null)
                {
                    AudioEncodingItem audioEncodingItem;
                    // A device whose options don't list the selected encoding adds no bitrates or
                    // sample rates.
                    if (audioEncoderConfigurationOptions.Encoding.TryGetValue(audioEncoder_Encoding.ValueString, out audioEncodingItem))
                    {
                        foreach (string bitrateValue in audioEncodingItem.BitrateList)
                        {
                            valueMapCreatorBitrate.Add(bitrateValue);
                        }
                    }
                    if (audioEncoderConfigurationOptions.Encoding.TryGetValue(audioEncoder_Encoding.ValueString, out audioEncodingItem))
                    {
                        foreach (string sampleRateValue in audioEncodingItem.SampleRateList)
                        {
                            valueMapCreatorSampleRate.Add(sampleRateValue);
                        }
                    }
                }
            }
            audioEncoder_Bitrate.SetAttribute("valuemap", valueMapCreatorBitrate.Create(Devices.Count()));
            audioEncoder_SampleRate.SetAttribute("valuemap", valueMapCreatorSampleRate.Create(Devices.Count()));
            // Set AudioEncoderConfiguration values
            foreach (Device device in Devices)
            {
                // Values are read through the profile's token rather than through
                // GetXmlNodeMediaProfiles, and a device without a matching profile adds no value.
                XmlNode audioEncoderConfiguration = GetXmlNodeMediaProfilesAudioEncoderConfiguration(device, selectedProfileInfo);
                if (audioEncoderConfiguration != null)
                {
                    foreach (XmlNode child in audioEncoderConfiguration.ChildNodes)
                    {
                        if (child.LocalName == "Bitrate")
                        {
                            string bitrateValue = child.InnerText;
                            // For example, suppose a device reports 64 and the new encoding allows
                            // only 32 and 48. After a user change the control gets GetFirstKey()
                            // instead. While loading, 64 is kept even though the map does not list
                            // it.
                            if (valueMapCreatorBitrate.KeyExists(bitrateValue) || !chngedByUser)
                            {
                                audioEncoder_Bitrate.AddValue(null, bitrateValue);
                            }
                            else
                            {
                                audioEncoder_Bitrate.AddValue(null, valueMapCreatorBitrate.GetFirstKey());
                            }
                        }
                        else if (child.LocalName == "SampleRate")
                        {
                            string sampleRate = child.InnerText;
                            if (valueMapCreatorSampleRate.KeyExists(sampleRate) || !chngedByUser)
                            {
                                audioEncoder_SampleRate.AddValue(null, sampleRate);
                            }
                            else
                            {
                                audioEncoder_SampleRate.AddValue(null, valueMapCreatorSampleRate.GetFirstKey());
                            }
                        }
                        else if (child.LocalName == "SessionTimeout")
                        {
                            audioEncoder_SessionTimeout.AddValue(null, child.InnerText);
                        }
                    }
                }
            }
            // After the user changes the encoding, every loaded dependent control is marked
            // edited, because its value may have been replaced above.
            if (chngedByUser)
            {
                if (audioEncoder_Bitrate.State == ControlState.Loaded) audioEncoder_Bitrate.IsValueChanged = true;
                if (audioEncoder_SampleRate.State == ControlState.Loaded) audioEncoder_SampleRate.IsValueChanged = true;
                if (audioEncoder_SessionTimeout.State == ControlState.Loaded) audioEncoder_SessionTimeout.IsValueChanged = true;
            }
        }

        /// <summary>
        /// Works out, for each device, which profile tokens have no cached encoder options yet.
        /// When any are missing it requests them; otherwise it fills the controls at once.
        /// </summary>
        protected override void CheckSetProfileValues()
        {
            ProfileInfo selectedProfileInfo = SelectedProfileInfo;
            if (selectedProfileInfo == null) return;

            // Cleared on every call so that only tokens for the current selection are queued.
            m_audioEncoderConfigurationOptionsTokenToLoad.Clear();
            foreach (KeyValuePair<IDevice, string> encoderToken in selectedProfileInfo.TokenByDevice)
            {
                Dictionary<string, AudioEncoderConfigurationOptions> audioEncoderConfigurationOptionsDict = m_audioEncoderConfigurationOptionsCollection.GetDict(encoderToken.Key);
                // A device with no options dictionary at all has its token queued, and so does a
                // device whose dictionary lacks that token. The ContainsKey checks keep one token
                // per device.
                if (audioEncoderConfigurationOptionsDict == null)
                {
                    // Needs to load audioEncoderConfigurationOptions with encoder token
                    if (!m_audioEncoderConfigurationOptionsTokenToLoad.ContainsKey(encoderToken.Key)) m_audioEncoderConfigurationOptionsTokenToLoad.Add(encoderToken.Key, encoderToken.Value);
                }
                else
                {
                    if (!audioEncoderConfigurationOptionsDict.ContainsKey(encoderToken.Value) && !m_audioEncoderConfigurationOptionsTokenToLoad.ContainsKey(encoderToken.Key))
                    {
                        m_audioEncoderConfigurationOptionsTokenToLoad.Add(encoderToken.Key, encoderToken.Value);
                    }
                }
            }
            if (m_audioEncoderConfigurationOptionsTokenToLoad.Count > 0)
            {
                // The stage is set before the load is started, so it already names these options
                // when the reply comes in.
                m_valuesReceivedStageEn = ValuesReceivedStageEn.AudioEncoderConfigurationOptions;
                Dictionary<IDevice, List<DeviceValueRequest>> dvrListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                foreach (KeyValuePair<IDevice, string> valueToken in m_audioEncoderConfigurationOptionsTokenToLoad)
                {
                    List<DeviceValueRequest> dvrList = new List<DeviceValueRequest>();
                    // The profile token is sent as the ProfileToken attachment, and each device
                    // gets a list with exactly one request.
                    dvrList.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetAudioEncoderConfigurationOptions" : "onvif:/Media2/GetAudioEncoderConfigurationOptions", new OnvifDevice.OnvifOperationAttachment("ProfileToken", valueToken.Value)));
                    dvrListByDevice.Add(valueToken.Key, dvrList);
                }
                // In this branch the controls are not filled here; only the else branch fills them
                // directly, from options already cached.
                m_onvifBaseControl.LoadValues(dvrListByDevice);
            }
            else
            {
                // Set Profile Values
                SetAudioProfileValues();
            }
        }

        /// <summary>
        /// Blanks all eight audio encoder and multicast controls; used when no profile is selected
        /// or none has encoder data.
        /// </summary>
        private void SetDummyValuesForEncoderAndMulticast()
        {
            GetSlave(CIDs.AudioEncoder_Name).ValueString = "";
            GetSlave(CIDs.AudioEncoder_Encoding).ValueString = "";
            GetSlave(CIDs.AudioEncoder_Bitrate).ValueString = "";
            GetSlave(CIDs.AudioEncoder_SampleRate).ValueString = "";
            GetSlave(CIDs.AudioEncoder_SessionTimeout).ValueString = "";
            GetSlave(CIDs.AudioEncoder_Address).ValueString = "";
            GetSlave(CIDs.AudioEncoder_Port).ValueString = "";
            GetSlave(CIDs.AudioEncoder_TTL).ValueString = "";
        }

        #endregion
    }
}
