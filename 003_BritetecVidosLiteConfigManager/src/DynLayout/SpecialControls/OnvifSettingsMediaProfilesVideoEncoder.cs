/*
 * Edits the video encoder, video source rotation and metadata parts of a selected ONVIF media
 * profile on one or more devices at once, for the Media or Media2 service. Loading starts in
 * CheckSetProfileValues, which fetches missing encoder and source options. SetVideoProfileValues
 * and then SetVideoProfileValuesEncodingDependent fill the shared controls from each device's
 * cached GetProfiles XML. The Save overrides go the other way: they read the controls, edit or
 * rebuild XML from that cached data, and queue per-device requests in m_saveRequestListByDevice.
 * Adding metadata needs ResponseGetMetadataConfigurations to fill the dialog that AddMetadata
 * opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Controls.MediaProfiles;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The element names this page looks up depend on m_serviceVersionMedia. Media uses names
    /// ending in "Configuration", such as "VideoEncoderConfiguration", and Media2 uses the short
    /// form, such as "VideoEncoder".
    /// </summary>
    internal class OnvifSettingsMediaProfilesVideoEncoder : OnvifSettingsMediaProfiles
    {
        #region Classes

        /// <summary>
        /// One metadata configuration a device reported in its GetMetadataConfigurations reply. It
        /// holds the token used in add requests and the name shown in the dialog. Both start as
        /// empty strings, so an entry whose reply lacks a token attribute or a Name child keeps "".
        /// </summary>
        public class MetadataConfiguration
        {
            #region Properties

            public string Token { get; set; } = "";

            public string Name { get; set; } = "";

            #endregion
        }

        #endregion


        #region Static Members

        /// <summary>
        /// Identifier of this settings page; it is a fixed string and does not depend on the
        /// service version.
        /// </summary>
        public static string SettingsID { get { return "MediaProfilesVideoEncoder"; } }

        #endregion


        #region Members

        /// <summary>
        /// Metadata configurations per device, gathered while the add-metadata dialog is open. A
        /// device maps to null when its reply was an error or held no Configurations, and such a
        /// device still counts toward the check that every device has answered.
        /// </summary>
        Dictionary<IDevice, List<MetadataConfiguration>> m_metadataConfigurations = new Dictionary<IDevice, List<MetadataConfiguration>>();
        /// <summary>
        /// The dialog opened by AddMetadata. It is non-null only from AddMetadata until the end of
        /// OnAddMetadataDialog_FormClosing, and ResponseGetMetadataConfigurations uses that to
        /// ignore replies when no dialog is open.
        /// </summary>
        ComboBoxDialog m_addMetadataDialog;

        #endregion


        #region Constructor / Destructor
        /// <summary>
        /// Passes the parent to the base page and then sets the parent's mode string, so the shared
        /// base control is in this page's mode as soon as the page exists.
        /// </summary>
        public OnvifSettingsMediaProfilesVideoEncoder(OnvifBaseControl parent) : base(parent)
        {
            m_onvifBaseControl.Mode = "VideoEncoder";
        }
        #endregion


        #region Overrides

        /// <summary>
        /// Queues a rename of the selected profile, on Media2 only and only when the ProfileName
        /// control reports a change. Each device that has a token for the profile gets a body of a
        /// tr2 ProfileToken node and a tr2 Name node, appended to its save list under
        /// onvif:/Media2/AddConfiguration. Devices without a token get nothing.
        /// </summary>
        protected override void SaveProfileName()
        {
            if (m_serviceVersionMedia != ServiceEn.Media2)
                return;

            if (!GetSlave("ProfileName").IsValueChanged)
                return;

            string profileName = GetSlave("ProfileName").ValueString;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            StringBuilder sb = new StringBuilder();
            foreach (Device device in Devices)
            {
                if (profileInfo.TokenByDevice.TryGetValue(device, out string token))
                {
                    List<DeviceValueRequest> requestList;
                    // Save lists are created on first use per device and shared by all Save
                    // overrides, so requests from several overrides land in the same list in the
                    // order they are added.
                    if (!m_saveRequestListByDevice.TryGetValue(device, out requestList))
                    {
                        requestList = new List<DeviceValueRequest>();
                        m_saveRequestListByDevice.Add(device, requestList);
                    }

                    // The builder is reused across devices, so it is cleared before each body;
                    // otherwise a second device's request would also carry the first device's
                    // nodes.
                    sb.Clear();
                    sb.Append(OnvifTools.CreateStringXMLNode("tr2", "ProfileToken", token));
                    sb.Append(OnvifTools.CreateStringXMLNode("tr2", "Name", profileName));
                    requestList.Add(new DeviceValueRequest("onvif:/Media2/AddConfiguration", sb.ToString()));
                }
            }
        }

        /// <summary>
        /// Writes the changed source name and rotation into each device's cached GetProfiles XML,
        /// then queues a SetVideoSourceConfiguration that carries the whole edited element. The
        /// edit is made in place on the cached document, so later reads of that document see the
        /// new values before any request is sent.
        /// </summary>
        protected override void SaveSourceConfiguration()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            IDynControl ctrlName = GetSlave("VideoSource_Name");
            IDynControl ctrlRotateMode = GetSlave("VideoSource_RotateMode");
            IDynControl ctrlRotateDegree = GetSlave("VideoSource_RotateDegree");

            // Picks the element name: "VideoSourceConfiguration" under Media and "VideoSource"
            // under Media2. The same string is later replaced by "Configuration" to rename the
            // element for the request.
            string conf = "VideoSource" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : "");

            foreach (Device device in Devices)
            {
                // A device without a source configuration for this profile leaves sourceConfig
                // null and is skipped.
                profileInfo.SourceConfigurationByDevice.TryGetValue(device, out SourceConfiguration sourceConfig);

                if (sourceConfig != null)
                {
                    XmlNode mediaProfilesNode = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles");
                    if (mediaProfilesNode != null)
                    {
                        // The source element is found by matching its token attribute to the token
                        // recorded in the profile info, not by its position.
                        XmlNode configNode = OnvifTools.GetNode(mediaProfilesNode.ChildNodes, conf, "token", sourceConfig.Token, true);

                        if (configNode != null)
                        {
                            // The name is only replaced when the first child is named Name. If
                            // another element comes first, the name stays as it was even though
                            // the control changed.
                            if (ctrlName.IsValueChanged && configNode.FirstChild.LocalName == "Name")
                                configNode.FirstChild.InnerText = ctrlName.ValueString;

                            XmlNode nodeRoate = OnvifTools.GetNode(configNode.ChildNodes, "Extension/Rotate");
                            if (nodeRoate != null)
                            {
                                // Only Mode and Degree under Extension/Rotate are touched, and
                                // each only when its own control reports a change; any other child
                                // passes through unchanged.
                                foreach (XmlNode node in nodeRoate.ChildNodes)
                                {
                                    switch (node.LocalName)
                                    {
                                        case "Mode":
                                            if (!ctrlRotateMode.IsValueChanged)
                                                break;

                                            node.InnerText = ctrlRotateMode.ValueString;
                                            break;

                                        case "Degree":
                                            if (ctrlRotateDegree.IsValueChanged)
                                                node.InnerText = ctrlRotateDegree.ValueString;
                                            break;
                                    }
                                }
                            }

                            List<DeviceValueRequest> requestList;
                            if (!m_saveRequestListByDevice.TryGetValue(device, out requestList))
                            {
                                requestList = new List<DeviceValueRequest>();
                                m_saveRequestListByDevice.Add(device, requestList);
                            }

                            // Only the element's own opening and closing tags are renamed, so
                            // names and tokens keep their text. Under Media, for example,
                            // "<tt:VideoSourceConfiguration ...>" becomes "<tt:Configuration
                            // ...>".
                            string sourceXml = RenameElement(configNode, configNode.Name.Replace(conf, "Configuration"));
                            requestList.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media) ? "onvif:/Media/SetVideoSourceConfiguration" : "onvif:/Media2/SetVideoSourceConfiguration", sourceXml));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the video encoder configuration for every device and queues a
        /// SetVideoEncoderConfiguration, but only when at least one control whose ID contains
        /// "VideoEncoder_" reports a change. The XML is assembled as text, child by child. The
        /// order of the Append calls is the order of the elements in the request, and several
        /// elements appear for only one service version.
        /// </summary>
        protected override void SaveEncoderConfiguration()
        {
            bool found = false;
            foreach (IDynControl ctrl in GetSlaves())
            {
                if (ctrl.IsValueChanged && ctrl.Info.ControlID.Contains("VideoEncoder_"))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            string re_W = "";
            string re_H = "";

            IDynControl ctrlResolution = GetSlave("VideoEncoder_Resolution");

            // A resolution is taken from the control only when it holds a single shared value that
            // changed. For example, "1920x1080" splits into re_W "1920" and re_H "1080". A value
            // that does not split into exactly two parts leaves both empty, so each device falls
            // back to its own cached width and height below.
            if (!ctrlResolution.MultipleValue && ctrlResolution.IsValueChanged)
            {
                string resolution = ctrlResolution.ValueString;
                string[] values = resolution.Split("x".ToCharArray());
                if (values != null && values.Length == 2)
                {
                    re_W = values[0];
                    re_H = values[1];
                }
            }

            // The outer Configuration element takes its prefix from the service version, while the
            // inner elements use the tt prefix.
            string topPrefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);

            StringBuilder sb = new StringBuilder();

            foreach (Device device in Devices)
            {
                XmlNode node = GetXmlNodeMediaProfiles(device, profileInfo);

                if (node != null)
                {
                    XmlNode confNode = OnvifTools.GetNode(node.ChildNodes, "VideoEncoder" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);

                    if (confNode != null)
                    {
                        List<DeviceValueRequest> requestList;
                        if (!m_saveRequestListByDevice.TryGetValue(device, out requestList))
                        {
                            requestList = new List<DeviceValueRequest>();
                            m_saveRequestListByDevice.Add(device, requestList);
                        }

                        sb.Clear();

                        // The token attribute is copied from each device's cached element, so
                        // every request targets that device's own configuration token even though
                        // the other values are shared.
                        string atts = OnvifTools.GetCreateStringAttribute(confNode, "token");
                        // Under Media2, GovLength and Profile are sent as attributes of the
                        // Configuration element; under Media they go into the H264 or MPEG4 child
                        // further down. An empty helper result adds neither an attribute nor the
                        // extra space.
                        if (m_serviceVersionMedia == ServiceEn.Media2)
                        {
                            //- only visible if its supported
                            string res = CreateStringXMLAttributeWithValue("VideoEncoder_GovLength", confNode, "GovLength");
                            if (!string.IsNullOrEmpty(res))
                            {
                                atts += " " + res;
                            }

                            res = CreateStringXMLAttributeWithValue("VideoEncoder_CoderProfile", confNode, "Profile");
                            if (!string.IsNullOrEmpty(res))
                            {
                                atts += " " + res;
                            }
                        }

                        sb.Append($"<{topPrefix}:Configuration {atts}>");

                        sb.Append(CreateStringXMLNodeWithValue("VideoEncoder_Name", confNode, "Name", "tt", "Name"));
                        sb.Append(CreateStringXMLNodeWithValue(confNode, "UseCount", "tt", "UseCount"));
                        sb.Append(CreateStringXMLNodeWithValue("VideoEncoder_Encoding", confNode, "Encoding", "tt", "Encoding"));

                        string w = "";
                        string h = "";

                        // The shared resolution is used only when both parts are non-empty;
                        // otherwise the device's current Resolution/Width and Resolution/Height
                        // are sent back as they are.
                        if (re_W.Length > 0 && re_H.Length > 0)
                        {
                            w = re_W;
                            h = re_H;
                        }
                        else
                        {
                            w = OnvifTools.GetValue(confNode, "Resolution/Width");
                            h = OnvifTools.GetValue(confNode, "Resolution/Height");
                        }

                        sb.Append(OnvifTools.CreateStringXMLNode("tt", "Resolution", OnvifTools.CreateStringXMLNode("tt", "Width", w) + OnvifTools.CreateStringXMLNode("tt", "Height", h)));

                        // Under Media, Quality is appended here, right after Resolution. Under
                        // Media2 it is appended later, after Multicast and just before the closing
                        // tag.
                        if (m_serviceVersionMedia == ServiceEn.Media)
                            sb.Append(CreateStringXMLNodeWithValue("VideoEncoder_Quality", confNode, "Quality", "tt", "Quality"));

                        string constantBitRate = "";
                        // Under Media2, ConstantBitRate is an attribute of RateControl. It is read
                        // against the cached RateControl node and handed to CreateStringNode as
                        // the attribute part.
                        if (m_serviceVersionMedia == ServiceEn.Media2)
                            constantBitRate = CreateStringXMLAttributeWithValue("VideoEncoder_ConstantBitRate", OnvifTools.GetNode(confNode.ChildNodes, "RateControl"), "ConstantBitRate");

                        // The frame rate limit comes from a different control per version:
                        // VideoEncoder_FrameRateLimit under Media and VideoEncoder_FrameRateLimit2
                        // under Media2. ShowHideControls shows or hides these two controls to
                        // match.
                        string frameRateLimit = CreateStringXMLNodeWithValue((m_serviceVersionMedia == ServiceEn.Media) ? "VideoEncoder_FrameRateLimit" : "VideoEncoder_FrameRateLimit2", confNode, "RateControl/FrameRateLimit", "tt", "FrameRateLimit");
                        string encodingInterval = "";
                        if (m_serviceVersionMedia == ServiceEn.Media)
                        {
                            //- only visible if its supported
                            encodingInterval = CreateStringXMLNodeWithValue("VideoEncoder_EncodingInterval", confNode, "RateControl/EncodingInterval", "tt", "EncodingInterval");
                        }

                        string bitrateLimit = CreateStringXMLNodeWithValue("VideoEncoder_BitrateLimit", confNode, "RateControl/BitrateLimit", "tt", "BitrateLimit");

                        sb.Append(OnvifTools.CreateStringNode("tt", "RateControl", constantBitRate, frameRateLimit + encodingInterval + bitrateLimit));

                        // Under Media, GovLength and the coder profile live in a child named after
                        // the current encoding. For "H264" the profile element is H264Profile, and
                        // for "MPEG4" it is Mpeg4Profile. Any other encoding value gets no such
                        // child.
                        if (m_serviceVersionMedia == ServiceEn.Media)
                        {
                            string encoding = GetSlave("VideoEncoder_Encoding").ValueString;
                            if (encoding == "H264" || encoding == "MPEG4")
                            {
                                string coderProfile = "";
                                switch (encoding)
                                {
                                    case "H264":
                                        coderProfile = "H264Profile";
                                        break;
                                    case "MPEG4":
                                        coderProfile = "Mpeg4Profile";
                                        break;
                                }

                                sb.Append(OnvifTools.CreateStringXMLNode("tt", encoding, CreateStringXMLNodeWithValue("VideoEncoder_GovLength", confNode, encoding + "/GovLength", "tt", "GovLength") + CreateStringXMLNodeWithValue("VideoEncoder_CoderProfile", confNode, encoding + "/" + coderProfile, "tt", coderProfile)));
                            }
                        }

                        // Multicast is built by the shared helper from the cached Multicast node
                        // and the VideoEncoder address, port and TTL controls.
                        SaveValuesMulticast(sb, OnvifTools.GetNode(confNode.ChildNodes, "Multicast"), "VideoEncoder_Address", "VideoEncoder_Port", "VideoEncoder_TTL");

                        if (m_serviceVersionMedia == ServiceEn.Media)
                            sb.Append(CreateStringXMLNodeWithValue("VideoEncoder_SessionTimeout", confNode, "SessionTimeout", "tt", "SessionTimeout"));

                        if (m_serviceVersionMedia == ServiceEn.Media2)
                            sb.Append(CreateStringXMLNodeWithValue("VideoEncoder_Quality", confNode, "Quality", "tt", "Quality"));

                        sb.Append($"</{topPrefix}:Configuration>");
                        // ForcePersistence is appended after the closing Configuration tag,
                        // outside the element, and only under Media.
                        if (m_serviceVersionMedia == ServiceEn.Media)
                            sb.Append(OnvifTools.CreateStringXMLNode(topPrefix, "ForcePersistence", "true"));

                        requestList.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media) ? "onvif:/Media/SetVideoEncoderConfiguration" : "onvif:/Media2/SetVideoEncoderConfiguration", sb.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Sends the metadata configuration back when any registered control whose key starts with
        /// "Metadata_" changed. The geo, shape and compression attributes are first written into
        /// the cached element. The Configuration start tag then copies every attribute of that
        /// element, which is how those edits reach the request.
        /// </summary>
        protected override void SaveMetadataConfiguration()
        {
            bool found = false;
            foreach (var elem in m_onvifBaseControl.IControlManager.RegisteredControls)
            {
                if (elem.Key.StartsWith("Metadata_") && elem.Value.IsValueChanged)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            string topPrefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);

            StringBuilder sb = new StringBuilder();

            foreach (Device device in Devices)
            {
                XmlNode node = GetXmlNodeMediaProfiles(device, profileInfo);

                if (node != null)
                {
                    XmlNode confNode = OnvifTools.GetNode(node.ChildNodes, "Metadata" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);
                    if (confNode != null)
                    {
                        // An attribute is only written when the device already has it; a device
                        // without GeoLocation, for example, gets none added. The control text is
                        // lowercased, so "True" becomes "true".
                        if (confNode.Attributes["GeoLocation"] != null)
                            confNode.Attributes["GeoLocation"].Value = GetSlave("Metadata_Geo").ValueString.ToLower();

                        if (confNode.Attributes["ShapePolygon"] != null)
                            confNode.Attributes["ShapePolygon"].Value = GetSlave("Metadata_Shapes").ValueString.ToLower();

                        if (confNode.Attributes["CompressionType"] != null)
                        {
                            // Compression values other than "None" are uppercased, so "Gzip"
                            // becomes "GZIP", while "None" is sent unchanged.
                            string compressionType = GetSlave("Metadata_Compression").ValueString;
                            if (compressionType != "None")
                                compressionType = compressionType.ToUpper();

                            confNode.Attributes["CompressionType"].Value = compressionType;
                        }

                        List<DeviceValueRequest> requestList;
                        if (!m_saveRequestListByDevice.TryGetValue(device, out requestList))
                        {
                            requestList = new List<DeviceValueRequest>();
                            m_saveRequestListByDevice.Add(device, requestList);
                        }

                        sb.Clear();

                        sb.Append($"<{topPrefix}:Configuration {OnvifTools.GetAttributesString(confNode)}>");

                        sb.Append(CreateStringXMLNodeWithValue("Metadata_Name", confNode, "Name", "tt", "Name"));
                        sb.Append(CreateStringXMLNodeWithValue(confNode, "UseCount", "tt", "UseCount"));

                        // PTZStatus is only written when its control is visible, and
                        // SetVideoProfileValues makes it visible only when the control loaded a
                        // value.
                        if (GetSlave("Metadata_PTZStatus").Visible)
                            sb.Append(OnvifTools.CreateStringXMLNode("tt", "PTZStatus", CreateStringXMLNodeWithValue("Metadata_PTZStatus", confNode, "PTZStatus/Status", "tt", "Status") + CreateStringXMLNodeWithValue("Metadata_PTZStatusPosition", confNode, "PTZStatus/Position", "tt", "Position")));

                        // Events is written as an empty element when the control reads "True" and
                        // left out otherwise. This mirrors SetVideoProfileValues, where the mere
                        // presence of an Events child counts as enabled.
                        if (GetSlave("Metadata_Events").ValueString == "True")
                            sb.Append(@"<tt:Events/>");

                        sb.Append(CreateStringXMLNodeWithValue("Metadata_Analytics", confNode, "Analytics", "tt", "Analytics"));

                        SaveValuesMulticast(sb, OnvifTools.GetNode(confNode.ChildNodes, "Multicast"), "Metadata_Address", "Metadata_Port", "Metadata_TTL");

                        sb.Append(CreateStringXMLNodeWithValue(confNode, "SessionTimeout", "tt", "SessionTimeout"));

                        // The analytics engine configuration is not edited; the cached element is
                        // copied with its own markup.
                        XmlNode engConfNode = OnvifTools.GetNode(confNode.ChildNodes, "AnalyticsEngineConfiguration");
                        if (engConfNode != null)
                            sb.Append(engConfNode.OuterXml);

                        sb.Append($"</{topPrefix}:Configuration>");

                        requestList.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media) ? "onvif:/Media/SetMetadataConfiguration" : "onvif:/Media2/SetMetadataConfiguration", sb.ToString()));
                    }
                }
            }
        }

        #endregion


        #region Static Functions
        /// <summary>
        /// Factory for this page: it takes the parent control and returns a new instance bound to
        /// it.
        /// </summary>
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsMediaProfilesVideoEncoder(parent);
        }
        #endregion


        #region Functions


        /// <summary>
        /// Shows the controls that exist for the current service version and hides the others.
        /// Media gets SessionTimeout and EncodingInterval. Media2 gets FrameRateLimit2 and
        /// ConstantBitRate and loses FrameRateLimit. Any other version changes nothing.
        /// </summary>
        protected override void ShowHideControls()
        {
            switch (m_serviceVersionMedia)
            {
                case ServiceEn.Media: SetSlaveControlsVisible(new string[] { "VideoEncoder_SessionTimeout", "VideoEncoder_EncodingInterval" }, true, true); SetSlaveControlsVisible(new string[] { "VideoEncoder_FrameRateLimit2", "VideoEncoder_ConstantBitRate" }, false, true); break;
                case ServiceEn.Media2: SetSlaveControlsVisible(new string[] { "VideoEncoder_SessionTimeout", "VideoEncoder_EncodingInterval", "VideoEncoder_FrameRateLimit" }, false, true); SetSlaveControlsVisible(new string[] { "VideoEncoder_FrameRateLimit2", "VideoEncoder_ConstantBitRate" }, true, true); break;
            }
        }


        /// <summary>
        /// Runs once the requested options are available. For each device that
        /// CheckSetProfileValues listed with a non-empty token, both the encoder and the source
        /// options are stored under that token, and then the view is filled. Devices not listed
        /// keep the options they had.
        /// </summary>
        protected override void SetVideoProfileValuesVideoEncoderConfigurationOptions()
        {
            foreach (Device device in Devices)
            {
                if (m_videoEncoderConfigurationOptionsTokenToLoad.TryGetValue(device, out string sToken) && sToken != null && sToken.Length > 0)
                {
                    m_videoEncoderConfigurationOptionsCollection.Set(device, sToken, m_serviceVersionMedia);
                    m_videoSourceConfigurationOptionsCollection.Set(device, sToken, m_serviceVersionMedia);
                }
            }

            SetVideoProfileValues();
        }

        /// <summary>
        /// Looks up the cached encoder options by the token attribute of the profile node that
        /// GetXmlNodeMediaProfiles returns. CheckSetProfileValues loads options under this same
        /// token. Returns null when the profile node, its token or the cached entry is missing.
        /// </summary>
        private VideoEncoderConfigurationOptions GetVideoEncoderConfigurationOptions(Device device, ProfileInfo profileInfo)
        {
            XmlNode mediaProfilesNode = GetXmlNodeMediaProfiles(device, profileInfo);
            if (mediaProfilesNode == null)
                return null;

            XmlNode tokenNode = mediaProfilesNode.Attributes.GetNamedItem("token");
            if (tokenNode == null)
                return null;

            return m_videoEncoderConfigurationOptionsCollection.Get(device, tokenNode.Value);
        }

        /// <summary>
        /// Same lookup as above, for the video source options that hold the rotate modes and
        /// degrees.
        /// </summary>
        private VideoSourceConfigurationOptions GetVideoSourceConfigurationOptions(Device device, ProfileInfo profileInfo)
        {
            XmlNode mediaProfilesNode = GetXmlNodeMediaProfiles(device, profileInfo);
            if (mediaProfilesNode == null)
                return null;

            XmlNode tokenNode = mediaProfilesNode.Attributes.GetNamedItem("token");
            if (tokenNode == null)
                return null;

            return m_videoSourceConfigurationOptionsCollection.Get(device, tokenNode.Value);
        }

        /// <summary>
        /// Returns the encoder element of the device's profile, found by the profile token in
        /// profileInfo. Returns null when the GetProfiles reply is not cached, the device has no
        /// token for the profile, or no matching Profiles element or encoder child exists.
        /// </summary>
        private XmlNode GetXmlNodeMediaProfilesVideoEncoderConfiguration(IDevice device, ProfileInfo profileInfo)
        {
            XmlNode mediaProfilesNode = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles");
            if (mediaProfilesNode == null)
                return null;

            if (!profileInfo.TokenByDevice.TryGetValue(device, out string sToken))
                return null;

            XmlNode profilesNode = OnvifTools.GetNode(mediaProfilesNode.ChildNodes, "Profiles[@token='" + sToken + "']");

            if (profilesNode == null)
                return null;

            return OnvifTools.GetNode(profilesNode.ChildNodes, "VideoEncoder" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);
        }

        /// <summary>
        /// Fills all profile controls from the devices' cached data. Each AddValue adds one
        /// device's value to a control, so a control can end up holding different values from
        /// different devices. It returns early when no profile is selected, and after disabling
        /// every control when no device has an encoder configuration for the profile. The
        /// encoding-dependent controls are filled last, because they read the Encoding value set
        /// here.
        /// </summary>
        protected override void SetVideoProfileValues()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            
            if (profileInfo == null)
                return;

            // Resetting first drops the values of the previously shown profile, since AddValue
            // below adds to whatever a control already holds.
            ResetSlaveControls(CIDs.VideoProfileControlIDs);

            bool available = profileInfo.EncoderConfigurationByDevice.Count > 0;
            SetSlaveControlsAlwaysDisabled(CIDs.VideoProfileControlIDs, !available);

            if (!available)
                return;

            //- encoder config encoding
            StringValueContainer cEncoding = new StringValueContainer();

            //- image encoder
            foreach (Device device in Devices)
            {
                VideoEncoderConfigurationOptions configOptions = GetVideoEncoderConfigurationOptions(device, profileInfo);

                if (configOptions != null)
                {
                    XmlNode encoderNode = GetXmlNodeMediaProfilesVideoEncoderConfiguration(device, profileInfo);
                    if (encoderNode != null)
                    {
                        foreach (XmlNode node in encoderNode.ChildNodes)
                        {
                            if (node.LocalName == "Encoding")
                            {
                                cEncoding.Value = node.InnerText;
                            }
                        }
                    }
                }
            }

            // The choice lists combine the options of all devices, and each map's Create call is
            // given the device count.
            ValueMapCreator encodingMap = new ValueMapCreator();
            ValueMapCreator rotateModeMap = new ValueMapCreator();
            ValueMapCreator rotateDegreeMap = new ValueMapCreator();

            foreach (Device device in Devices)
            {
                VideoEncoderConfigurationOptions configOptions = GetVideoEncoderConfigurationOptions(device, profileInfo);

                if (configOptions != null)
                {
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        foreach (var pair in configOptions.V1.Encoding)
                        {
                            encodingMap.Add(pair.Key);
                        }
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        foreach (var pair in configOptions.V2.Encoding)
                        {
                            encodingMap.Add(pair.Key);
                        }
                    }
                }

                VideoSourceConfigurationOptions sourceConfigOptions = GetVideoSourceConfigurationOptions(device, profileInfo);
                if (sourceConfigOptions != null && sourceConfigOptions.RotateOptions != null)
                {
                    foreach (var pair in sourceConfigOptions.RotateOptions.Mode)
                    {
                        rotateModeMap.Add(pair);
                    }

                    foreach (var pair in sourceConfigOptions.RotateOptions.DegreeList)
                    {
                        rotateDegreeMap.Add(pair);
                    }
                }
            }

            // The valuemap attribute sets the choices a control offers.
            GetSlave("VideoEncoder_Encoding").SetAttribute("valuemap", encodingMap.Create(Devices.Count()));
            
            GetSlave("VideoSource_RotateMode").SetAttribute("valuemap", rotateModeMap.Create(Devices.Count()));
            GetSlave("VideoSource_RotateDegree").SetAttribute("valuemap", rotateDegreeMap.Create(Devices.Count()));

            BoolValueContainer cFixed = new BoolValueContainer();

            foreach (Device device in Devices)
            {
                XmlNode node = GetXmlNodeMediaProfiles(device, profileInfo);

                if (node != null)
                {
                    // Each profile's fixed attribute goes into cFixed, which decides whether
                    // RemoveProfile is enabled at the end.
                    XmlNode attrNode = node.Attributes.GetNamedItem("fixed");
                    if (attrNode != null)
                        cFixed.Value = GuardedConvert.ToBoolean(attrNode.Value);

                    XmlNode confNode = OnvifTools.GetNode(node.ChildNodes, "VideoEncoder" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);
                    if (confNode != null)
                    {
                        foreach (XmlNode nodeConf in confNode.ChildNodes)
                        {
                            if (nodeConf.LocalName == "Name")
                                GetSlave("VideoEncoder_Name").AddValue(null, nodeConf.InnerText);
                            else if (nodeConf.LocalName == "Encoding")
                                GetSlave("VideoEncoder_Encoding").AddValue(null, nodeConf.InnerText);
                            else if (nodeConf.LocalName == "Multicast")
                            {
                                // The address is read from the child named after the type, so a
                                // Type of "IPv4" reads Address/IPv4Address and "IPv6" reads
                                // Address/IPv6Address.
                                string type = OnvifTools.GetValue(nodeConf, "Address/Type");

                                GetSlave("VideoEncoder_Address").AddValue(null, OnvifTools.GetValue(nodeConf, "Address/" + type + "Address"));
                                GetSlave("VideoEncoder_Port").AddValue(null, OnvifTools.GetValue(nodeConf, "Port"));
                                GetSlave("VideoEncoder_TTL").AddValue(null, OnvifTools.GetValue(nodeConf, "TTL"));
                            }
                        }
                    }

                    XmlNode metaNode = OnvifTools.GetNode(node.ChildNodes, "Metadata" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);
                    if (metaNode != null)
                    {
                        // Events is true when an Events element exists at all, whatever it
                        // contains.
                        bool events = false;

                        foreach (XmlNode nodeMeta in metaNode.ChildNodes)
                        {
                            if (nodeMeta.LocalName == "Name")
                                GetSlave("Metadata_Name").AddValue(null, nodeMeta.InnerText);
                            else if (nodeMeta.LocalName == "PTZStatus")
                            {
                                foreach (XmlNode nodeMetaPTZ in nodeMeta.ChildNodes)
                                {
                                    if (nodeMetaPTZ.LocalName == "Status")
                                        GetSlave("Metadata_PTZStatus").AddValue(null, nodeMetaPTZ.InnerText);
                                    else if (nodeMetaPTZ.LocalName == "Position")
                                        GetSlave("Metadata_PTZStatusPosition").AddValue(null, nodeMetaPTZ.InnerText);
                                }
                            }
                            else if (nodeMeta.LocalName == "Analytics")
                                GetSlave("Metadata_Analytics").AddValue(null, nodeMeta.InnerText);
                            else if (nodeMeta.LocalName == "Events")
                                events = true;
                            else if (nodeMeta.LocalName == "Multicast")
                            {
                                string type = OnvifTools.GetValue(nodeMeta, "Address/Type");

                                GetSlave("Metadata_Address").AddValue(null, OnvifTools.GetValue(nodeMeta, "Address/" + type + "Address"));
                                GetSlave("Metadata_Port").AddValue(null, OnvifTools.GetValue(nodeMeta, "Port"));
                                GetSlave("Metadata_TTL").AddValue(null, OnvifTools.GetValue(nodeMeta, "TTL"));
                            }
                        }

                        GetSlave("Metadata_Events").AddValue(null, events ? "True" : "False");

                        // Geo, shape and compression values are read from attributes of the
                        // metadata element, not from child elements; SaveMetadataConfiguration
                        // writes them back to the same attributes.
                        foreach (XmlAttribute attr in metaNode.Attributes)
                        {
                            if (attr.Name == "GeoLocation")
                                GetSlave("Metadata_Geo").AddValue(null, attr.Value);
                            else if (attr.Name == "ShapePolygon")
                                GetSlave("Metadata_Shapes").AddValue(null, attr.Value);
                            else if (attr.Name == "CompressionType")
                                GetSlave("Metadata_Compression").AddValue(null, attr.Value);
                        }
                    }
                    // Rotation is read from the profile's "VideoSource" child under Media2 and
                    // from "VideoSourceConfiguration" under Media, as in the save path.
                    XmlNode sourceNode = OnvifTools.GetNode(node.ChildNodes, "VideoSource" + ((m_serviceVersionMedia == ServiceEn.Media) ? "Configuration" : ""), true);
                    if (sourceNode != null)
                    {
                        XmlNode nodeRoate = OnvifTools.GetNode(sourceNode.ChildNodes, "Extension/Rotate");
                        if (nodeRoate != null)
                        {
                            foreach (XmlNode node2 in nodeRoate.ChildNodes)
                            {
                                switch (node2.LocalName)
                                {
                                    case "Mode": GetSlave("VideoSource_RotateMode").AddValue(null, node2.InnerText); break;
                                    case "Degree": GetSlave("VideoSource_RotateDegree").AddValue(null, node2.InnerText); break;
                                }
                            }
                        }
                    }
                }
            }
            IDynControl ctrlRotateMode = GetSlave("VideoSource_RotateMode");
            IDynControl ctrlRotateDegree = GetSlave("VideoSource_RotateDegree");
            // The rotation degree is editable only while the mode reads "ON". If no device
            // supplied a mode, both rotation controls are hidden.
            if (ctrlRotateMode.State == ControlState.Loaded)
                ctrlRotateDegree.AlwaysDisabled = (ctrlRotateMode.ValueString != "ON");
            else
            {
                ctrlRotateMode.Visible = false;
                ctrlRotateDegree.Visible = false;
            }


            //- meta
            bool metaAvailable = false;

            // Metadata counts as present when at least one device supplied a metadata name. In
            // that case each metadata control is visible only if it got a value.
            if (GetSlave("Metadata_Name").State == ControlState.Loaded)
                metaAvailable = true;

            if (metaAvailable)
            {
                IDynControl ctrl = GetSlave("Metadata_PTZStatus");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_PTZStatusPosition");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_Analytics");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_Events");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_Geo");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_Shapes");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
                ctrl = GetSlave("Metadata_Compression");
                ctrl.Visible = ctrl.State == ControlState.Loaded;
            }

            // The parent containers of Metadata_Name and Metadata_TTL are shown or hidden together
            // with the metadata availability.
            IDynControl slave = GetSlave("Metadata_Name").ParentControl;
            if (slave != null)
                slave.Visible = metaAvailable;

            slave = GetSlave("Metadata_TTL").ParentControl;
            if (slave != null)
                slave.Visible = metaAvailable;

            // The add and remove buttons exclude each other: with metadata present only remove is
            // enabled, and without it only add.
            GetSlave("Metadata_Add").AlwaysDisabled = metaAvailable;
            GetSlave("Metadata_Remove").AlwaysDisabled = !metaAvailable;

            SetVideoProfileValuesEncodingDependent();

            // RemoveProfile is disabled when cFixed reports multiple values, when its value is
            // true, or when it holds no value because no device had the attribute. A single device
            // with fixed="true", for example, disables it.
            GetSlave("RemoveProfile").AlwaysDisabled = (cFixed.MultipleValue || cFixed.Value || cFixed.ValueCount == 0);
        }

        /// <summary>
        /// Fills the controls whose limits depend on the chosen encoding. With chngedByUser false,
        /// the cached device values are shown as they are. With it true, values outside the new
        /// ranges or missing from the new lists are replaced by the minimum or first choice, and
        /// the loaded controls are marked changed. Returns right after the reset when Encoding
        /// holds different values across devices.
        /// </summary>
        protected override void SetVideoProfileValuesEncodingDependent(bool chngedByUser = false)
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            
            if (profileInfo == null)
                return;

            ResetSlaveControls(new string[] { "VideoEncoder_Resolution", "VideoEncoder_BitrateLimit", "VideoEncoder_GovLength", "VideoEncoder_CoderProfile", "VideoEncoder_FrameRateLimit", "VideoEncoder_EncodingInterval",
                                              "VideoEncoder_FrameRateLimit2", "VideoEncoder_ConstantBitRate",
                                              "VideoEncoder_SessionTimeout", "VideoEncoder_Quality" });

            IDynControl ctrlEncoding = GetSlave("VideoEncoder_Encoding");
            if (ctrlEncoding.MultipleValue)
                return;

            IDynControl ctrlResolution = GetSlave("VideoEncoder_Resolution");
            IDynControl ctrlBitrateLimit = GetSlave("VideoEncoder_BitrateLimit");
            IDynControl ctrlGovLength = GetSlave("VideoEncoder_GovLength");
            IDynControl ctrlCoderProfile = GetSlave("VideoEncoder_CoderProfile");

            IDynControl ctrlFrameRateLimit = GetSlave("VideoEncoder_FrameRateLimit");
            IDynControl ctrlEncodingInterval = GetSlave("VideoEncoder_EncodingInterval");

            IDynControl ctrlFrameRateLimit2 = GetSlave("VideoEncoder_FrameRateLimit2");
            IDynControl ctrlConstantBitRate = GetSlave("VideoEncoder_ConstantBitRate");


            IDynControl ctrlSessionTimeout = GetSlave("VideoEncoder_SessionTimeout");
            IDynControl ctrlQuality = GetSlave("VideoEncoder_Quality");

            bool govLengthRelevant = true;
            string coderProfileXMLName = "";
            bool coderProfileRelevant = true;

            // Under Media, the coder profile element name depends on the encoding: H264Profile for
            // H264 and Mpeg4Profile for MPEG4. H265 keeps GovLength and coder profile relevant but
            // sets no element name. Any other encoding hides both GovLength and the coder profile.
            if (m_serviceVersionMedia == ServiceEn.Media)
            {
                switch (ctrlEncoding.ValueString)
                {
                    case "H265":
                        break;
                    case "H264":
                        coderProfileXMLName = "H264Profile";
                        break;
                    case "MPEG4":
                        coderProfileXMLName = "Mpeg4Profile";
                        break;
                    default:
                        govLengthRelevant = false;
                        coderProfileRelevant = false;

                        SetSlaveControlsVisible(new string[] { "VideoEncoder_GovLength" }, false, true);
                        break;
                }
            }

            SetSlaveControlsVisible(new string[] { "VideoEncoder_CoderProfile" }, coderProfileRelevant, true);


            // These containers gather limits from every device whose options list the encoding. A
            // min or max is applied to a control only when its container does not report multiple
            // values.
            ValueMapCreator resolutionMap = new ValueMapCreator();

            Int32ValueContainer cRQMin = new Int32ValueContainer();
            Int32ValueContainer cRQMax = new Int32ValueContainer();
            Int32ValueContainer cBLMin = new Int32ValueContainer();
            Int32ValueContainer cBLMax = new Int32ValueContainer();

            BoolValueContainer cCBSupport = new BoolValueContainer();

            FloatValueContainer cQualityValue1 = new FloatValueContainer(), cQualityValue2 = new FloatValueContainer();

            Int32ValueContainer cGLMin = new Int32ValueContainer();
            Int32ValueContainer cGLMax = new Int32ValueContainer();

            Int32ValueContainer cEIMin = new Int32ValueContainer();
            Int32ValueContainer cEIMax = new Int32ValueContainer();

            ValueMapCreator coderProfileMap = new ValueMapCreator();

            ValueMapCreator frameRateLimitMap = new ValueMapCreator();

            foreach (Device device in Devices)
            {
                VideoEncoderConfigurationOptions configOptions = GetVideoEncoderConfigurationOptions(device, profileInfo);
                if (configOptions != null)
                {
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        // Under Media, the quality range comes from the options as a whole, while
                        // the other ranges and lists come from the item for the chosen encoding. A
                        // device whose options lack that encoding adds nothing.
                        if (configOptions.V1.Encoding.TryGetValue(ctrlEncoding.ValueString, out VideoEncodingItem encItem))
                        {
                            cQualityValue1.Value = configOptions.V1.QualityRange.Value1;
                            cQualityValue2.Value = configOptions.V1.QualityRange.Value2;

                            foreach (string resolution in encItem.Resolution)
                            {
                                resolutionMap.Add(resolution);
                            }

                            cBLMin.Value = encItem.BitrateRange.Value1;
                            cBLMax.Value = encItem.BitrateRange.Value2;

                            cGLMin.Value = encItem.GovLengthRange.Value1;
                            cGLMax.Value = encItem.GovLengthRange.Value2;

                            foreach (string coderProfile in encItem.CoderProfilesSupported)
                            {
                                coderProfileMap.Add(coderProfile);
                            }

                            cRQMin.Value = encItem.FrameRateRange.Value1;
                            cRQMax.Value = encItem.FrameRateRange.Value2;

                            cEIMin.Value = encItem.EncodingIntervalRange.Value1;
                            cEIMax.Value = encItem.EncodingIntervalRange.Value2;
                        }
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        // Under Media2, every value comes from the item for the chosen encoding,
                        // quality included. Frame rates arrive as a list of choices rather than a
                        // range.
                        if (configOptions.V2.Encoding.TryGetValue(ctrlEncoding.ValueString, out VideoEncodingItemV2 encItem))
                        {
                            foreach (string resolution in encItem.Resolution)
                            {
                                resolutionMap.Add(resolution);
                            }

                            cBLMin.Value = encItem.BitrateRange.Value1;
                            cBLMax.Value = encItem.BitrateRange.Value2;

                            cGLMin.Value = encItem.GovLengthRange.Value1;
                            cGLMax.Value = encItem.GovLengthRange.Value2;

                            foreach (string coderProfile in encItem.ProfilesSupported)
                            {
                                coderProfileMap.Add(coderProfile);
                            }

                            cQualityValue1.Value = encItem.QualityRange.Value1;
                            cQualityValue2.Value = encItem.QualityRange.Value2;

                            foreach (string frameRate in encItem.FrameRatesSupported)
                            {
                                frameRateLimitMap.Add(frameRate.ToString());
                            }

                            cCBSupport.Value = encItem.ConstantBitRateSupported;
                        }
                    }
                }
            }

            ctrlResolution.SetAttribute("valuemap", resolutionMap.Create(Devices.Count()));

            if (!cBLMin.MultipleValue)
                ctrlBitrateLimit.SetAttribute("minval", cBLMin.Value.ToString());

            if (!cBLMax.MultipleValue)
                ctrlBitrateLimit.SetAttribute("maxval", cBLMax.Value.ToString());

            if (!cGLMin.MultipleValue)
                ctrlGovLength.SetAttribute("minval", cGLMin.Value.ToString());

            if (!cGLMax.MultipleValue)
                ctrlGovLength.SetAttribute("maxval", cGLMax.Value.ToString());


            if (coderProfileRelevant)
            {
                ctrlCoderProfile.SetAttribute("valuemap", coderProfileMap.Create(Devices.Count()));

                // The coder profile control is shown only when the combined map yields at least
                // one item for the current device count.
                SetSlaveControlsVisible(new string[] { "VideoEncoder_CoderProfile" }, coderProfileMap.GetItemsCount(Devices.Count()) > 0, true);
            }

            if (!cQualityValue1.MultipleValue)
                ctrlQuality.SetAttribute("minval", cQualityValue1.Value.ToString());

            if (!cQualityValue2.MultipleValue)
                ctrlQuality.SetAttribute("maxval", cQualityValue2.Value.ToString());


            if (m_serviceVersionMedia == ServiceEn.Media)
            {
                if (!cRQMin.MultipleValue)
                    ctrlFrameRateLimit.SetAttribute("minval", cRQMin.Value.ToString());

                if (!cRQMax.MultipleValue)
                    ctrlFrameRateLimit.SetAttribute("maxval", cRQMax.Value.ToString());


                if (!cEIMin.MultipleValue)
                    ctrlEncodingInterval.SetAttribute("minval", cEIMin.Value.ToString());

                if (!cEIMax.MultipleValue)
                    ctrlEncodingInterval.SetAttribute("maxval", cEIMax.Value.ToString());
            }
            else if (m_serviceVersionMedia == ServiceEn.Media2)
            {
                ctrlFrameRateLimit2.SetAttribute("valuemap", frameRateLimitMap.Create(Devices.Count()));

                // ConstantBitRate is shown under Media2 only when cCBSupport does not report
                // multiple values and its value is true.
                SetSlaveControlsVisible(new string[] { "VideoEncoder_ConstantBitRate"}, !cCBSupport.MultipleValue && cCBSupport.Value, true);
            }




            bool coderProfileFound = false;
            bool govLengthFound = false;

            foreach (Device device in Devices)
            {
                XmlNode encoderNode = GetXmlNodeMediaProfilesVideoEncoderConfiguration(device, profileInfo);
                if (encoderNode != null)
                {
                    foreach (XmlNode node in encoderNode.ChildNodes)
                    {
                        switch (node.LocalName)
                        {
                            case "Resolution":
                                {
                                    // The resolution is rebuilt as width, "x", height, so 1280 and
                                    // 720 give "1280x720", the same form the save path splits.
                                    string resolution = OnvifTools.GetValue(node, "Width") + "x" + OnvifTools.GetValue(node, "Height");

                                    // After a user change, a device resolution that is not among
                                    // the new choices is replaced by the first choice.
                                    if (resolutionMap.KeyExists(resolution) || !chngedByUser)
                                        ctrlResolution.AddValue(null, resolution);
                                    else
                                        ctrlResolution.AddValue(null, resolutionMap.GetFirstKey());
                                }
                                break;
                            case "RateControl":
                                {
                                    // Out-of-range values fall back to the minimum only after a
                                    // user change. With limits 64 to 8192 and a cached 10000, a
                                    // user change shows 64, while plain loading shows 10000.
                                    int val = GuardedConvert.ToInt32(OnvifTools.GetValue(node, "BitrateLimit"));
                                    if ((val < cBLMin.Value || val > cBLMax.Value) && chngedByUser)
                                        ctrlBitrateLimit.AddValue(null, cBLMin.Value.ToString());
                                    else
                                        ctrlBitrateLimit.AddValue(null, val.ToString());


                                    switch (m_serviceVersionMedia)
                                    {
                                        case ServiceEn.Media:
                                            {
                                                int valFRL = GuardedConvert.ToInt32(OnvifTools.GetValue(node, "FrameRateLimit"));
                                                if ((valFRL < cRQMin.Value || valFRL > cRQMax.Value) && chngedByUser)
                                                    ctrlFrameRateLimit.AddValue(null, cRQMin.Value.ToString());
                                                else
                                                    ctrlFrameRateLimit.AddValue(null, valFRL.ToString());

                                                int valEI = GuardedConvert.ToInt32(OnvifTools.GetValue(node, "EncodingInterval"));
                                                if ((valEI < cEIMin.Value || valEI > cEIMax.Value) && chngedByUser)
                                                    ctrlEncodingInterval.AddValue(null, cEIMin.Value.ToString());
                                                else
                                                    ctrlEncodingInterval.AddValue(null, valEI.ToString());
                                            }
                                            break;
                                        case ServiceEn.Media2:
                                            {
                                                string frameRateLimit = OnvifTools.GetValue(node, "FrameRateLimit");
                                                if (frameRateLimitMap.KeyExists(frameRateLimit) || !chngedByUser)
                                                    ctrlFrameRateLimit2.AddValue(null, frameRateLimit);
                                                else
                                                    ctrlFrameRateLimit2.AddValue(null, frameRateLimitMap.GetFirstKey());

                                                XmlAttribute attr = node.Attributes.GetNamedItem("ConstantBitRate") as XmlAttribute;
                                                if (attr != null)
                                                    ctrlConstantBitRate.AddValue(null, attr.Value);
                                            }
                                            break;
                                    }
                                }
                                break;
                            // Elements named "H264" or "MPEG4" feed GovLength here; a device
                            // that reports both gives only the one of the shown encoding. For
                            // H265 under Media, the GovLength value comes from the fallback below
                            // instead.
                            case "MPEG4":
                            case "H264":
                                {
                                    // A codec element that is not the selected encoding is still
                                    // used when no element for the selected encoding exists on
                                    // that device.
                                    if (node.LocalName != ctrlEncoding.ValueString && OnvifTools.GetNode(encoderNode.ChildNodes, ctrlEncoding.ValueString, false) != null)
                                        break;
                                    int val = GuardedConvert.ToInt32(OnvifTools.GetValue(node, "GovLength"));
                                    if ((val < cGLMin.Value || val > cGLMax.Value) && chngedByUser)
                                        ctrlGovLength.AddValue(null, cGLMin.Value.ToString());
                                    else
                                        ctrlGovLength.AddValue(null, val);

                                    govLengthFound = true;
                                }
                                break;
                            case "SessionTimeout":
                                ctrlSessionTimeout.AddValue(null, node.InnerText);
                                break;
                            case "Quality":
                                {
                                    // Quality is compared as a decimal against the float range.
                                    // With a range of 1 to 10, a cached 12.5 becomes "1" after a
                                    // user change.
                                    decimal val = GuardedConvert.ToDecimal(node.InnerText);
                                    if ((val < (decimal)cQualityValue1.Value || val > (decimal)cQualityValue2.Value) && chngedByUser)
                                        ctrlQuality.AddValue(null, cQualityValue1.Value.ToString());
                                    else
                                        ctrlQuality.AddValue(null, val.ToString());
                                }
                                break;
                        }

                        // The coder profile is read from the child whose name equals the selected
                        // encoding, using the element name chosen above, such as H264/H264Profile.
                        if (node.LocalName == ctrlEncoding.ValueString)
                        {
                            string val = OnvifTools.GetValue(node, coderProfileXMLName);
                            if (coderProfileMap.KeyExists(val) || !chngedByUser)
                                ctrlCoderProfile.AddValue(null, val);
                            else
                                ctrlCoderProfile.AddValue(null, coderProfileMap.GetFirstKey());

                            coderProfileFound = true;
                        }
                    }

                    // Under Media2, GovLength and Profile are attributes of the encoder element.
                    // They are checked against the same ranges and lists as the child elements
                    // under Media, and they count as found.
                    if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        XmlAttribute attr = encoderNode.Attributes.GetNamedItem("GovLength") as XmlAttribute;
                        if (attr != null)
                        {
                            int val = GuardedConvert.ToInt32(attr.Value);
                            if ((val < cGLMin.Value || val > cGLMax.Value) && chngedByUser)
                                ctrlGovLength.AddValue(null, cGLMin.Value.ToString());
                            else
                                ctrlGovLength.AddValue(null, val);

                            govLengthFound = true;
                        }

                        attr = encoderNode.Attributes.GetNamedItem("Profile") as XmlAttribute;
                        if (attr != null)
                        {
                            string val = attr.Value;
                            if (coderProfileMap.KeyExists(val) || !chngedByUser)
                                ctrlCoderProfile.AddValue(null, val);
                            else
                                ctrlCoderProfile.AddValue(null, coderProfileMap.GetFirstKey());

                            coderProfileFound = true;
                        }
                    }
                }
            }

            // GovLength is shown only when cGLMax's value is above zero.
            SetSlaveControlsVisible(new string[] { "VideoEncoder_GovLength" }, cGLMax.Value > 0, true);

            // When no device supplied a GovLength or a coder profile, the minimum and the first
            // choice are used, so the controls are not left empty.
            if (govLengthRelevant && !govLengthFound)
                ctrlGovLength.AddValue(null, cGLMin.Value.ToString());

            if (coderProfileRelevant && !coderProfileFound)
                ctrlCoderProfile.ValueString = coderProfileMap.GetFirstKey();

            // After a user change of encoding, every loaded dependent control is flagged as
            // changed. SaveEncoderConfiguration then sees a change and sends the adjusted values,
            // even if nothing else was touched.
            if (chngedByUser)
            {
                if (ctrlResolution.State == ControlState.Loaded)
                    ctrlResolution.IsValueChanged = true;

                if (ctrlFrameRateLimit.State == ControlState.Loaded)
                    ctrlFrameRateLimit.IsValueChanged = true;

                if (ctrlEncodingInterval.State == ControlState.Loaded)
                    ctrlEncodingInterval.IsValueChanged = true;

                if (ctrlBitrateLimit.State == ControlState.Loaded)
                    ctrlBitrateLimit.IsValueChanged = true;

                if (ctrlFrameRateLimit2.State == ControlState.Loaded)
                    ctrlFrameRateLimit2.IsValueChanged = true;

                if (ctrlConstantBitRate.State == ControlState.Loaded)
                    ctrlConstantBitRate.IsValueChanged = true;

                if (ctrlGovLength.State == ControlState.Loaded)
                    ctrlGovLength.IsValueChanged = true;

                if (ctrlSessionTimeout.State == ControlState.Loaded)
                    ctrlSessionTimeout.IsValueChanged = true;

                if (ctrlQuality.State == ControlState.Loaded)
                    ctrlQuality.IsValueChanged = true;

                if (ctrlCoderProfile.State == ControlState.Loaded)
                    ctrlCoderProfile.IsValueChanged = true;
            }
        }

        /// <summary>
        /// Decides whether options must be fetched before the profile can be shown. Each device of
        /// the selected profile whose cached encoder options lack the profile token is listed with
        /// that token. If any device is listed, the stage is set, encoder and source option
        /// requests go to those devices only, and the method returns without filling the view.
        /// Otherwise the view is filled at once.
        /// </summary>
        protected override void CheckSetProfileValues()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            // The list is rebuilt on every call, so tokens from an earlier profile are not loaded
            // again.
            m_videoEncoderConfigurationOptionsTokenToLoad.Clear();

            bool fixedFound = false;

            foreach (var pair in profileInfo.TokenByDevice)
            {
                Dictionary<string, VideoEncoderConfigurationOptions> tokenDict = m_videoEncoderConfigurationOptionsCollection.GetDict(pair.Key);
                if (tokenDict == null)
                {
                    if (!m_videoEncoderConfigurationOptionsTokenToLoad.ContainsKey(pair.Key))
                        m_videoEncoderConfigurationOptionsTokenToLoad.Add(pair.Key, pair.Value);
                }
                else if (!tokenDict.ContainsKey(pair.Value))
                {
                    if (!m_videoEncoderConfigurationOptionsTokenToLoad.ContainsKey(pair.Key))
                        m_videoEncoderConfigurationOptionsTokenToLoad.Add(pair.Key, pair.Value);
                }

                // Any device with a fixed profile disables RemoveProfile while options load.
                // SetVideoProfileValues sets the button again afterwards if the profile has an
                // encoder configuration.
                if (profileInfo.FixedByDevice.TryGetValue(pair.Key, out bool fixVal))
                {
                    if (fixVal)
                        fixedFound = true;
                }
            }

            if (m_videoEncoderConfigurationOptionsTokenToLoad.Count > 0)
            {
                m_valuesReceivedStageEn = ValuesReceivedStageEn.VideoEncoderConfigurationOptions;

                Dictionary<IDevice, List<DeviceValueRequest>> reqDict = new Dictionary<IDevice, List<DeviceValueRequest>>();

                foreach (var pair in m_videoEncoderConfigurationOptionsTokenToLoad)
                {
                    List<DeviceValueRequest> lReq = new List<DeviceValueRequest>();
                    lReq.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media) ? "onvif:/Media/GetVideoEncoderConfigurationOptions" : "onvif:/Media2/GetVideoEncoderConfigurationOptions", new OnvifOperationAttachment("ProfileToken", pair.Value)));
                    lReq.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media) ? "onvif:/Media/GetVideoSourceConfigurationOptions" : "onvif:/Media2/GetVideoSourceConfigurationOptions", new OnvifOperationAttachment("ProfileToken", pair.Value)));

                    reqDict.Add(pair.Key, lReq);
                }

                m_onvifBaseControl.LoadValues(reqDict);

                GetSlave("RemoveProfile").AlwaysDisabled = fixedFound;
                return;
            }
            
            SetVideoProfileValues();
        }

        /// <summary>
        /// Opens the create-profile dialog modally with the names of all known profiles.
        /// m_createProfileRunning is true only while the dialog is open. The dialog's load events
        /// are routed to the base control for that time and detached before the dialog is disposed.
        /// The reload timer is then started.
        /// </summary>
        protected override void AddProfile()
        {
            HashSet<string> names = new HashSet<string>();
            foreach (var info in m_profileInfo)
            {
                names.Add(info.Name);
            }

            m_createProfileRunning = true;

            m_createProfileDialog = new Controls.DynLayout.SpecialControls.Onvif.Controls.MediaProfiles.CreateProfileDialog(Devices, names, m_serviceVersionMedia);
            m_createProfileDialog.loadValues += m_onvifBaseControl.LoadValues;
            m_createProfileDialog.loadValuesByPathList += m_onvifBaseControl.LoadValues;
            m_createProfileDialog.ShowDialog();
            m_createProfileRunning = false;

            m_createProfileDialog.loadValues -= m_onvifBaseControl.LoadValues;
            m_createProfileDialog.loadValuesByPathList -= m_onvifBaseControl.LoadValues;
            m_createProfileDialog.Dispose();
            m_createProfileDialog = null;

            m_reloadTimer.Start();
        }

        /// <summary>
        /// Asks for confirmation, then sends one DeleteProfile to each device that has a token for
        /// the selected profile. Media passes the token as ProfileToken and Media2 passes it as
        /// Token.
        /// </summary>
        protected override void RemoveProfile()
        {
            DialogResult result = TopMostMessageBox.Show(tr("Do you want to remove the selected profile?"), tr("Remove Profile"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, null);
            if (result != System.Windows.Forms.DialogResult.Yes)
                return;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            Dictionary<IDevice, List<DeviceValueRequest>> reqDict = new Dictionary<IDevice, List<DeviceValueRequest>>();

            foreach (Device device in Devices)
            {
                if (profileInfo.TokenByDevice.TryGetValue(device, out string token))
                {
                    List<DeviceValueRequest> lReq = new List<DeviceValueRequest>();
                    switch (m_serviceVersionMedia)
                    {
                        case ServiceEn.Media:
                            lReq.Add(new DeviceValueRequest("onvif:/Media/DeleteProfile", new OnvifOperationAttachment("ProfileToken", token)));
                            break;
                        case ServiceEn.Media2:
                            lReq.Add(new DeviceValueRequest("onvif:/Media2/DeleteProfile", new OnvifOperationAttachment("Token", token)));
                            break;
                    }

                    reqDict.Add(device, lReq);
                }
            }

            m_onvifBaseControl.LoadValues(reqDict);
        }

        /// <summary>
        /// Asks every device for its metadata configurations and then opens the add-metadata dialog
        /// with an empty list. The stored configurations are cleared first, so each opening starts
        /// a new round. ShowDialog blocks while ResponseGetMetadataConfigurations fills the list as
        /// replies arrive.
        /// </summary>
        protected override void AddMetadata()
        {
            m_addMetadataDialog = new ComboBoxDialog(new List<string>(), tr("Add metadata configuration"), tr("Name"));
            // The selection is handled in the FormClosing handler, which also disposes the dialog.
            m_addMetadataDialog.FormClosing += OnAddMetadataDialog_FormClosing;
            m_metadataConfigurations.Clear();

            Dictionary<IDevice, List<DeviceValueRequest>> reqDict = new Dictionary<IDevice, List<DeviceValueRequest>>();

            foreach (IDevice device in Devices)
            {
                List<DeviceValueRequest> lReq = new List<DeviceValueRequest>();
                lReq.Add(new DeviceValueRequest((m_serviceVersionMedia == ServiceEn.Media2) ? "onvif:/Media2/GetMetadataConfigurations" : "onvif:/Media/GetMetadataConfigurations"));

                reqDict.Add(device, lReq);
            }

            m_onvifBaseControl.LoadValues(reqDict);
            m_addMetadataDialog.ShowDialog();
        }

        /// <summary>
        /// On OK with a selection, each device that has a token for the profile gets a request
        /// adding its first metadata configuration with the chosen name. Media sends
        /// AddMetadataConfiguration with the token as ConfigurationToken. Media2 sends
        /// AddConfiguration with a Configuration body of Type Metadata and the token. Devices with
        /// no match get no request. The dialog is disposed and cleared in every case.
        /// </summary>
        private void OnAddMetadataDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_addMetadataDialog.DialogResult == DialogResult.OK && m_addMetadataDialog.SelectedItem != null)
            {
                ProfileInfo profileInfo = SelectedProfileInfo;
                if (profileInfo != null)
                {
                    string sPrefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);
                    Dictionary<IDevice, List<DeviceValueRequest>> reqDict = new Dictionary<IDevice, List<DeviceValueRequest>>();

                    string selectedName = m_addMetadataDialog.SelectedItem.ToString();
                    if (!string.IsNullOrEmpty(selectedName))
                    {
                        foreach (Device device in Devices)
                        {
                            if (profileInfo.TokenByDevice.TryGetValue(device, out string token))
                            {
                                List<DeviceValueRequest> lReq = new List<DeviceValueRequest>();
                                
                                if (m_metadataConfigurations.TryGetValue(device, out List<MetadataConfiguration> metaList))
                                {
                                    foreach (MetadataConfiguration conf in metaList)
                                    {
                                        if (conf.Name == selectedName)
                                        {
                                            OnvifOperationAttachment att = new OnvifOperationAttachment();
                                            att.Add("ProfileToken", token);
                                            if (m_serviceVersionMedia == ServiceEn.Media)
                                            {
                                                att.Add("ConfigurationToken", conf.Token);
                                                lReq.Add(new DeviceValueRequest("onvif:/Media/AddMetadataConfiguration", att, m_onvifBaseControl.IDynControl.GetValueOptions("Type=Metadata")));
                                            }
                                            else if (m_serviceVersionMedia == ServiceEn.Media2)
                                            {
                                                att.Add("Configuration", OnvifTools.CreateStringXMLNode(sPrefix, "Type", "Metadata") + OnvifTools.CreateStringXMLNode(sPrefix, "Token", conf.Token));
                                                lReq.Add(new DeviceValueRequest("onvif:/Media2/AddConfiguration", att, m_onvifBaseControl.IDynControl.GetValueOptions("Type=Metadata")));
                                            }

                                            if (lReq.Count > 0)
                                            {
                                                reqDict.Add(device, lReq);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (reqDict.Count > 0)
                    {
                        m_onvifBaseControl.LoadValues(reqDict);
                    }
                }
            }
            m_addMetadataDialog.Dispose();
            m_addMetadataDialog = null;
        }

        protected override void ResponseGetMetadataConfigurations(string id, ValueOptions vo)
        {
            if (m_addMetadataDialog == null)
                return;

            List<MetadataConfiguration> metaList = null;
            MetadataConfiguration conf = null;

            if (!vo.Error)
            {
                // The configurations are read from the device's cached GetMetadataConfigurations
                // node. Each Configurations child becomes an entry, with the token from its
                // attribute and the name from its first Name child.
                XmlNode metadataConfigurationsNode = vo.Device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetMetadataConfigurations");
                if (metadataConfigurationsNode != null)
                {
                    foreach (XmlNode node in metadataConfigurationsNode.ChildNodes)
                    {
                        if (node.LocalName == "Configurations")
                        {
                            conf = new MetadataConfiguration();
                            if (metaList == null)
                                metaList = new List<MetadataConfiguration>();

                            metaList.Add(conf);
                            XmlNode attrNode = node.Attributes.GetNamedItem("token");
                            if (attrNode != null)
                                conf.Token = attrNode.Value;

                            foreach (XmlNode configNode in node.ChildNodes)
                            {
                                if (configNode.LocalName == "Name")
                                {
                                    conf.Name = configNode.InnerText;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The first answer per device is kept and repeats are ignored. The dictionary is
            // cleared by AddMetadata each time the dialog opens.
            if (!m_metadataConfigurations.ContainsKey(vo.Device))
                m_metadataConfigurations.Add(vo.Device, metaList);

            // The list is built only once every device has answered. A name is offered only when
            // its tally in metaMap.Items equals the device count: with three devices, a name
            // tallied three times is offered and one tallied twice is not. The key text before the
            // first "=" is taken as the name.
            if (m_metadataConfigurations.Count == Devices.Count())
            {
                ValueMapCreator metaMap = new ValueMapCreator();

                foreach (var pair in m_metadataConfigurations)
                {
                    if (pair.Value != null)
                    {
                        foreach (MetadataConfiguration config in pair.Value)
                        {
                            metaMap.Add(config.Name);
                        }
                    }
                }

                List<string> selNames = new List<string>();
                foreach (var pair in metaMap.Items)
                {
                    if (pair.Value == Devices.Count())
                    {
                        selNames.Add(pair.Key.Substring(0, pair.Key.IndexOf("=")));
                    }
                }

                // If no name is common to all devices, the dialog is closed and a warning is
                // shown.
                if (selNames.Count > 0)
                {
                    m_addMetadataDialog.Items = selNames;
                }
                else
                {
                    m_addMetadataDialog.Close();
                    DialogResult dr = TopMostMessageBox.Show(tr("Error load metadata configurations"), tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning, null);
                }

            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the metadata configuration from the selected profile
        /// on each device that has both a profile token and a metadata token. Media needs only the
        /// profile token. Media2 sends RemoveConfiguration with a Configuration body of Type
        /// Metadata and the metadata token.
        /// </summary>
        protected override void RemoveMetadata()
        {
            DialogResult result = TopMostMessageBox.Show(tr("Do you want to remove metadata configuration from selected profile?"), tr("Remove Metadata"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, null);
            if (result != System.Windows.Forms.DialogResult.Yes)
                return;

            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            string sPrefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);
            Dictionary<IDevice, List<DeviceValueRequest>> reqDict = new Dictionary<IDevice, List<DeviceValueRequest>>();

            foreach (Device device in Devices)
            {
                if (profileInfo.TokenByDevice.TryGetValue(device, out string token) && profileInfo.MetadataTokenByDevice.TryGetValue(device, out string token2))
                {
                    List<DeviceValueRequest> lReq = new List<DeviceValueRequest>();
                    DeviceValueRequest req = null;
                    switch (m_serviceVersionMedia)
                    {
                        case ServiceEn.Media:
                            req = new DeviceValueRequest("onvif:/Media/RemoveMetadataConfiguration", new OnvifOperationAttachment("ProfileToken", token));
                            req.ValueOptions = m_onvifBaseControl.IDynControl.GetValueOptions("Type=Metadata");
                            lReq.Add(req);
                            break;
                        case ServiceEn.Media2:
                            OnvifOperationAttachment att = new OnvifOperationAttachment();
                            att.Add("ProfileToken", token);
                            att.Add("Configuration", OnvifTools.CreateStringXMLNode(sPrefix, "Type", "Metadata") + OnvifTools.CreateStringXMLNode(sPrefix, "Token", token2));
                            req = new DeviceValueRequest("onvif:/Media2/RemoveConfiguration", att, m_onvifBaseControl.IDynControl.GetValueOptions("Type=Metadata"));
                            lReq.Add(req);
                            break;
                    }

                    reqDict.Add(device, lReq);
                }
            }

            m_onvifBaseControl.LoadValues(reqDict);
        }

        #endregion
    }
}
