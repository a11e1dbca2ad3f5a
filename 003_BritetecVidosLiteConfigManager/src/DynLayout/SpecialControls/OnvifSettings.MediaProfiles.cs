/*
 * Runs the ONVIF media-profile settings page for one or more selected devices, in a video or an
 * audio mode taken from the parent control. LoadValues requests GetProfiles, and OnValuesReceived
 * parses the reply into ProfileInfo records and a profile tree. Selecting a profile fetches the
 * compatible source and encoder configurations, which nested collection classes cache per device
 * and profile token. Saving a changed source or encoder goes through ProfileConfigurationSaveTask:
 * remove requests go first, then add requests, and the task advances as SetValue and ValueWritten
 * report responses; otherwise virtual Save hooks collect the detail requests.
 * m_valuesReceivedStageEn tells the shared OnValuesReceived which request a reply answers, and a
 * two-second timer later resets every cache and reloads.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Controls.MediaProfiles;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifSettingsMediaProfiles : OnvifSettings
    {
        #region Class variables

        /// <summary>
        /// Set while a profile-creation dialog runs. SetValue, ValueWritten and RWError then
        /// forward each response to m_createProfileDialog. While it is set, ValueWritten does not
        /// start the reload timer after a DeleteProfile confirmation.
        /// </summary>
        protected bool m_createProfileRunning = false;
        /// <summary>
        /// Receives every read, write and error response through ValueResponse, but only while
        /// m_createProfileRunning is also set.
        /// </summary>
        protected CreateProfileDialog m_createProfileDialog = null;
        /// <summary>
        /// Fires two seconds after a save, a metadata change or a profile deletion, and its handler
        /// resets and reloads everything. The handler stops the timer before reloading, so each
        /// Start yields one reload.
        /// </summary>
        protected Timer m_reloadTimer = null;
        /// <summary>
        /// Smallest non-negative profile limit over the selected devices, computed in LoadValues.
        /// SetReceivedValues compares it with the tree's node count to decide whether AddProfile
        /// stays enabled.
        /// </summary>
        protected int m_maximumNumberOfProfiles;

        #region Control IDs

        /// <summary>
        /// Values of m_onvifBaseControl.Mode. They also key the source and encoder maps, and they
        /// pick the Video or Audio part of ONVIF operation names in the collection classes.
        /// </summary>
        public class ControlMode
        {
            public const string VideoEncoder = "VideoEncoder";
            public const string AudioEncoder = "AudioEncoder";
        }

        /// <summary>
        /// Target IDs of the slave controls. OnValueChanged compares these with the target that
        /// ControlManagerTools.GetTarget returns for a control's ID, and GetSlave looks controls up
        /// by them.
        /// </summary>
        public class CIDs
        {
            public const string Profiles = "Profiles";
            public const string AddProfile = "AddProfile";
            public const string RemoveProfile = "RemoveProfile";
            public const string ProfileName = "ProfileName";

            public const string VideoEncoder = "VideoEncoder";
            public const string VideoEncoder_Name = "VideoEncoder_Name";
            public const string VideoEncoder_Encoding = "VideoEncoder_Encoding";
            public const string VideoEncoder_Resolution = "VideoEncoder_Resolution";
            public const string VideoEncoder_SessionTimeout = "VideoEncoder_SessionTimeout";
            public const string VideoEncoder_Quality = "VideoEncoder_Quality";
            public const string VideoEncoder_FrameRateLimit = "VideoEncoder_FrameRateLimit";
            public const string VideoEncoder_FrameRateLimit2 = "VideoEncoder_FrameRateLimit2";
            public const string VideoEncoder_BitrateLimit = "VideoEncoder_BitrateLimit";
            public const string VideoEncoder_ConstantBitRate = "VideoEncoder_ConstantBitRate";
            public const string VideoEncoder_EncodingInterval = "VideoEncoder_EncodingInterval";
            public const string VideoEncoder_GovLength = "VideoEncoder_GovLength";
            public const string VideoEncoder_CoderProfile = "VideoEncoder_CoderProfile";
            public const string VideoSource = "VideoSource";
            public const string VideoSource_Name = "VideoSource_Name";
            public const string VideoSource_RotateMode = "VideoSource_RotateMode";
            public const string VideoSource_RotateDegree = "VideoSource_RotateDegree";
            public const string VideoEncoder_Address = "VideoEncoder_Address";
            public const string VideoEncoder_Port = "VideoEncoder_Port";
            public const string VideoEncoder_TTL = "VideoEncoder_TTL";

            public const string AudioEncoder = "AudioEncoder";
            public const string AudioEncoder_Name = "AudioEncoder_Name";
            public const string AudioEncoder_Encoding = "AudioEncoder_Encoding";
            public const string AudioEncoder_Bitrate = "AudioEncoder_Bitrate";
            public const string AudioEncoder_SampleRate = "AudioEncoder_SampleRate";
            public const string AudioEncoder_SessionTimeout = "AudioEncoder_SessionTimeout";
            public const string AudioSource = "AudioSource";
            public const string AudioSource_Name = "AudioSource_Name";
            public const string AudioEncoder_Address = "AudioEncoder_Address";
            public const string AudioEncoder_Port = "AudioEncoder_Port";
            public const string AudioEncoder_TTL = "AudioEncoder_TTL";

            public const string Metadata_Name = "Metadata_Name";
            public const string Metadata_PTZStatus = "Metadata_PTZStatus";
            public const string Metadata_PTZStatusPosition = "Metadata_PTZStatusPosition";
            public const string Metadata_Analytics = "Metadata_Analytics";
            public const string Metadata_Events = "Metadata_Events";
            public const string Metadata_Geo = "Metadata_Geo";
            public const string Metadata_Shapes = "Metadata_Shapes";
            public const string Metadata_Compression = "Metadata_Compression";
            public const string Metadata_Address = "Metadata_Address";
            public const string Metadata_Port = "Metadata_Port";
            public const string Metadata_TTL = "Metadata_TTL";
            public const string Metadata_Add = "Metadata_Add";
            public const string Metadata_Remove = "Metadata_Remove";

            /// <summary>
            /// Detail controls of a video profile, including the metadata controls. They are
            /// enabled or disabled as one group. In VideoEncoder mode, editing any of them makes
            /// CheckDisableProfileConfiguration lock the profile name, source and encoder
            /// selectors.
            /// </summary>
            public static string[] VideoProfileControlIDs = new string[]
            {
                VideoEncoder_Name,
                VideoEncoder_Encoding,
                VideoEncoder_Resolution,
                VideoEncoder_SessionTimeout,
                VideoEncoder_Quality,
                VideoEncoder_FrameRateLimit,
                VideoEncoder_FrameRateLimit2,
                VideoEncoder_BitrateLimit,
                VideoEncoder_ConstantBitRate,
                VideoEncoder_EncodingInterval,
                VideoEncoder_GovLength,
                VideoEncoder_CoderProfile,
                VideoEncoder_Address,
                VideoEncoder_Port,
                VideoEncoder_TTL,
                Metadata_Name,
                Metadata_PTZStatus,
                Metadata_PTZStatusPosition,
                Metadata_Analytics,
                Metadata_Events,
                Metadata_Geo,
                Metadata_Shapes,
                Metadata_Compression,
                Metadata_Address,
                Metadata_Port,
                Metadata_TTL,
            };
            /// <summary>
            /// Audio counterpart of VideoProfileControlIDs. In AudioEncoder mode it detects detail
            /// edits, and the group is disabled when the audio encoder selection changes.
            /// </summary>
            public static string[] AudioProfileControlIDs = new string[]
            {
                AudioEncoder_Name,
                AudioEncoder_Encoding,
                AudioEncoder_Bitrate,
                AudioEncoder_SampleRate,
                AudioEncoder_SessionTimeout,
                AudioEncoder_Address,
                AudioEncoder_Port,
                AudioEncoder_TTL
            };

            /// <summary>
            /// The four selector controls that SetProfileConfigurationValues resets before
            /// refilling their value maps for a newly selected profile.
            /// </summary>
            public static string[] ProfileConfigurationControlIDs = new string[]
            {
                VideoSource,
                VideoEncoder,
                AudioSource,
                AudioEncoder
            };
        }

        #endregion

        /// <summary>
        /// One media profile as read from GetProfiles. Its token and assigned configurations are
        /// kept per device, so an action on the selection can address each device with its own
        /// token. Every dictionary keeps the first entry seen for a device and ignores later ones.
        /// </summary>
        public class ProfileInfo
        {
            public string Name = "";
            /// <summary>
            /// Per device, the profile token sent as ProfileToken in every request about this
            /// profile. The entry count is compared with the number of selected devices before the
            /// profile is listed.
            /// </summary>
            public Dictionary<IDevice, string> TokenByDevice = new Dictionary<IDevice, string>();
            public Dictionary<IDevice, SourceConfiguration> SourceConfigurationByDevice = new Dictionary<IDevice, SourceConfiguration>();
            public Dictionary<IDevice, EncoderConfiguration> EncoderConfigurationByDevice = new Dictionary<IDevice, EncoderConfiguration>();
            /// <summary>
            /// Per device, the token of the metadata configuration assigned to the profile. Only
            /// non-empty tokens are stored.
            /// </summary>
            public Dictionary<IDevice, string> MetadataTokenByDevice = new Dictionary<IDevice, string>();
            /// <summary>
            /// Per device, the value of the fixed attribute on the profile's Name element. A device
            /// has no entry when that attribute is missing.
            /// </summary>
            public Dictionary<IDevice, bool> FixedByDevice = new Dictionary<IDevice, bool>();


            public ProfileInfo(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// Rebuilt by ParseGetProfiles on every Basic-stage response. SetListBoxProfiles turns it
        /// into tree nodes.
        /// </summary>
        protected List<ProfileInfo> m_profileInfo = new List<ProfileInfo>();

        #region Media configurations

        /// <summary>
        /// A source configuration. Token is the configuration's own ONVIF token, and SourceToken is
        /// the physical source it reads from. Name and Token together form one value-map entry of
        /// the source selector.
        /// </summary>
        public class SourceConfiguration
        {
            public string Token = "";
            public string Name = "";
            public string SourceToken = "";

            public SourceConfiguration()
            {
            }
            public SourceConfiguration(string token)
            {
                Token = token;
            }
        }

        /// <summary>
        /// An encoder configuration, known by token and name only. The name and token become one
        /// value-map entry of the encoder selector.
        /// </summary>
        public class EncoderConfiguration
        {
            public string Token = "";
            public string Name = "";

            public EncoderConfiguration(string token)
            {
                Token = token;
            }
        }

        /// <summary>
        /// Options for one encoding name under Media version 1, such as H264. SetEncodingV1 fills
        /// it, merging top-level and Extension elements of the same name.
        /// </summary>
        public class VideoEncodingItem
        {
            public List<string> Resolution = new List<string>();
            public GenericContainer2<int, int> FrameRateRange = new GenericContainer2<int, int>(0, 0);
            public GenericContainer2<int, int> EncodingIntervalRange = new GenericContainer2<int, int>(0, 0);
            public GenericContainer2<int, int> BitrateRange = new GenericContainer2<int, int>(0, 0);
            public GenericContainer2<int, int> GovLengthRange = new GenericContainer2<int, int>(0, 0);
            public List<string> CoderProfilesSupported = new List<string>();

            /// <summary>
            /// Until a BitrateRange element overwrites both ends, the bitrate range reads 1..64000
            /// instead of the 0..0 that the other ranges start with.
            /// </summary>
            public VideoEncodingItem()
            {
                BitrateRange.Value1 = 1;
                BitrateRange.Value2 = 64000;
            }
        }
        /// <summary>
        /// Media2 options for one encoding, one per Options element. List fields come from
        /// space-separated attributes, and the Encoding text doubles as the item's key in
        /// VideoEncoderConfigurationOptionsV2.
        /// </summary>
        public class VideoEncodingItemV2
        {
            public List<string> Resolution = new List<string>();
            public bool ConstantBitRateSupported;
            public List<string> FrameRatesSupported = new List<string>();
            public GenericContainer2<int, int> GovLengthRange = new GenericContainer2<int, int>(0, 0);
            public List<string> ProfilesSupported = new List<string>();

            public string Encoding = "";
            public GenericContainer2<float, float> QualityRange = new GenericContainer2<float, float>(0, 0);
            public GenericContainer2<int, int> BitrateRange = new GenericContainer2<int, int>(0, 0);
        }
        /// <summary>
        /// Holds the options in the shape the service version returns. Only V1 is created for Media
        /// and only V2 for Media2, so the other part stays null; with any other version both stay
        /// null.
        /// </summary>
        public class VideoEncoderConfigurationOptions
        {
            public VideoEncoderConfigurationOptionsV1 V1 = null;
            public VideoEncoderConfigurationOptionsV2 V2 = null;

            public VideoEncoderConfigurationOptions(ServiceEn serviceVersionMedia)
            {
                switch (serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        V1 = new VideoEncoderConfigurationOptionsV1();
                        break;
                    case ServiceEn.Media2:
                        V2 = new VideoEncoderConfigurationOptionsV2();
                        break;
                }
            }

            /// <summary>
            /// Both parts are null-checked because the constructor creates at most one of them.
            /// </summary>
            public void Clear()
            {
                if (V1 != null)
                    V1.Clear();
                if (V2 != null)
                    V2.Clear();
            }
        }

        /// <summary>
        /// Under Media one QualityRange covers every encoding. The Encoding dictionary is keyed by
        /// the element name: JPEG, MPEG4 or H264.
        /// </summary>
        public class VideoEncoderConfigurationOptionsV1
        {
            public GenericContainer2<int, int> QualityRange = new GenericContainer2<int, int>(0, 0);
            public Dictionary<string, VideoEncodingItem> Encoding = new Dictionary<string, VideoEncodingItem>();

            public void Clear()
            {
                QualityRange.Value1 = 0;
                QualityRange.Value2 = 0;
                Encoding.Clear();
            }
        }

        /// <summary>
        /// Media2 options keyed by encoding name. Each Options element of the response contributes
        /// at most one item.
        /// </summary>
        public class VideoEncoderConfigurationOptionsV2
        {
            public Dictionary<string, VideoEncodingItemV2> Encoding = new Dictionary<string, VideoEncodingItemV2>();
            
            public void Clear()
            {
                Encoding.Clear();
            }
        }


        /// <summary>
        /// RotateOptions stays null when the device's options have no Extension/Rotate node, so
        /// readers must check it before use.
        /// </summary>
        public class VideoSourceConfigurationOptions
        {
            public RotateOptions RotateOptions { get; set; }
        }
        public class RotateOptions
        {
            public bool Reboot { get; set; }
            public List<string> Mode { get; set; } = new List<string>();
            public List<string> DegreeList { get; set; } = new List<string>();
        }

        #region Class: CompatibleSourceConfigurationsCollection

        /// <summary>
        /// Caches compatible source configurations per device and, inside that, per profile token.
        /// Returning to a profile already loaded therefore needs no new request, until Reset
        /// empties the cache.
        /// </summary>
        public class CompatibleSourceConfigurationsCollection
        {
            protected Dictionary<IDevice, Dictionary<string, List<SourceConfiguration>>> m_compatibleSourceConfigurationsByDevice = new Dictionary<IDevice, Dictionary<string, List<SourceConfiguration>>>();
            public Dictionary<IDevice, Dictionary<string, List<SourceConfiguration>>> CompatibleSourceConfigurationsByDevice { get { return m_compatibleSourceConfigurationsByDevice; } }

            public void Clear()
            {
                m_compatibleSourceConfigurationsByDevice.Clear();
            }

            /// <summary>
            /// Returns null both when the device has no entry and when that profile token was never
            /// filed. An empty list means a response was filed but no configuration in it had a
            /// name.
            /// </summary>
            public List<SourceConfiguration> Get(IDevice device, string profileToken)
            {
                if (!m_compatibleSourceConfigurationsByDevice.TryGetValue(device, out Dictionary<string, List<SourceConfiguration>> scDict))
                    return null;
                if (!scDict.TryGetValue(profileToken, out List<SourceConfiguration> scList))
                    return null;
                return scList;
            }
            /// <summary>
            /// The device's whole token-to-list dictionary, or null if nothing was filed for that
            /// device. CheckSetProfileConfiguration uses it to tell which profile tokens still need
            /// loading.
            /// </summary>
            public Dictionary<string, List<SourceConfiguration>> GetDict(IDevice device)
            {
                if (!m_compatibleSourceConfigurationsByDevice.TryGetValue(device, out Dictionary<string, List<SourceConfiguration>> scDict))
                    return null;
                return scDict;
            }

            /// <summary>
            /// Parses the device's cached response of the last matching request and files it under
            /// profileToken. The operation name is built from version and mode. Media with
            /// VideoEncoder gives Media/GetCompatibleVideoSourceConfigurations; Media2 with
            /// AudioEncoder gives Media2/GetAudioSourceConfigurations.
            /// </summary>
            public void Set(IDevice device, string profileToken, string mode, ServiceEn serviceVersionMedia)
            {
                string operation = "";
                switch (serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        operation = "Media/GetCompatible";
                        break;
                    case ServiceEn.Media2:
                        operation = "Media2/Get";
                        break;
                }

                switch (mode)
                {
                    case ControlMode.VideoEncoder:
                        operation += "Video";
                        break;
                    case ControlMode.AudioEncoder:
                        operation += "Audio";
                        break;
                }

                // The cached response is accepted only when the ProfileToken parameter of the
                // request that produced it equals profileToken. Otherwise the method returns
                // before touching the cache, so a reply made for another profile is never filed
                // under this one.
                string tmpProfileToken = device.OnvifDeviceClass.GetOnvifOperationParamValue(operation + "SourceConfigurations", "ProfileToken");
                if (string.IsNullOrEmpty(tmpProfileToken) || tmpProfileToken != profileToken)
                    return;

                // Creates the per-device dictionary and the per-token list on first use.
                if (!m_compatibleSourceConfigurationsByDevice.TryGetValue(device, out Dictionary<string, List<SourceConfiguration>> scDict))
                {
                    scDict = new Dictionary<string, List<SourceConfiguration>>();
                    m_compatibleSourceConfigurationsByDevice.Add(device, scDict);
                }

                if (!scDict.TryGetValue(profileToken, out List<SourceConfiguration> scList))
                {
                    scList = new List<SourceConfiguration>();
                    scDict.Add(profileToken, scList);
                }
                else
                    scDict.Clear();

                // Reads only the Configurations children of the response. Each one becomes a
                // SourceConfiguration taking its token attribute and its Name and SourceToken
                // text; other child elements are ignored.
                XmlNode xmlNodeSourceConfigurations = device.OnvifDeviceClass.GetServiceOperationNode(operation + "SourceConfigurations", false, true);
                if (xmlNodeSourceConfigurations == null)
                {
                    return;
                }
                foreach (XmlNode childNode in xmlNodeSourceConfigurations.ChildNodes)
                {
                    if (childNode.LocalName == "Configurations")
                    {
                        SourceConfiguration sourceConfiguration = new SourceConfiguration("");
                        XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                        if (attribute != null)
                        {
                            sourceConfiguration.Token = attribute.Value;
                        }

                        foreach (XmlNode subChildNode in childNode.ChildNodes)
                        {
                            if (subChildNode.LocalName == "Name")
                            {
                                sourceConfiguration.Name = subChildNode.InnerText;
                            }
                            else if (subChildNode.LocalName == "SourceToken")
                            {
                                sourceConfiguration.SourceToken = subChildNode.InnerText;
                            }
                        }
                        // A configuration without a Name is dropped, because the name is what goes
                        // into the selector's value map next to the token.
                        if (sourceConfiguration.Name.Length > 0)
                        {
                            scList.Add(sourceConfiguration);
                        }
                    }
                }
            }
        
        }
        #endregion

        #region Class: CompatibleEncoderConfigurationsCollection

        /// <summary>
        /// Same cache layout as the source collection, holding encoder configurations. Its Set also
        /// logs malformed entries of the response.
        /// </summary>
        public class CompatibleEncoderConfigurationsCollection
        {
            protected Dictionary<IDevice, Dictionary<string, List<EncoderConfiguration>>> m_compatibleEncoderConfigurationsByDevice = new Dictionary<IDevice, Dictionary<string, List<EncoderConfiguration>>>();
            public Dictionary<IDevice, Dictionary<string, List<EncoderConfiguration>>> CompatibleSourceConfigurationsByDevice { get { return m_compatibleEncoderConfigurationsByDevice; } }

            public void Clear()
            {
                m_compatibleEncoderConfigurationsByDevice.Clear();
            }

            public List<EncoderConfiguration> Get(IDevice device, string profileToken)
            {
                if (!m_compatibleEncoderConfigurationsByDevice.TryGetValue(device, out var ecDict))
                    return null;
                List<EncoderConfiguration> ecList = null;
                if (!ecDict.TryGetValue(profileToken, out ecList))
                    return null;
                return ecList;
            }
            public Dictionary<string, List<EncoderConfiguration>> GetDict(IDevice device)
            {
                if (!m_compatibleEncoderConfigurationsByDevice.TryGetValue(device, out var ecDict))
                    return null;
                return ecDict;
            }

            /// <summary>
            /// Builds the operation name the same way as the source collection, with
            /// EncoderConfigurations as the suffix. Examples are
            /// Media/GetCompatibleVideoEncoderConfigurations and
            /// Media2/GetAudioEncoderConfigurations. The name is also kept for log messages.
            /// </summary>
            public void Set(IDevice device, string profileToken, string mode, ServiceEn serviceVersionMedia)
            {
                string operation = "";
                switch (serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        operation = "Media/GetCompatible";
                        break;
                    case ServiceEn.Media2:
                        operation = "Media2/Get";
                        break;
                }

                switch (mode)
                {
                    case ControlMode.VideoEncoder:
                        operation += "Video";
                        break;
                    case ControlMode.AudioEncoder:
                        operation += "Audio";
                        break;
                }

                string operationName = operation + "EncoderConfigurations";
                string profileTokenTmp = device.OnvifDeviceClass.GetOnvifOperationParamValue(operationName, "ProfileToken");
                if (string.IsNullOrEmpty(profileTokenTmp) || profileTokenTmp != profileToken)
                    return;

                if (!m_compatibleEncoderConfigurationsByDevice.TryGetValue(device, out var ecDict))
                {
                    ecDict = new Dictionary<string, List<EncoderConfiguration>>();
                    m_compatibleEncoderConfigurationsByDevice.Add(device, ecDict);
                }

                // An existing list for this token is emptied and then refilled, so loading the
                // same profile again replaces its entries instead of adding to them.
                if (!ecDict.TryGetValue(profileToken, out var ecList))
                {
                    ecList = new List<EncoderConfiguration>();
                    ecDict.Add(profileToken, ecList);
                }
                else
                    ecList.Clear();

                XmlNode serviceOperationNode = device.OnvifDeviceClass.GetServiceOperationNode(operationName, false, true);
                if (serviceOperationNode == null)
                {
                    return;
                }

                // Holds the tokens already accepted from this one response. It is used only to
                // detect and log a repeated token.
                HashSet<string> tokenSet = new HashSet<string>();

                foreach (XmlNode childNode in serviceOperationNode.ChildNodes)
                {
                    if (childNode.LocalName == "Configurations")
                    {
                        EncoderConfiguration encoderConfiguration = new EncoderConfiguration("");
                        XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                        if (attribute != null)
                        {
                            encoderConfiguration.Token = attribute.Value;
                        }

                        foreach (XmlNode subChildNode in childNode.ChildNodes)
                        {
                            if (subChildNode.LocalName == "Name")
                            {
                                encoderConfiguration.Name = subChildNode.InnerText;
                            }
                        }

                        // An entry with an empty token, or with a token but an empty name, is
                        // logged under the device's URL ID and skipped. A repeated token is logged
                        // but still added, so the list can hold two entries with one token.
                        if (encoderConfiguration.Token.Length == 0)
                        {
                            CmLog.Log(LoggingType.Error, device.URL.ID + "/" + operationName + ": Configurations token is empty.");
                        }
                        else if (encoderConfiguration.Name.Length == 0)
                        {
                            CmLog.Log(LoggingType.Error, device.URL.ID + "/" + operationName + ": Configurations name is empty.");
                        }
                        else
                        {
                            if (tokenSet.Contains(encoderConfiguration.Token))
                                CmLog.Log(LoggingType.Error, device.URL.ID + "/" + operationName + ": Configurations token already exists: \"" + encoderConfiguration.Token + "\"");
                            tokenSet.Add(encoderConfiguration.Token);

                            ecList.Add(encoderConfiguration);
                        }
                    }
                }
            }
        }

        #endregion

        protected CompatibleSourceConfigurationsCollection m_compatibleSourceConfigurationsCollection = new CompatibleSourceConfigurationsCollection();
        protected CompatibleEncoderConfigurationsCollection m_compatibleEncoderConfigurationsCollection = new CompatibleEncoderConfigurationsCollection();

        protected Dictionary<IDevice, string> m_compatibleSourceConfigurationsCollectionTokenToLoad = new Dictionary<IDevice, string>();
        protected Dictionary<IDevice, string> m_compatibleEncoderConfigurationsCollectionTokenToLoad = new Dictionary<IDevice, string>();


        #region Class: VideoEncoderConfigurationOptionsCollection

        /// <summary>
        /// Caches parsed video encoder options per device and per token given to Set. That token is
        /// compared with the ProfileToken parameter of the request that produced the cached
        /// response.
        /// </summary>
        public class VideoEncoderConfigurationOptionsCollection
        {
            Dictionary<IDevice, Dictionary<string, VideoEncoderConfigurationOptions>> m_videoEncoderConfigurationOptionsByDevice = new Dictionary<IDevice, Dictionary<string, VideoEncoderConfigurationOptions>>();
            public Dictionary<IDevice, Dictionary<string, VideoEncoderConfigurationOptions>> VideoEncoderConfigurationOptionsByDevice { get { return m_videoEncoderConfigurationOptionsByDevice; } }

            public void Clear()
            {
                m_videoEncoderConfigurationOptionsByDevice.Clear();
            }

            public VideoEncoderConfigurationOptions Get(IDevice device, string configurationToken)
            {
                if (!m_videoEncoderConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoEncoderConfigurationOptions> veDict))
                    return null;
                if (!veDict.TryGetValue(configurationToken, out VideoEncoderConfigurationOptions decList))
                    return null;
                return decList;
            }
            public Dictionary<string, VideoEncoderConfigurationOptions> GetDict(IDevice device)
            {
                if (!m_videoEncoderConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoEncoderConfigurationOptions> veDict))
                    return null;
                return veDict;
            }

            /// <summary>
            /// The operation is Media or Media2 depending on the version, for example
            /// Media2/GetVideoEncoderConfigurationOptions. As in the other collections, a cached
            /// response made for another token is ignored.
            /// </summary>
            public void Set(IDevice device, string configurationToken, ServiceEn serviceVersionMedia)
            {
                string operation = "Media" + (serviceVersionMedia == ServiceEn.Media2 ? "2" : "");
                string profileTokenTmp = device.OnvifDeviceClass.GetOnvifOperationParamValue(operation + "/GetVideoEncoderConfigurationOptions", "ProfileToken");
                if (string.IsNullOrEmpty(profileTokenTmp) || profileTokenTmp != configurationToken)
                    return;

                if (!m_videoEncoderConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoEncoderConfigurationOptions> veDict))
                {
                    veDict = new Dictionary<string, VideoEncoderConfigurationOptions>();
                    m_videoEncoderConfigurationOptionsByDevice.Add(device, veDict);
                }


                // An existing options object for this token is reused and not cleared. Parsing
                // again therefore merges into it: Media2 keeps the first item per encoding name,
                // and V1 lists skip values already present.
                if (!veDict.TryGetValue(configurationToken, out VideoEncoderConfigurationOptions videoEncoderConfigurationOptions))
                {
                    videoEncoderConfigurationOptions = new VideoEncoderConfigurationOptions(serviceVersionMedia);
                    veDict.Add(configurationToken, videoEncoderConfigurationOptions);
                }

                XmlNode xmlNode = device.OnvifDeviceClass.GetServiceOperationNode(operation + "/GetVideoEncoderConfigurationOptions", false, true);
                if (xmlNode == null)
                    return;

                // Media returns one Options element holding every encoding, so only the first such
                // element is parsed. Media2 returns one Options element per encoding, and each is
                // parsed into its own VideoEncodingItemV2.
                if (serviceVersionMedia == ServiceEn.Media)
                {
                    ParseVideoEncoderConfigurationOptions(OnvifTools.GetNode(xmlNode.ChildNodes, "Options"), serviceVersionMedia, videoEncoderConfigurationOptions);
                }
                else
                {
                    foreach (XmlNode childNode in xmlNode.ChildNodes)
                    {
                        if (childNode.LocalName == "Options")
                            ParseVideoEncoderConfigurationOptions(childNode, serviceVersionMedia, videoEncoderConfigurationOptions);
                    }
                }
            }

            /// <summary>
            /// Parses one Options element. For Media2 a fresh VideoEncodingItemV2 collects the
            /// attributes and child values and is stored at the end. For Media, encoding-specific
            /// children go to V1 through SetEncodingV1, and QualityRange is written straight into
            /// V1.
            /// </summary>
            void ParseVideoEncoderConfigurationOptions(XmlNode xmlNodeOptions, ServiceEn serviceVersionMedia, VideoEncoderConfigurationOptions videoEncoderConfigurationOptions)
            {
                if (xmlNodeOptions == null)
                    return;

                VideoEncodingItemV2 veiv2 = null;

                if (serviceVersionMedia == ServiceEn.Media2)
                {
                    veiv2 = new VideoEncodingItemV2();
                    // GovLengthRange is one attribute holding two space-separated numbers; "1
                    // 250", for example, gives 1..250. Any other count of parsed numbers leaves
                    // the range at 0..0.
                    XmlNode tmpXmlNode = xmlNodeOptions.Attributes.GetNamedItem("GovLengthRange");
                    if (tmpXmlNode != null)
                    {
                        List<int> intList = new List<int>();
                        OnvifTools.ParseSetListItemsInt(intList, ' ', tmpXmlNode.Value);
                        if (intList.Count == 2)
                        {
                            veiv2.GovLengthRange.Value1 = intList[0];
                            veiv2.GovLengthRange.Value2 = intList[1];
                        }
                    }
                    // FrameRatesSupported and ProfilesSupported are space-separated lists stored
                    // as strings. The parsed values are passed to OnvifTools.ParseSetListItems,
                    // which fills the lists.
                    tmpXmlNode = xmlNodeOptions.Attributes.GetNamedItem("FrameRatesSupported");
                    if (tmpXmlNode != null)
                    {
                        OnvifTools.ParseSetListItems(veiv2.FrameRatesSupported, ' ', tmpXmlNode.Value);
                    }
                    tmpXmlNode = xmlNodeOptions.Attributes.GetNamedItem("ProfilesSupported");
                    if (tmpXmlNode != null)
                    {
                        OnvifTools.ParseSetListItems(veiv2.ProfilesSupported, ' ', tmpXmlNode.Value);
                    }
                    // The attribute is read through GuardedConvert.ToBoolean. Without the
                    // attribute the field stays false.
                    tmpXmlNode = xmlNodeOptions.Attributes.GetNamedItem("ConstantBitRateSupported");
                    if (tmpXmlNode != null)
                    {
                        veiv2.ConstantBitRateSupported = GuardedConvert.ToBoolean(tmpXmlNode.Value);
                    }
                }

                // Child elements are matched by local name, so the namespace prefix of the
                // response does not matter.
                foreach (XmlNode childNode in xmlNodeOptions.ChildNodes)
                {
                    if (childNode.LocalName == "Encoding")
                    {
                        veiv2.Encoding = childNode.InnerText;
                    }
                    else if (childNode.LocalName == "QualityRange")
                    {
                        // Media quality bounds are integers. Media2 bounds are floats parsed with
                        // the invariant culture, so a device value such as 0.5 reads the same on a
                        // system whose decimal separator is a comma.
                        switch (serviceVersionMedia)
                        {
                            case ServiceEn.Media:
                                videoEncoderConfigurationOptions.V1.QualityRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(childNode, "Min"));
                                videoEncoderConfigurationOptions.V1.QualityRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(childNode, "Max"));
                                break;
                            case ServiceEn.Media2:
                                veiv2.QualityRange.Value1 = GuardedConvert.ToSingle(OnvifTools.GetValue(childNode, "Min"), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat);
                                veiv2.QualityRange.Value2 = GuardedConvert.ToSingle(OnvifTools.GetValue(childNode, "Max"), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat);
                                break;
                        }
                    }
                    else if (childNode.LocalName == "JPEG")
                    {
                        SetEncodingV1(videoEncoderConfigurationOptions, childNode, "JPEG");
                    }
                    else if (childNode.LocalName == "MPEG4")
                    {
                        SetEncodingV1(videoEncoderConfigurationOptions, childNode, "MPEG4");
                    }
                    else if (childNode.LocalName == "H264")
                    {
                        SetEncodingV1(videoEncoderConfigurationOptions, childNode, "H264");
                    }
                    else if (childNode.LocalName == "Extension")
                    {
                        // Encodings listed under Extension go through the same SetEncodingV1 call.
                        // They therefore merge into the entry of the same name created from a
                        // top-level element.
                        foreach (XmlNode extensionNode in childNode.ChildNodes)
                        {
                            if (extensionNode.LocalName == "JPEG")
                            {
                                SetEncodingV1(videoEncoderConfigurationOptions, extensionNode, "JPEG");
                            }
                            else if (extensionNode.LocalName == "MPEG4")
                            {
                                SetEncodingV1(videoEncoderConfigurationOptions, extensionNode, "MPEG4");
                            }
                            else if (extensionNode.LocalName == "H264")
                            {
                                SetEncodingV1(videoEncoderConfigurationOptions, extensionNode, "H264");
                            }
                        }
                    }
                    else if (childNode.LocalName == "ResolutionsAvailable")
                    {
                        // Resolutions are stored as WidthxHeight strings; width 1920 and height
                        // 1080 give "1920x1080". A size that is already listed is not added again.
                        string resolution = OnvifTools.GetValue(childNode, "Width") + "x" + OnvifTools.GetValue(childNode, "Height");
                        if (!veiv2.Resolution.Contains(resolution))
                            veiv2.Resolution.Add(resolution);
                    }
                    else if (childNode.LocalName == "BitrateRange")
                    {
                        veiv2.BitrateRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(childNode, "Min"));
                        veiv2.BitrateRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(childNode, "Max"));
                    }
                }

                // The Media2 item is stored only when it named an encoding. If two Options
                // elements name the same encoding, only the first is kept.
                if (veiv2 != null)
                {
                    if (!string.IsNullOrEmpty(veiv2.Encoding) && !videoEncoderConfigurationOptions.V2.Encoding.ContainsKey(veiv2.Encoding))
                    {
                        videoEncoderConfigurationOptions.V2.Encoding.Add(veiv2.Encoding, veiv2);
                    }
                }
            }

            /// <summary>
            /// Creates or reuses the V1 entry for the encoding, so the top-level and Extension
            /// elements of one name merge. List values are de-duplicated, while each range ends up
            /// with the bounds of the last element that carries it.
            /// </summary>
            void SetEncodingV1(VideoEncoderConfigurationOptions videoEncoderConfigurationOptions, XmlNode xmlNodeEncoding, string encoding)
            {
                if (!videoEncoderConfigurationOptions.V1.Encoding.TryGetValue(encoding, out VideoEncodingItem veiv1))
                {
                    veiv1 = new VideoEncodingItem();
                    videoEncoderConfigurationOptions.V1.Encoding.Add(encoding, veiv1);
                }

                foreach (XmlNode subChildNode in xmlNodeEncoding.ChildNodes)
                {
                    if (subChildNode.LocalName == "ResolutionsAvailable")
                    {
                        string resolution = OnvifTools.GetValue(subChildNode, "Width") + "x" + OnvifTools.GetValue(subChildNode, "Height");
                        if (!veiv1.Resolution.Contains(resolution))
                            veiv1.Resolution.Add(resolution);
                    }
                    else if (subChildNode.LocalName == "FrameRateRange")
                    {
                        veiv1.FrameRateRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Min"));
                        veiv1.FrameRateRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Max"));
                    }
                    else if (subChildNode.LocalName == "EncodingIntervalRange")
                    {
                        veiv1.EncodingIntervalRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Min"));
                        veiv1.EncodingIntervalRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Max"));
                    }
                    else if (subChildNode.LocalName == "BitrateRange")
                    {
                        veiv1.BitrateRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Min"));
                        veiv1.BitrateRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Max"));
                    }
                    else if (subChildNode.LocalName == "GovLengthRange")
                    {
                        veiv1.GovLengthRange.Value1 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Min"));
                        veiv1.GovLengthRange.Value2 = GuardedConvert.ToInt32(OnvifTools.GetValue(subChildNode, "Max"));
                    }
                    else if (subChildNode.LocalName == "H264ProfilesSupported")
                    {
                        // H264 and MPEG4 coder profiles share CoderProfilesSupported. The encoding
                        // key of the entry keeps them apart.
                        if (!veiv1.CoderProfilesSupported.Contains(subChildNode.InnerText))
                            veiv1.CoderProfilesSupported.Add(subChildNode.InnerText);
                    }
                    else if (subChildNode.LocalName == "Mpeg4ProfilesSupported")
                    {
                        if (!veiv1.CoderProfilesSupported.Contains(subChildNode.InnerText))
                            veiv1.CoderProfilesSupported.Add(subChildNode.InnerText);
                    }
                }
            }
        }
        #endregion
        #region Class: VideoSourceConfigurationOptionsCollection

        /// <summary>
        /// Caches parsed video source options, which here means rotation, per device and token. It
        /// uses the same token check against the last request's ProfileToken as the encoder
        /// options.
        /// </summary>
        public class VideoSourceConfigurationOptionsCollection
        {
            Dictionary<IDevice, Dictionary<string, VideoSourceConfigurationOptions>> m_videoSourceConfigurationOptionsByDevice = new Dictionary<IDevice, Dictionary<string, VideoSourceConfigurationOptions>>();
            public Dictionary<IDevice, Dictionary<string, VideoSourceConfigurationOptions>> VideoEncoderConfigurationOptionsByDevice { get { return m_videoSourceConfigurationOptionsByDevice; } }

            public void Clear()
            {
                m_videoSourceConfigurationOptionsByDevice.Clear();
            }

            public VideoSourceConfigurationOptions Get(IDevice device, string configurationToken)
            {
                if (!m_videoSourceConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoSourceConfigurationOptions> vdDict))
                    return null;
                if (!vdDict.TryGetValue(configurationToken, out VideoSourceConfigurationOptions vdConfiguration))
                    return null;
                return vdConfiguration;
            }
            public Dictionary<string, VideoSourceConfigurationOptions> GetDict(IDevice device)
            {
                if (!m_videoSourceConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoSourceConfigurationOptions> vdDict))
                    return null;
                return vdDict;
            }

            /// <summary>
            /// The operation is Media/GetVideoSourceConfigurationOptions or its Media2 counterpart.
            /// A cached response whose ProfileToken differs from configurationToken is ignored.
            /// </summary>
            public void Set(IDevice device, string configurationToken, ServiceEn serviceVersionMedia)
            {
                string operation = "Media" + (serviceVersionMedia == ServiceEn.Media2 ? "2" : "");
                string profileTokenTmp = device.OnvifDeviceClass.GetOnvifOperationParamValue(operation + "/GetVideoSourceConfigurationOptions", "ProfileToken");
                if (string.IsNullOrEmpty(profileTokenTmp) || profileTokenTmp != configurationToken)
                    return;

                if (!m_videoSourceConfigurationOptionsByDevice.TryGetValue(device, out Dictionary<string, VideoSourceConfigurationOptions> vdDict))
                {
                    vdDict = new Dictionary<string, VideoSourceConfigurationOptions>();
                    m_videoSourceConfigurationOptionsByDevice.Add(device, vdDict);
                }


                // An options object already cached for this token is reused, and parsing replaces
                // its RotateOptions when the response has a Rotate node.
                if (!vdDict.TryGetValue(configurationToken, out VideoSourceConfigurationOptions videoSourceConfigurationOptions))
                {
                    videoSourceConfigurationOptions = new VideoSourceConfigurationOptions();
                    vdDict.Add(configurationToken, videoSourceConfigurationOptions);
                }

                XmlNode xmlNode = device.OnvifDeviceClass.GetServiceOperationNode(operation + "/GetVideoSourceConfigurationOptions", false, true);
                if (xmlNode == null)
                    return;

                // Only the first Options element of the response is parsed, for both service
                // versions.
                ParseVideoSourceConfigurationOptions(OnvifTools.GetNode(xmlNode.ChildNodes, "Options"), videoSourceConfigurationOptions);
            }

            void ParseVideoSourceConfigurationOptions(XmlNode xmlNodeOptions, VideoSourceConfigurationOptions videoSourceConfigurationOptions)
            {
                if (xmlNodeOptions == null)
                    return;

                // Rotation options sit at Options/Extension/Rotate. Without that path
                // RotateOptions stays null and the options object is otherwise empty.
                XmlNode xmlNodeExtension = OnvifTools.GetNode(xmlNodeOptions.ChildNodes, "Extension/Rotate");
                if (xmlNodeExtension != null)
                {
                    videoSourceConfigurationOptions.RotateOptions = new RotateOptions();

                    // Reboot is taken from an attribute named Rotate on the Rotate element.
                    XmlNode tmpXmlNode = xmlNodeExtension.Attributes.GetNamedItem("Rotate");
                    if (tmpXmlNode != null)
                    {
                        videoSourceConfigurationOptions.RotateOptions.Reboot = GuardedConvert.ToBoolean(tmpXmlNode.Value);
                    }

                    // Each Mode element adds one entry. DegreeList contributes the text of each of
                    // its Items children. All values are kept as strings, in document order.
                    foreach (XmlNode childNode in xmlNodeExtension.ChildNodes)
                    {
                        if (childNode.LocalName == "Mode")
                        {
                            videoSourceConfigurationOptions.RotateOptions.Mode.Add(childNode.InnerText);
                        }
                        else if (childNode.LocalName == "DegreeList")
                        {
                            foreach (XmlNode subChildNode in childNode.ChildNodes)
                            {
                                if (subChildNode.LocalName == "Items")
                                {
                                    videoSourceConfigurationOptions.RotateOptions.DegreeList.Add(subChildNode.InnerText);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Per device, the token whose video encoder options are still to be loaded. Reset empties
        /// it.
        /// </summary>
        protected Dictionary<IDevice, string> m_videoEncoderConfigurationOptionsTokenToLoad = new Dictionary<IDevice, string>();
        protected VideoEncoderConfigurationOptionsCollection m_videoEncoderConfigurationOptionsCollection = new VideoEncoderConfigurationOptionsCollection();
        protected VideoSourceConfigurationOptionsCollection m_videoSourceConfigurationOptionsCollection = new VideoSourceConfigurationOptionsCollection();

        /// <summary>
        /// Options for one audio encoding. BitrateList and SampleRateList hold the text of each
        /// item exactly as the device sent it.
        /// </summary>
        public class AudioEncodingItem
        {
            public string Encoding = "";
            public List<string> BitrateList = new List<string>();
            public List<string> SampleRateList = new List<string>();
        }

        public class AudioEncoderConfigurationOptions
        {
            public Dictionary<string, AudioEncodingItem> Encoding = new Dictionary<string, AudioEncodingItem>();

            public void Clear()
            {
                Encoding.Clear();
            }
        }

        #region Class: AudioEncoderConfigurationOptionsCollection
        /// <summary>
        /// Caches audio encoder options per device and token. Inside each options object, entries
        /// are keyed by encoding name.
        /// </summary>
        public class AudioEncoderConfigurationOptionsCollection
        {
            Dictionary<IDevice, Dictionary<string, AudioEncoderConfigurationOptions>> m_audioEncoderConfigurationOptionsByDevice = new Dictionary<IDevice, Dictionary<string, AudioEncoderConfigurationOptions>>();
            public Dictionary<IDevice, Dictionary<string, AudioEncoderConfigurationOptions>> AudioEncoderConfigurationOptionsByDevice { get { return m_audioEncoderConfigurationOptionsByDevice; } }

            public void Clear()
            {
                m_audioEncoderConfigurationOptionsByDevice.Clear();
            }

            public AudioEncoderConfigurationOptions Get(IDevice device, string configurationToken)
            {
                if (!m_audioEncoderConfigurationOptionsByDevice.TryGetValue(device, out var aeDict))
                    return null;
                if (!aeDict.TryGetValue(configurationToken, out var options))
                    return null;
                return options;
            }
            public Dictionary<string, AudioEncoderConfigurationOptions> GetDict(IDevice device)
            {
                if (!m_audioEncoderConfigurationOptionsByDevice.TryGetValue(device, out var aeDict))
                    return null;
                return aeDict;
            }

            /// <summary>
            /// The operation is Media or Media2 plus /GetAudioEncoderConfigurationOptions. A cached
            /// response made for another ProfileToken is ignored.
            /// </summary>
            public void Set(IDevice device, string configurationToken, ServiceEn serviceVersionMedia)
            {
                string operation = "Media" + (serviceVersionMedia == ServiceEn.Media2 ? "2" : "");
                string profileTokenTmp = device.OnvifDeviceClass.GetOnvifOperationParamValue(operation + "/GetAudioEncoderConfigurationOptions", "ProfileToken");
                if (string.IsNullOrEmpty(profileTokenTmp) || profileTokenTmp != configurationToken)
                    return;

                if (!m_audioEncoderConfigurationOptionsByDevice.TryGetValue(device, out var devDict))
                {
                    devDict = new Dictionary<string, AudioEncoderConfigurationOptions>();
                    m_audioEncoderConfigurationOptionsByDevice.Add(device, devDict);
                }

                if (!devDict.TryGetValue(configurationToken, out var audioEncoderConfigurationOptions))
                {
                    audioEncoderConfigurationOptions = new AudioEncoderConfigurationOptions();
                    devDict.Add(configurationToken, audioEncoderConfigurationOptions);
                }

                XmlNode xmlNode = device.OnvifDeviceClass.GetServiceOperationNode(operation + "/GetAudioEncoderConfigurationOptions", false, true);
                if (xmlNode == null)
                    return;

                XmlNode xmlNodeOptions = null;

                // The Media reply wraps its entries in an outer Options element, while the Media2
                // reply puts them directly under the response. In both cases the Options children
                // of the chosen node are read, so the node differs by version.
                switch (serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        xmlNodeOptions = OnvifTools.GetNode(xmlNode.ChildNodes, "Options");
                        break;
                    case ServiceEn.Media2:
                        xmlNodeOptions = xmlNode;
                        break;
                }

                if (xmlNodeOptions == null)
                    return;

                foreach (XmlNode childNode in xmlNodeOptions.ChildNodes)
                {
                    if (childNode.LocalName == "Options")
                    {
                        AudioEncodingItem audioEncodingItem = new AudioEncodingItem();
                        foreach (XmlNode subChildNode in childNode.ChildNodes)
                        { 
                            if (subChildNode.LocalName == "Encoding")
                            {
                                audioEncodingItem.Encoding = subChildNode.InnerText;
                            }
                            else if (subChildNode.LocalName == "BitrateList")
                            {
                                SetItems(audioEncodingItem.BitrateList, subChildNode);
                            }
                            else if (subChildNode.LocalName == "SampleRateList")
                            {
                                SetItems(audioEncodingItem.SampleRateList, subChildNode);
                            }
                        }
                        // The first entry per encoding name wins. An entry without an Encoding
                        // element is stored under the empty string.
                        if (!audioEncoderConfigurationOptions.Encoding.ContainsKey(audioEncodingItem.Encoding))
                        {
                            audioEncoderConfigurationOptions.Encoding.Add(audioEncodingItem.Encoding, audioEncodingItem);
                        }
                    }
                }
            }
            /// <summary>
            /// Adds the text of every child node of rootNodeItems, without checking element names
            /// or skipping duplicates.
            /// </summary>
            void SetItems(List<string> optionsList, XmlNode rootNodeItems)
            {
                foreach (XmlNode childNode in rootNodeItems.ChildNodes)
                {
                    optionsList.Add(childNode.InnerText);
                }
            }
        }
        #endregion

        /// <summary>
        /// Per device, the token whose audio encoder options are still to be loaded. Reset empties
        /// it.
        /// </summary>
        protected Dictionary<IDevice, string> m_audioEncoderConfigurationOptionsTokenToLoad = new Dictionary<IDevice, string>();
        protected AudioEncoderConfigurationOptionsCollection m_audioEncoderConfigurationOptionsCollection = new AudioEncoderConfigurationOptionsCollection();

        /// <summary>
        /// Tells OnValuesReceived which request the next successful response answers. It starts at
        /// Basic, meaning GetProfiles, and Reset sets it back to Basic.
        /// CheckSetProfileConfiguration sets CompatibleConfigurations. Each later stage drops to
        /// None once handled, and further successful responses then do nothing until a stage is set
        /// again.
        /// </summary>
        protected ValuesReceivedStageEn m_valuesReceivedStageEn = ValuesReceivedStageEn.Basic;
        public enum ValuesReceivedStageEn
        {
            None,
            Basic,
            CompatibleConfigurations,
            VideoEncoderConfigurationOptions,
            AudioEncoderConfigurationOptions
        }
        #region Class: ProfileConfigurationSaveTask

        /// <summary>
        /// Reassigns a profile's source or encoder in two rounds. All remove requests are sent
        /// together; once a remove response is seen, all add requests follow. The saveValues event
        /// carries each round's requests, grouped by device, to the parent control.
        /// </summary>
        public class ProfileConfigurationSaveTask
        {
            public delegate void SaveValuesDelegate(Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice);

            public event SaveValuesDelegate saveValues;

            public enum StatusEn
            {
                None,
                Remove,
                Add,
                Done
            }

            List<ProfileConfigurationSaveTaskItem> m_tasksRemove = new List<ProfileConfigurationSaveTaskItem>();
            List<ProfileConfigurationSaveTaskItem> m_tasksAdd = new List<ProfileConfigurationSaveTaskItem>();
            StatusEn m_status;

            /// <summary>
            /// Number of queued items in both rounds. A value of zero tells
            /// SaveValuesProfileConfiguration that no reassignment is pending.
            /// </summary>
            public int Count { get { return m_tasksRemove.Count + m_tasksAdd.Count; } }
            public StatusEn Status { get { return m_status; } }

            /// <summary>
            /// Sorts the item by operation name: a name containing Remove goes to the remove list,
            /// one containing Add to the add list. The item starts with one configuration entry
            /// holding configurationToken and an empty type, which is what the Media add round
            /// sends.
            /// </summary>
            public void Add(IDevice device, ServiceEn serviceVersion, string operation, string profileToken, string configurationToken = "")
            {
                if (operation.Contains("Remove"))
                    m_tasksRemove.Add(new ProfileConfigurationSaveTaskItem(device, serviceVersion, operation, profileToken, configurationToken));
                if (operation.Contains("Add"))
                    m_tasksAdd.Add(new ProfileConfigurationSaveTaskItem(device, serviceVersion, operation, profileToken, configurationToken));
            }
            /// <summary>
            /// Returns the queued item for the same device, operation and profile token, or
            /// creates, queues and returns an empty one. Media2 uses this to gather several
            /// configurations, such as a source and an encoder, into one RemoveConfiguration or
            /// AddConfiguration request per profile.
            /// </summary>
            public ProfileConfigurationSaveTaskItem GetAdd(IDevice device, ServiceEn serviceVersion, string operation, string profileToken)
            {
                List<ProfileConfigurationSaveTaskItem> list = null;
                if (operation.Contains("Remove"))
                    list = m_tasksRemove;
                else if (operation.Contains("Add"))
                    list = m_tasksAdd;

                foreach (var item in list)
                {
                    if (item.Device == device && item.Operation == operation && item.ProfileToken == profileToken)
                    {
                        return item;
                    }
                }
                // A new item here starts with no configuration entries; the caller appends them to
                // the returned item.
                var pcsti = new ProfileConfigurationSaveTaskItem(device, serviceVersion, operation, profileToken);
                if (operation.Contains("Remove"))
                    m_tasksRemove.Add(pcsti);
                else if (operation.Contains("Add"))
                    m_tasksAdd.Add(pcsti);
                return pcsti;
            }

            /// <summary>
            /// Drops the queued items of both rounds.
            /// </summary>
            public void Clear()
            {
                m_tasksRemove.Clear();
                m_tasksAdd.Clear();
            }
            /// <summary>
            /// Begins with the remove round. When nothing is to be removed, that round hands
            /// straight over to the add round.
            /// </summary>
            public void Start()
            {
                ProcessTaskRemove();
            }
            /// <summary>
            /// After the remove round comes the add round; after the add round the task is Done.
            /// </summary>
            void Next()
            {
                switch (m_status)
                {
                    case StatusEn.Remove:
                        ProcessTaskAdd();
                        break;
                    case StatusEn.Add:
                        m_status = StatusEn.Done;
                        break;
                }
            }

            /// <summary>
            /// Called with the id of each response. A matching remove id while removing starts the
            /// add round and returns Add. A matching add id while adding marks the task Done and
            /// returns Done. One matching id is enough to move on; any other id, or any status
            /// besides Remove and Add, returns None.
            /// </summary>
            public StatusEn CheckProgress(string id)
            {
                StatusEn ret = StatusEn.None;
                switch (m_status)
                {
                    case StatusEn.Remove:
                        if (id == "onvif:/Media/RemoveVideoSourceConfiguration"
                            || id == "onvif:/Media/RemoveVideoEncoderConfiguration"
                            || id == "onvif:/Media/RemoveAudioSourceConfiguration"
                            || id == "onvif:/Media/RemoveAudioEncoderConfiguration"
                            || id == "onvif:/Media2/RemoveConfiguration")
                        {
                            Next();
                            ret = StatusEn.Add;
                        }
                        break;
                    case StatusEn.Add:
                        if (id == "onvif:/Media/AddVideoSourceConfiguration"
                            || id == "onvif:/Media/AddVideoEncoderConfiguration"
                            || id == "onvif:/Media/AddAudioSourceConfiguration"
                            || id == "onvif:/Media/AddAudioEncoderConfiguration"
                            || id == "onvif:/Media2/AddConfiguration")
                        {
                            Next();
                            ret = StatusEn.Done;
                        }
                        break;
                }
                return ret;
            }

            /// <summary>
            /// Groups the remove requests by device. Media sends the type-specific operation with
            /// ProfileToken only. Media2 sends RemoveConfiguration with one Configuration child per
            /// entry, built from Type and Token elements that carry the Media2 namespace prefix.
            /// </summary>
            void ProcessTaskRemove()
            {
                if (m_tasksRemove.Count == 0)
                {
                    ProcessTaskAdd();
                    return;
                }

                // The status is set before saveValues is raised, so a response arriving during the
                // call is already compared with the remove ids.
                m_status = StatusEn.Remove;
                Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                foreach (ProfileConfigurationSaveTaskItem item in m_tasksRemove)
                {
                    if (!deviceValueRequestListByDevice.TryGetValue(item.Device, out List<DeviceValueRequest> list))
                    {
                        list = new List<DeviceValueRequest>();
                        deviceValueRequestListByDevice.Add(item.Device, list);
                    }

                    if (item.ServiceVersion == ServiceEn.Media)
                    {
                        list.Add(new DeviceValueRequest(item.Operation,
                             new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.ProfileToken)));
                    }
                    else if (item.ServiceVersion == ServiceEn.Media2)
                    {
                        string mediaPrefix = OnvifServiceCollection.GetPrefix(item.ServiceVersion);
                        OnvifDevice.OnvifOperationAttachment operationAttachment = new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.ProfileToken);
                        foreach (var config in item.Configuration)
                        {
                            operationAttachment.Add("Configuration", OnvifTools.CreateStringXMLNode(mediaPrefix, "Type", config.Type) + OnvifTools.CreateStringXMLNode(mediaPrefix, "Token", config.Token));
                        }
                        list.Add(new DeviceValueRequest(item.Operation, operationAttachment));
                    }
                }
                saveValues?.Invoke(deviceValueRequestListByDevice);
            }
            /// <summary>
            /// Groups the add requests by device. Media sends ProfileToken and the token of the
            /// first configuration entry; Media2 sends ProfileToken plus one Configuration child
            /// per entry. With no add items the status becomes Done at once and nothing is sent.
            /// </summary>
            void ProcessTaskAdd()
            {
                if (m_tasksAdd.Count == 0)
                {
                    m_status = StatusEn.Done;
                    return;
                }

                m_status = StatusEn.Add;
                Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                foreach (ProfileConfigurationSaveTaskItem item in m_tasksAdd)
                {
                    if (!deviceValueRequestListByDevice.TryGetValue(item.Device, out List<DeviceValueRequest> list))
                    {
                        list = new List<DeviceValueRequest>();
                        deviceValueRequestListByDevice.Add(item.Device, list);
                    }

                    OnvifDevice.OnvifOperationAttachment operationAttachment = new OnvifDevice.OnvifOperationAttachment();
                    if (item.ServiceVersion == ServiceEn.Media)
                    {
                        operationAttachment.Add("ProfileToken", item.ProfileToken);
                        operationAttachment.Add("ConfigurationToken", item.Configuration[0].Token);
                    }
                    else if (item.ServiceVersion == ServiceEn.Media2)
                    {
                        string mediaPrefix = OnvifServiceCollection.GetPrefix(item.ServiceVersion);
                        operationAttachment.Add("ProfileToken", item.ProfileToken);
                        foreach (var config in item.Configuration)
                        {
                            operationAttachment.Add("Configuration", OnvifTools.CreateStringXMLNode(mediaPrefix, "Type", config.Type) + OnvifTools.CreateStringXMLNode(mediaPrefix, "Token", config.Token));
                        }
                    }
                    list.Add(new DeviceValueRequest(item.Operation, operationAttachment));
                }
                saveValues?.Invoke(deviceValueRequestListByDevice);
            }
        }

        /// <summary>
        /// One queued request of the save task. Configuration holds the type and token pairs sent
        /// with it.
        /// </summary>
        public class ProfileConfigurationSaveTaskItem
        {
            public ServiceEn ServiceVersion;
            public IDevice Device;
            public string Operation = "";
            public string ProfileToken = "";
            public List<TConfiguration> Configuration = new List<TConfiguration>();

            /// <summary>
            /// Seeds one entry with the given token and an empty type. The Media add round reads
            /// that entry as Configuration[0].
            /// </summary>
            public ProfileConfigurationSaveTaskItem(IDevice device, ServiceEn serviceVersion, string operation, string profileToken, string configurationToken)
            {
                Device = device;
                ServiceVersion = serviceVersion;
                Operation = operation;
                ProfileToken = profileToken;
                Configuration.Add(new TConfiguration(configurationToken, ""));
            }

            /// <summary>
            /// Starts with an empty Configuration list, which the caller fills after GetAdd.
            /// </summary>
            public ProfileConfigurationSaveTaskItem(IDevice device, ServiceEn serviceVersion, string operation, string profileToken)
            {
                Device = device;
                ServiceVersion = serviceVersion;
                Operation = operation;
                ProfileToken = profileToken;
            }

            public class TConfiguration
            {
                public string Token = "";
                public string Type = "";

                public TConfiguration(string token, string type)
                {
                    Token = token;
                    Type = type;
                }
            }
        }

        #endregion
        protected ProfileConfigurationSaveTask m_profileConfigurationSaveTask = new ProfileConfigurationSaveTask();

        /// <summary>
        /// Tree of the listed profiles. Its last selected top-level node carries the ProfileInfo of
        /// the selection, and that selection survives SetListBoxProfiles through
        /// RestoreLastSelectedNode.
        /// </summary>
        protected GTreeMap<ProfileInfo, ProfileInfo> m_treeMap = new GTreeMap<ProfileInfo, ProfileInfo>();
        /// <summary>
        /// Error texts collected by RWError. Being a set, each distinct text is stored once and
        /// shown when a load or save fails; Reset empties it.
        /// </summary>
        protected HashSet<string> m_errorMessage = new HashSet<string>();
        /// <summary>
        /// Requests added by the Save hooks when no reassignment is pending. They are sent as one
        /// batch, or a reload is scheduled instead when none were added.
        /// </summary>
        protected Dictionary<IDevice, List<DeviceValueRequest>> m_saveRequestListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();

        /// <summary>
        /// Per mode: the slave ID of the source selector, which also serves as the Media2
        /// configuration Type, and the Media operation ids for removing or adding a source. The
        /// encoder maps below follow the same pattern.
        /// </summary>
        readonly Dictionary<string, string> sourceMap = new Dictionary<string, string>() { { ControlMode.VideoEncoder, CIDs.VideoSource }, { ControlMode.AudioEncoder, CIDs.AudioSource } };
        readonly Dictionary<string, string> sourceRemove = new Dictionary<string, string>() { { ControlMode.VideoEncoder, "onvif:/Media/RemoveVideoSourceConfiguration" }, { ControlMode.AudioEncoder, "onvif:/Media/RemoveAudioSourceConfiguration" } };
        readonly Dictionary<string, string> sourceAdd = new Dictionary<string, string>() { { ControlMode.VideoEncoder, "onvif:/Media/AddVideoSourceConfiguration" }, { ControlMode.AudioEncoder, "onvif:/Media/AddAudioSourceConfiguration" } };
        readonly Dictionary<string, string> encoderMap = new Dictionary<string, string>() { { ControlMode.VideoEncoder, CIDs.VideoEncoder }, { ControlMode.AudioEncoder, CIDs.AudioEncoder } };
        readonly Dictionary<string, string> encoderRemove = new Dictionary<string, string>() { { ControlMode.VideoEncoder, "onvif:/Media/RemoveVideoEncoderConfiguration" }, { ControlMode.AudioEncoder, "onvif:/Media/RemoveAudioEncoderConfiguration" } };
        readonly Dictionary<string, string> encoderAdd = new Dictionary<string, string>() { { ControlMode.VideoEncoder, "onvif:/Media/AddVideoEncoderConfiguration" }, { ControlMode.AudioEncoder, "onvif:/Media/AddAudioEncoderConfiguration" } };
        #endregion
        #endregion Class variables

        #region Constructor / Destructor

        /// <summary>
        /// Elapsed is raised through DeviceManager.SynchronizingObject, so the reload runs on that
        /// object's thread. The save task's rounds go straight to the parent control's SaveValues.
        /// </summary>
        public OnvifSettingsMediaProfiles(OnvifBaseControl parent)
            : base(parent)
        {
            m_reloadTimer = new Timer();
            m_reloadTimer.Interval = 2000;
            m_reloadTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_reloadTimer.Elapsed += new ElapsedEventHandler(ReloadTimerEventProcessor);

            m_profileConfigurationSaveTask.saveValues += m_onvifBaseControl.SaveValues;
        }
        #endregion Constructor / Destructor

        #region Methods

        /// <summary>
        /// Reacts to user edits, and does nothing while m_init is set or the control is null.
        /// Changing a selector (source, encoder or name) disables detail controls. The check after
        /// the switch disables the selectors when a detail control of the current mode was edited.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (m_init || iDynControl == null)
                return;

            // Without an explicit key, the control's ID is reduced to its target so it can match
            // the CIDs constants.
            if (string.IsNullOrEmpty(key))
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);

            switch (key)
            {
                // Selecting a profile is not itself a change to save. If unsaved edits exist and
                // the user chooses to save, the new selection is not applied. Otherwise the
                // selection is recorded and its compatible configurations are loaded or shown.
                case CIDs.Profiles:
                    iDynControl.IsValueChanged = false;
                    if (ShallSaveValues())
                        return;
                    m_treeMap.UpdateLastSelectedNodes(iDynControl);
                    CheckSetProfileConfiguration();
                    break;

                // The button controls have their change flag cleared because pressing them runs an
                // action instead of editing a value.
                case CIDs.AddProfile:
                    iDynControl.IsValueChanged = false;
                    AddProfile();
                    break;

                case CIDs.RemoveProfile:
                    iDynControl.IsValueChanged = false;
                    RemoveProfile();
                    break;

                // Renaming the profile marks the page changed and disables the video source and
                // encoder selectors.
                case CIDs.ProfileName:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.VideoSource, CIDs.VideoEncoder }, true);
                    break;

                // Changing the audio source disables its name display and then falls into the
                // AudioEncoder case. The VideoSource case likewise disables the name and rotation
                // controls and then falls into the VideoEncoder case.
                case CIDs.AudioSource:
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.AudioSource_Name }, true);
                    goto case CIDs.AudioEncoder;

                case CIDs.VideoSource:
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.VideoSource_Name, CIDs.VideoSource_RotateMode, CIDs.VideoSource_RotateDegree }, true);
                    goto case CIDs.VideoEncoder;

                // A new video encoder selection marks the page changed and disables every video
                // detail control and the profile name.
                case CIDs.VideoEncoder:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(CIDs.VideoProfileControlIDs, true);
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.ProfileName }, true);
                    break;
                // A new audio encoder selection marks the page changed and disables every audio
                // detail control.
                case CIDs.AudioEncoder:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(CIDs.AudioProfileControlIDs, true);
                    break;

                case CIDs.AudioSource_Name:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.ProfileName, CIDs.AudioSource }, true);
                    break;

                case CIDs.VideoSource_Name:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.ProfileName, CIDs.VideoSource }, true);
                    break;

                case CIDs.VideoSource_RotateMode:
                    m_onvifBaseControl.SetValueChanged(true);
                    // The rotation degree can be edited only while the rotation mode is ON.
                    GetSlave(CIDs.VideoSource_RotateDegree).AlwaysDisabled = iDynControl.ValueString != "ON";
                    break;

                case CIDs.VideoSource_RotateDegree:
                    m_onvifBaseControl.SetValueChanged(true);
                    SetSlaveControlsAlwaysDisabled(new string[] { CIDs.ProfileName, CIDs.VideoSource }, true);
                    break;

                // Changing the encoding refreshes the controls whose allowed values depend on it,
                // passing true to mark the change as made by the user.
                case CIDs.VideoEncoder_Encoding:
                    SetVideoProfileValuesEncodingDependent(true);
                    m_onvifBaseControl.SetValueChanged(true);
                    break;

                case CIDs.AudioEncoder_Encoding:
                    SetAudioProfileValuesEncodingDependent(true);
                    m_onvifBaseControl.SetValueChanged(true);
                    break;

                case CIDs.Metadata_Add:
                    iDynControl.IsValueChanged = false;
                    AddMetadata();
                    break;

                case CIDs.Metadata_Remove:
                    iDynControl.IsValueChanged = false;
                    RemoveMetadata();
                    break;

                default:
                    m_onvifBaseControl.SetValueChanged(true);
                    break;
            }

            // After any edit, a key found in the current mode's detail list disables the profile
            // name, video source and video encoder selectors.
            switch (m_onvifBaseControl.Mode)
            {
                case ControlMode.VideoEncoder:
                    CheckDisableProfileConfiguration(key, CIDs.VideoProfileControlIDs);
                    break;
                case ControlMode.AudioEncoder:
                    CheckDisableProfileConfiguration(key, CIDs.AudioProfileControlIDs);
                    break;
            }
        }

        /// <summary>
        /// Translates text in the OnvifSettingsMediaProfiles context.
        /// </summary>
        protected string tr(string text)
        {
            return Translator.Translate("OnvifSettingsMediaProfiles", text);
        }


        /// <summary>
        /// The ProfileInfo attached to the last selected top-level tree node. It is null when
        /// nothing is selected, and every profile action checks for that first.
        /// </summary>
        protected ProfileInfo SelectedProfileInfo
        {
            get
            {
                return m_treeMap.GetLastSelectedNodeL0Object;
            }
        }

        #region Base class methods
        /// <summary>
        /// Empties every cache and token-to-load map, forgets the media service version and the
        /// profiles, and returns to the Basic stage. It also re-enables the video detail controls,
        /// so the next LoadValues starts from scratch.
        /// </summary>
        public override void Reset()
        {
            ResetErrorMessageInAllGroups();
            m_videoEncoderConfigurationOptionsCollection.Clear();
            m_audioEncoderConfigurationOptionsCollection.Clear();
            m_videoSourceConfigurationOptionsCollection.Clear();
            m_compatibleSourceConfigurationsCollection.Clear();
            m_compatibleEncoderConfigurationsCollection.Clear();
            m_compatibleSourceConfigurationsCollectionTokenToLoad.Clear();
            m_compatibleEncoderConfigurationsCollectionTokenToLoad.Clear();
            m_videoEncoderConfigurationOptionsTokenToLoad.Clear();
            m_audioEncoderConfigurationOptionsTokenToLoad.Clear();
            m_serviceVersionMedia = ServiceEn.None;
            m_profileInfo.Clear();
            m_treeMap.Clear();
            m_valuesReceivedStageEn = ValuesReceivedStageEn.Basic;
            m_errorMessage.Clear();
            SetSlaveControlsAlwaysDisabled(CIDs.VideoProfileControlIDs, false);
        }

        /// <summary>
        /// Checks its preconditions, then requests GetProfiles. Every early exit still raises the
        /// value-received event on the parent control before showing a message or locking it.
        /// </summary>
        public override void LoadValues()
        {
            // With no selected device there is nothing to load; all groups show the message
            // instead.
            if (Devices.Count() == 0)
            {
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInAllGroups(tr("No devices selected."));
                return;
            }

            // SetServiceVersionMedia fills in the message when no usable media service version can
            // be chosen.
            string message = "";
            if (!SetServiceVersionMedia(ref message))
            {
                m_onvifBaseControl.IDynControl.SendEventValueReceived();
                SetMessageInAllGroups(message);
                return;
            }

            // In audio mode, a single selected device without audio inputs locks the whole page.
            if (m_onvifBaseControl.Mode == ControlMode.AudioEncoder)
            {
                foreach (Device device in Devices)
                {
                    if (device.Capabilities.AudioInputCount == 0)
                    {
                        m_onvifBaseControl.IDynControl.SendEventValueReceived();
                        m_onvifBaseControl.IDynControl.LockControl(tr("Selected devices do not support audio."));
                        return;
                    }
                }
            }

            // Computed before the reply arrives, because SetReceivedValues compares it with the
            // number of listed profiles.
            m_maximumNumberOfProfiles = GetMaximumNumberOfProfiles();

            // The profile name can be edited only under Media2.
            GetSlave(CIDs.ProfileName).AlwaysDisabled = m_serviceVersionMedia != ServiceEn.Media2;

            ShowHideControls();

            // Media sends a single GetProfiles request for all devices. Media2 builds one request
            // per device with a Type attachment of All, asking for every configuration type in the
            // profiles.
            switch (m_serviceVersionMedia)
            {
                case ServiceEn.Media:
                    m_onvifBaseControl.LoadValues(new List<string>()
                    {
                        "onvif:/Media/GetProfiles"
                    });
                    break;
                case ServiceEn.Media2:
                    Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                    foreach (IDevice device in Devices)
                    {
                        List<DeviceValueRequest> list = new List<DeviceValueRequest>();

                        list.Add(new DeviceValueRequest("onvif:/Media2/GetProfiles",
                            new OnvifDevice.OnvifOperationAttachment("Type", "All")));

                        deviceValueRequestListByDevice.Add(device, list);
                    }
                    m_onvifBaseControl.LoadValues(deviceValueRequestListByDevice);
                    break;
            }
        }

        public override void SaveValues()
        {
            SaveValuesProfileConfiguration();
        }

        /// <summary>
        /// Follows one of two paths. If the source or encoder selector changed to a single value,
        /// remove and add requests are queued for each device of the profile and run by the save
        /// task; once it reports Done, SaveEncoderConfiguration runs. Otherwise the Save hooks fill
        /// m_saveRequestListByDevice.
        /// </summary>
        void SaveValuesProfileConfiguration()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            // Items left from an earlier save are dropped, so Count reflects only this save.
            m_profileConfigurationSaveTask.Clear();

            // A selector that shows differing values across devices is never saved.
            IDynControl sourceControl = m_onvifBaseControl.IControlManager.GetSlave(sourceMap[m_onvifBaseControl.Mode]);
            if (!sourceControl.MultipleValue && sourceControl.IsValueChanged)
            {
                foreach (var item in profileInfo.TokenByDevice)
                {
                    profileInfo.SourceConfigurationByDevice.TryGetValue(item.Key, out SourceConfiguration sourceConfiguration);

                    // Under Media an existing source is removed first, and then the selected token
                    // is added through the type-specific operations.
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        if (sourceConfiguration != null)
                        {
                            m_profileConfigurationSaveTask.Add(item.Key, m_serviceVersionMedia, sourceRemove[m_onvifBaseControl.Mode], item.Value, "");
                        }
                        m_profileConfigurationSaveTask.Add(item.Key, m_serviceVersionMedia, sourceAdd[m_onvifBaseControl.Mode], item.Value, sourceControl.ValueString);
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        // Under Media2, a profile's removals and additions collect in one
                        // RemoveConfiguration item and one AddConfiguration item. Each entry is
                        // typed by the selector's ID, for example VideoSource.
                        if (sourceConfiguration != null)
                        {
                            m_profileConfigurationSaveTask.GetAdd(item.Key, m_serviceVersionMedia, "onvif:/Media2/RemoveConfiguration", item.Value).Configuration.Add(new ProfileConfigurationSaveTaskItem.TConfiguration(sourceConfiguration.Token, sourceMap[m_onvifBaseControl.Mode]));
                        }
                        m_profileConfigurationSaveTask.GetAdd(item.Key, m_serviceVersionMedia, "onvif:/Media2/AddConfiguration", item.Value).Configuration.Add(new ProfileConfigurationSaveTaskItem.TConfiguration(sourceControl.ValueString, sourceMap[m_onvifBaseControl.Mode]));
                    }
                }
            }
            // The encoder selector is handled like the source selector. Under Media2 its entries
            // join the same per-profile items, so one request can carry both a source and an
            // encoder.
            IDynControl encoderControl = m_onvifBaseControl.IControlManager.GetSlave(encoderMap[m_onvifBaseControl.Mode]);
            if (!encoderControl.MultipleValue && encoderControl.IsValueChanged)
            {
                foreach (var item in profileInfo.TokenByDevice)
                {
                    profileInfo.EncoderConfigurationByDevice.TryGetValue(item.Key, out EncoderConfiguration encoderConfiguration);

                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        if (encoderConfiguration != null)
                        {
                            m_profileConfigurationSaveTask.Add(item.Key, m_serviceVersionMedia, encoderRemove[m_onvifBaseControl.Mode], item.Value, "");
                        }
                        m_profileConfigurationSaveTask.Add(item.Key, m_serviceVersionMedia, encoderAdd[m_onvifBaseControl.Mode], item.Value, encoderControl.ValueString);
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        if (encoderConfiguration != null)
                        {
                            m_profileConfigurationSaveTask.GetAdd(item.Key, m_serviceVersionMedia, "onvif:/Media2/RemoveConfiguration", item.Value).Configuration.Add(new ProfileConfigurationSaveTaskItem.TConfiguration(encoderConfiguration.Token, encoderMap[m_onvifBaseControl.Mode]));
                        }
                        m_profileConfigurationSaveTask.GetAdd(item.Key, m_serviceVersionMedia, "onvif:/Media2/AddConfiguration", item.Value).Configuration.Add(new ProfileConfigurationSaveTaskItem.TConfiguration(encoderControl.ValueString, encoderMap[m_onvifBaseControl.Mode]));
                    }
                }
            }

            // No reassignment is queued, so the name, source, encoder and metadata requests are
            // collected instead. If none result, only a reload is scheduled.
            if (m_profileConfigurationSaveTask.Count == 0)
            {
                m_saveRequestListByDevice.Clear();

                SaveProfileName();

                SaveSourceConfiguration();
                SaveEncoderConfiguration();

                SaveMetadataConfiguration();

                if (m_saveRequestListByDevice.Count > 0)
                    m_onvifBaseControl.SaveValues(m_saveRequestListByDevice);
                else
                    m_reloadTimer.Start();
            }
            else
                m_profileConfigurationSaveTask.Start();
        }

        /// <summary>
        /// Hooks for the concrete page. Each may add requests to m_saveRequestListByDevice; all are
        /// empty here.
        /// </summary>
        protected virtual void SaveProfileName()
        {

        }
        protected virtual void SaveSourceConfiguration()
        {

        }
        protected virtual void SaveEncoderConfiguration()
        {

        }
        protected virtual void SaveMetadataConfiguration()
        {

        }

        /// <summary>
        /// The node's XML with only its own opening and closing tags renamed to name, so names and tokens in it keep
        /// their text.
        /// </summary>
        protected static string RenameElement(XmlNode node, string name)
        {
            // For a node named tt:Foo whose OuterXml is <tt:Foo token="a">x</tt:Foo>, renamed to
            // Bar: skipping the name's length plus one character drops "<tt:Foo", giving <Bar
            // token="a">x</tt:Foo>. The closing tag is then replaced, giving </Bar>. A
            // self-closing <tt:Foo/> has no closing tag and comes back as <Bar/>.
            string xml = "<" + name + node.OuterXml.Substring(node.Name.Length + 1);
            string closeTag = "</" + node.Name + ">";
            return xml.EndsWith(closeTag, StringComparison.Ordinal) ? xml.Substring(0, xml.Length - closeTag.Length) + "</" + name + ">" : xml;
        }

        /// <summary>
        /// Appends a tt:Multicast element. The address comes from the edited control when it holds
        /// one changed value, and otherwise from the device's current Multicast node, preferring
        /// IPv4Address. The address type names both the Type value and the element, so IPv6 gives
        /// an IPv6Address element.
        /// </summary>
        protected void SaveValuesMulticast(StringBuilder sbXML, XmlNode xmlNodeMulticast, 
            string cidAddress, string cidPort, string cidTTL)
        {
            string addrType = "";
            string addrAddress = "";

            IDynControl addressControlIPv6 = GetSlave(cidAddress);
            if (!addressControlIPv6.MultipleValue && addressControlIPv6.IsValueChanged)
            {
                addrAddress = addressControlIPv6.ValueString;
                // A colon means IPv6 and a dot means IPv4, checked in that order. A value with
                // neither is logged, and nothing is appended to sbXML.
                if (addrAddress.Contains(":"))
                {
                    addrType = "IPv6";
                }
                else if (addrAddress.Contains("."))
                {
                    addrType = "IPv4";
                }
                else
                {
                    CmLog.Log(LoggingType.Error, "Invalid multicast ip address.");
                    return;
                }
            }
            else
            {
                addrAddress = OnvifTools.GetValue(xmlNodeMulticast, "Address/IPv4Address");
                if (!string.IsNullOrEmpty(addrAddress))
                {
                    addrType = "IPv4";
                }
                else
                {
                    addrAddress = OnvifTools.GetValue(xmlNodeMulticast, "Address/IPv6Address");
                    if (!string.IsNullOrEmpty(addrAddress))
                    {
                        addrType = "IPv6";
                    }
                }
                // If the current node holds neither address, the error is logged and nothing is
                // appended.
                if (string.IsNullOrEmpty(addrAddress))
                {
                    CmLog.Log(LoggingType.Error, "Invalid multicast ip address.");
                    return;
                }
            }

            StringBuilder sbXMLMulticast = new StringBuilder();

            sbXMLMulticast.Append(OnvifTools.CreateStringXMLNode("tt", "Address", OnvifTools.CreateStringXMLNode("tt", "Type", addrType) + OnvifTools.CreateStringXMLNode("tt", addrType + "Address", addrAddress)));

            // Port and TTL are built from their control IDs together with the current node, while
            // AutoStart is built from the node alone.
            sbXMLMulticast.Append(CreateStringXMLNodeWithValue(cidPort, xmlNodeMulticast, "Port", "tt", "Port"));
            sbXMLMulticast.Append(CreateStringXMLNodeWithValue(cidTTL, xmlNodeMulticast, "TTL", "tt", "TTL"));
            sbXMLMulticast.Append(CreateStringXMLNodeWithValue(xmlNodeMulticast, "AutoStart", "tt", "AutoStart"));

            sbXML.Append(OnvifTools.CreateStringXMLNode("tt", "Multicast", sbXMLMulticast.ToString()));
        }

        /// <summary>
        /// Handles the Basic stage: it parses the profiles for the mode and rebuilds the tree.
        /// Adding a profile is then allowed only for a single selected device that is below its
        /// profile limit.
        /// </summary>
        private void SetReceivedValues()
        {
            switch (m_onvifBaseControl.Mode)
            {
                case ControlMode.VideoEncoder:
                    ParseGetProfiles("Video");
                    break;
                case ControlMode.AudioEncoder:
                    ParseGetProfiles("Audio");
                    break;
            }

            SetListBoxProfiles();

            // A limit of 4 with 4 listed profiles disables AddProfile, and so do two selected
            // devices, whatever the limit.
            GetSlave(CIDs.AddProfile).AlwaysDisabled = m_maximumNumberOfProfiles <= m_treeMap.Nodes.Count
                || Devices.Count() != 1;
        }

        protected virtual void SetVideoProfileValuesVideoEncoderConfigurationOptions()
        {
        }
        protected virtual void SetAudioProfileValuesVideoEncoderConfigurationOptions()
        {
        }

        protected virtual void SetVideoProfileValues()
        {

        }

        protected virtual void SetVideoProfileValuesEncodingDependent(bool chngedByUser = false)
        {

        }

        protected virtual void SetAudioProfileValues()
        {

        }

        protected virtual void SetAudioProfileValuesEncodingDependent(bool chngedByUser = false)
        {

        }

        protected virtual void CheckSetProfileValues()
        {

        }

        /// <summary>
        /// Rebuilds the tree from m_profileInfo, restores the previous selection, and then shows
        /// its configurations through CheckSetProfileConfiguration.
        /// </summary>
        private void SetListBoxProfiles()
        {
            m_treeMap.Clear(); 

            int countDevices = Devices.Count();
            if (countDevices == 0)
                return;

            foreach (var profileInfo in m_profileInfo)
            {
                // A profile is listed only when its token map has one entry for each selected
                // device. Its node uses the first device's token as ID.
                if (profileInfo.TokenByDevice.Count != countDevices)
                    continue;

                if (profileInfo.TokenByDevice.TryGetValue(Devices.First(), out string token))
                {
                    m_treeMap.AddNode(null, profileInfo.Name, token, profileInfo);
                }
            }

            // The tree nodes are pushed to the profiles control before the old selection is
            // restored on it.
            GetSlave(CIDs.Profiles).Set(CmCmd.AddNodes, m_treeMap.Nodes);

            m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.Profiles));

            // With no selection left, the video detail controls are disabled; with a selection
            // they are enabled.
            bool videoEncoderConfigurationControlsAreDisabled = String.IsNullOrEmpty(m_treeMap.LastSelectedNodeL0ID);
            SetSlaveControlsAlwaysDisabled(CIDs.VideoProfileControlIDs, videoEncoderConfigurationControlsAreDisabled);

            CheckSetProfileConfiguration();
        }

        private void SetProfileValues()
        {
            CheckSetProfileValues();
        }

        /// <summary>
        /// For each device of the selected profile, finds a profile token whose compatible
        /// configurations are not cached yet. Missing ones are requested, with the stage set so the
        /// responses reach SetCompatibleConfigurations. When nothing is missing, the cached values
        /// are shown at once.
        /// </summary>
        private void CheckSetProfileConfiguration()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            // The maps are rebuilt for each selection, so a token queued for an earlier profile is
            // not requested again.
            m_compatibleSourceConfigurationsCollectionTokenToLoad.Clear();
            m_compatibleEncoderConfigurationsCollectionTokenToLoad.Clear();

            foreach (var item in profileInfo.TokenByDevice)
            {
                var scDict = m_compatibleSourceConfigurationsCollection.GetDict(item.Key);
                if (scDict == null)
                {
                    if (!m_compatibleSourceConfigurationsCollectionTokenToLoad.ContainsKey(item.Key))
                        m_compatibleSourceConfigurationsCollectionTokenToLoad.Add(item.Key, item.Value);
                }
                else
                {
                    if (!scDict.ContainsKey(item.Value) && !m_compatibleSourceConfigurationsCollectionTokenToLoad.ContainsKey(item.Key))
                        m_compatibleSourceConfigurationsCollectionTokenToLoad.Add(item.Key, item.Value);
                }

                var veDict = m_compatibleEncoderConfigurationsCollection.GetDict(item.Key);
                if (veDict == null)
                {
                    if (!m_compatibleEncoderConfigurationsCollectionTokenToLoad.ContainsKey(item.Key))
                        m_compatibleEncoderConfigurationsCollectionTokenToLoad.Add(item.Key, item.Value);
                }
                else
                {
                    if (!veDict.ContainsKey(item.Value) && !m_compatibleEncoderConfigurationsCollectionTokenToLoad.ContainsKey(item.Key))
                        m_compatibleEncoderConfigurationsCollectionTokenToLoad.Add(item.Key, item.Value);
                }
            }

            if (m_compatibleSourceConfigurationsCollectionTokenToLoad.Count > 0 || m_compatibleSourceConfigurationsCollectionTokenToLoad.Count > 0)
            {
                m_valuesReceivedStageEn = ValuesReceivedStageEn.CompatibleConfigurations;

                Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestListByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                // Builds one request list per device. The source request goes first, and the
                // encoder request is appended to that device's list when one exists. Media asks
                // for the profile's compatible configurations, and Media2 for the configurations
                // filtered by ProfileToken.
                foreach (var item in m_compatibleSourceConfigurationsCollectionTokenToLoad)
                {
                    List<DeviceValueRequest> list = new List<DeviceValueRequest>();
                    switch (m_onvifBaseControl.Mode)
                    {
                        case ControlMode.VideoEncoder:
                            list.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleVideoSourceConfigurations" : "onvif:/Media2/GetVideoSourceConfigurations",
                                new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.Value)));
                            break;
                        case ControlMode.AudioEncoder:
                            list.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleAudioSourceConfigurations" : "onvif:/Media2/GetAudioSourceConfigurations",
                                new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.Value)));
                            break;
                    }

                    deviceValueRequestListByDevice.Add(item.Key, list);
                }

    
                foreach (var item in m_compatibleEncoderConfigurationsCollectionTokenToLoad)
                {
                    if (!deviceValueRequestListByDevice.TryGetValue(item.Key, out List<DeviceValueRequest> list))
                    {
                        list = new List<DeviceValueRequest>();
                        deviceValueRequestListByDevice.Add(item.Key, list);
                    }

                    switch (m_onvifBaseControl.Mode)
                    {
                        case ControlMode.VideoEncoder:
                            list.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleVideoEncoderConfigurations" : "onvif:/Media2/GetVideoEncoderConfigurations",
                                new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.Value)));
                            break;
                        case ControlMode.AudioEncoder:
                            list.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleAudioEncoderConfigurations" : "onvif:/Media2/GetAudioEncoderConfigurations",
                                (new OnvifDevice.OnvifOperationAttachment("ProfileToken", item.Value))));
                            break;
                    }
                }

                m_onvifBaseControl.LoadValues(deviceValueRequestListByDevice);
            }
            else
            {
                SetProfileNameValue();
                SetProfileConfigurationValues();
            }
        }
        
        /// <summary>
        /// Handles the CompatibleConfigurations stage. For each device with a non-empty token in
        /// the source token map, it files the cached source and encoder responses under that token.
        /// It then shows the profile name and the selectors.
        /// </summary>
        private void SetCompatibleConfigurations()
        {
            foreach (Device device in Devices)
            {
                if (m_compatibleSourceConfigurationsCollectionTokenToLoad.TryGetValue(device, out string profileToken) && profileToken != null && profileToken.Length > 0)
                {
                    m_compatibleSourceConfigurationsCollection.Set(device, profileToken, m_onvifBaseControl.Mode, m_serviceVersionMedia);
                    m_compatibleEncoderConfigurationsCollection.Set(device, profileToken, m_onvifBaseControl.Mode, m_serviceVersionMedia);
                }
            }

            SetProfileNameValue();
            SetProfileConfigurationValues();
        }

        private void SetProfileNameValue()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;
            // The name shown is the one taken from the first device's Name element when the
            // profile was parsed.
            GetSlave(CIDs.ProfileName).ValueString = profileInfo.Name;
        }

        /// <summary>
        /// Fills the source and encoder selectors for the selected profile. Their value maps
        /// combine the compatible configurations of all devices, and the device count is passed to
        /// Create. The current value is shown only when the assigned tokens do not differ;
        /// otherwise the selector shows multiple values.
        /// </summary>
        private void SetProfileConfigurationValues()
        {
            ProfileInfo profileInfo = SelectedProfileInfo;
            if (profileInfo == null)
                return;

            ResetSlaveControls(CIDs.ProfileConfigurationControlIDs);

            ValueMapCreator sourceValueMap = new ValueMapCreator();
            ValueMapCreator encoderValueMap = new ValueMapCreator();
            foreach (var item in profileInfo.TokenByDevice)
            {
                var sourceList = m_compatibleSourceConfigurationsCollection.Get(item.Key, item.Value);
                if (sourceList != null && sourceList.Count > 0)
                {
                    foreach (SourceConfiguration sc in sourceList)
                    {
                        sourceValueMap.Add(sc.Name, sc.Token);
                    }
                }
                var encoderList = m_compatibleEncoderConfigurationsCollection.Get(item.Key, item.Value);
                if (encoderList != null && encoderList.Count > 0)
                {
                    foreach (EncoderConfiguration ec in encoderList)
                    {
                        encoderValueMap.Add(ec.Name, ec.Token);
                    }
                }
            }

            string sourceValuemap = sourceValueMap.Create(profileInfo.TokenByDevice.Count);
            string encoderValuemap = encoderValueMap.Create(profileInfo.TokenByDevice.Count);



            IDynControl sourceControl = m_onvifBaseControl.Mode == ControlMode.VideoEncoder ?
                GetSlave(CIDs.VideoSource) : GetSlave(CIDs.AudioSource);
            IDynControl sourceNameControl = m_onvifBaseControl.Mode == ControlMode.VideoEncoder ?
                GetSlave(CIDs.VideoSource_Name) : GetSlave(CIDs.AudioSource_Name);
            sourceNameControl.Reset();
            string noneString = tr("_NONE_=None");

            // Each device's assigned source token is fed into the container. Its name is also
            // added to the source name control, which is visible only if some device has a source.
            StringValueContainer svc = new StringValueContainer();
            foreach (var item in profileInfo.SourceConfigurationByDevice)
            {
                svc.Value = item.Value.Token;
                sourceNameControl.AddValue("", item.Value.Name);
            }
            sourceNameControl.Visible = profileInfo.SourceConfigurationByDevice.Count > 0;

            if (!svc.MultipleValue)
            {
                string sourceValue = svc.Value;
                // With no assigned source, a None entry is put in front of the value map and
                // selected, so the selector can show the empty assignment.
                if (sourceValue.Length == 0)
                {
                    sourceValuemap = noneString + "|" + sourceValuemap;
                    sourceValue = "_NONE_";
                }
                if (sourceValuemap.Length > 0)
                {
                    sourceControl.SetAttribute(CmAtt.valuemap, sourceValuemap);
                }
                sourceControl.ValueString = sourceValue;
            }
            else
            {
                sourceControl.MultipleValue = true;
            }

            // The selector is visible only when its value map holds more than one item; the
            // encoder selector below follows the same rule.
            sourceControl.Visible = GuardedConvert.ToUInt32(sourceControl.Get(CmAtt.itemscount)) > 1;

            //-----------------------------------------------------------------
            IDynControl encoderControl = m_onvifBaseControl.Mode == ControlMode.VideoEncoder ?
                GetSlave(CIDs.VideoEncoder): GetSlave(CIDs.AudioEncoder);

            svc = new StringValueContainer();
            foreach (var item in profileInfo.EncoderConfigurationByDevice)
            {
                svc.Value = item.Value.Token;
            }

            if (!svc.MultipleValue)
            {
                string encoderValue = svc.Value;
                if (encoderValue.Length == 0)
                {
                    encoderValuemap = noneString + "|" + encoderValuemap;
                    encoderValue = "_NONE_";
                }
                if (encoderValuemap.Length > 0)
                {
                    encoderControl.SetAttribute(CmAtt.valuemap, encoderValuemap);
                }
                encoderControl.ValueString = encoderValue;
            }
            else
            {
                encoderControl.MultipleValue = true;
            }

            encoderControl.Visible = GuardedConvert.ToUInt32(encoderControl.Get(CmAtt.itemscount)) > 1;

            SetProfileValues();
        }

        /// <summary>
        /// Starts at 0xffff and keeps the smallest non-negative limit reported by any device,
        /// skipping negative values. Limits of 24 and -1 give 24; if every limit is negative, the
        /// result stays 65535.
        /// </summary>
        private int GetMaximumNumberOfProfiles()
        {
            int maximumNumberOfProfiles = 0xffff;
            foreach (IDevice device in Devices)
            {
                int tmpMaxNrOfProfiles = device.OnvifDeviceClass.OnvifDeviceInfo.MaximumNumberOfProfiles;
                if (tmpMaxNrOfProfiles >= 0 && maximumNumberOfProfiles > tmpMaxNrOfProfiles)
                    maximumNumberOfProfiles = tmpMaxNrOfProfiles;
            }

            return maximumNumberOfProfiles;
        }

        /// <summary>
        /// Looks up the profile's node in the device's cached GetProfiles response, matching it by
        /// token attribute. It returns null without a response or without a token for that device.
        /// </summary>
        protected XmlNode GetXmlNodeMediaProfiles(IDevice device, ProfileInfo profileInfo)
        {
            XmlNode xmlNode = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles", false, true);
            if (xmlNode == null)
            {
                return null;
            }
            if (!profileInfo.TokenByDevice.TryGetValue(device, out string token))
            {
                return null;
            }
            return OnvifTools.GetNode(xmlNode.ChildNodes, "Profiles[@token='" + token + "']");
        }

        /// <summary>
        /// Freezing stops a pending reload, and the timer handler also skips while the parent is
        /// frozen.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
                m_reloadTimer.Stop();
        }

        /// <summary>
        /// Rebuilds m_profileInfo from each device's cached GetProfiles response. A Profiles
        /// element gets its ProfileInfo when its Name child is read, so configuration children are
        /// attached only after Name. Media2 nests configurations under Configurations; Media lists
        /// them directly, for example as VideoSourceConfiguration, which is why it passes the
        /// Configuration suffix.
        /// </summary>
        private void ParseGetProfiles(string source)
        {
            m_profileInfo.Clear();
            bool mediaVersion1 = m_serviceVersionMedia == ServiceEn.Media;
            foreach (Device device in Devices)
            {
                XmlNode xmlNode = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetProfiles", false, true);
                if (xmlNode != null)
                {
                    foreach (XmlNode childNode in xmlNode.ChildNodes)
                    {
                        if (childNode.LocalName == "Profiles")
                        {
                            ProfileInfo profileInfo = null;
                            string profileToken = "";
                            string profileName = "";

                            XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                            if (attribute != null)
                            {
                                profileToken = attribute.Value;
                            }

                            foreach (XmlNode subChildNode in childNode.ChildNodes)
                            {
                                if (subChildNode.LocalName == "Name")
                                {
                                    profileName = subChildNode.InnerText;

                                    if (profileInfo == null)
                                    {
                                        profileInfo = new ProfileInfo(profileName);
                                        m_profileInfo.Add(profileInfo);
                                    }

                                    if (!profileInfo.TokenByDevice.ContainsKey(device))
                                    {
                                        profileInfo.TokenByDevice.Add(device, profileToken);
                                    }

                                    // The fixed attribute is read from the Name element, and only
                                    // its first value per device is kept.
                                    XmlNode attributeFixed = subChildNode.Attributes.GetNamedItem("fixed");
                                    if (attributeFixed != null && !profileInfo.FixedByDevice.ContainsKey(device))
                                    {
                                        profileInfo.FixedByDevice.Add(device, GuardedConvert.ToBoolean(attributeFixed.Value));
                                    }
                                }
                                else if (subChildNode.LocalName == "Configurations")
                                {
                                    foreach (XmlNode subsubChildNode in subChildNode.ChildNodes)
                                    {
                                        ParseGetProfilesConfigurations(device, profileInfo, subsubChildNode, source);
                                    }
                                }
                                else if (mediaVersion1)
                                {
                                    ParseGetProfilesConfigurations(device, profileInfo, subChildNode, source, "Configuration");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the node name built from source (Video or Audio) and the postfix, for example
        /// VideoEncoder under Media2 or AudioSourceConfiguration under Media, and records the token
        /// and name. Metadata keeps only a non-empty token. Only the first configuration of each
        /// kind per device is stored.
        /// </summary>
        private void ParseGetProfilesConfigurations(Device device, ProfileInfo profileInfo, XmlNode node, string nodeNamePrefix, string nodeNamePostfix = "")
        {
            XmlNode attribute = null;
            string token = "";
            if (node.LocalName == nodeNamePrefix + "Source" + nodeNamePostfix)
            {
                attribute = node.Attributes.GetNamedItem("token");
                if (attribute != null)
                {
                    token = attribute.Value;
                }

                SourceConfiguration sc = new OnvifSettingsMediaProfiles.SourceConfiguration(token);
                if (!profileInfo.SourceConfigurationByDevice.ContainsKey(device))
                {
                    profileInfo.SourceConfigurationByDevice.Add(device, sc);
                }

                // Reading stops at SourceToken, so a Name that follows it is not taken.
                foreach (XmlNode subChildNode in node.ChildNodes)
                {
                    if (subChildNode.LocalName == "Name")
                    {
                        sc.Name = subChildNode.InnerText;
                    }
                    else if (subChildNode.LocalName == "SourceToken")
                    {
                        sc.SourceToken = subChildNode.InnerText;
                        break;
                    }
                }
            }
            else if (node.LocalName == nodeNamePrefix + "Encoder" + nodeNamePostfix)
            {
                attribute = node.Attributes.GetNamedItem("token");
                if (attribute != null)
                {
                    token = attribute.Value;
                }

                EncoderConfiguration ec = new EncoderConfiguration(token);
                if (!profileInfo.EncoderConfigurationByDevice.ContainsKey(device))
                {
                    profileInfo.EncoderConfigurationByDevice.Add(device, ec);
                }

                foreach (XmlNode subChildNode in node.ChildNodes)
                {
                    if (subChildNode.LocalName == "Name")
                    {
                        ec.Name = subChildNode.InnerText;
                        break;
                    }
                }
            }
            else if (node.LocalName == "Metadata" + nodeNamePostfix)
            {
                attribute = node.Attributes.GetNamedItem("token");
                if (attribute != null)
                {
                    token = attribute.Value;
                    if (!string.IsNullOrEmpty(token) && !profileInfo.MetadataTokenByDevice.ContainsKey(device))
                    {
                        profileInfo.MetadataTokenByDevice.Add(device, token);
                    }
                }
            }
        }


        /// <summary>
        /// Runs after every edit. When the edited key is one of the given detail IDs, the profile
        /// name, video source and video encoder selectors are disabled.
        /// </summary>
        private void CheckDisableProfileConfiguration(string cid, string[] cids)
        {
            foreach (string tmpCID in cids)
            {
                if (cid == tmpCID)
                {
                    GetSlave(CIDs.ProfileName).AlwaysDisabled = true;
                    GetSlave(CIDs.VideoSource).AlwaysDisabled = true;
                    GetSlave(CIDs.VideoEncoder).AlwaysDisabled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true only when the page had unsaved changes and the user chose to save; the save
        /// then runs and the caller keeps the old selection. Answering No clears the changed flag
        /// and lets the caller switch.
        /// </summary>
        private bool ShallSaveValues()
        {
            if (!m_onvifBaseControl.IDynControl.IsValueChanged)
                return false;

            DialogResult result = TopMostMessageBox.Show(
                tr("Settings for profile contain unsaved changes.") + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result != DialogResult.Yes)
            {
                m_onvifBaseControl.SetValueChanged(false);
                return false;
            }
            ParentSaveValues();
            return true;
        }

        protected virtual void ShowHideControls()
        {
        }

        protected virtual void AddProfile()
        {
        }

        protected virtual void RemoveProfile()
        {
        }

        protected virtual void AddMetadata()
        {
        }

        protected virtual void RemoveMetadata()
        {
        }

        /// <summary>
        /// Shared callback for every load, with the stage choosing the handler. A failure shows the
        /// errors gathered by RWError and returns false.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            if (successful)
            {
                switch (m_valuesReceivedStageEn)
                {
                    case ValuesReceivedStageEn.Basic:
                        SetReceivedValues();
                        break;
                    case ValuesReceivedStageEn.CompatibleConfigurations:
                        // The stage drops to None before the handler runs, so a handler can set a
                        // new stage for a follow-up request without it being overwritten.
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        SetCompatibleConfigurations();
                        break;
                    case ValuesReceivedStageEn.VideoEncoderConfigurationOptions:
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        SetVideoProfileValuesVideoEncoderConfigurationOptions();
                        break;
                    case ValuesReceivedStageEn.AudioEncoderConfigurationOptions:
                        m_valuesReceivedStageEn = ValuesReceivedStageEn.None;
                        SetAudioProfileValuesVideoEncoderConfigurationOptions();
                        break;
                }
                return true;
            }
            else
            {
                SetErrorMessageInAllGroups(m_errorMessage);
                return false;
            }
        }

        /// <summary>
        /// On a failed save the collected errors are shown and the page's changed flag is cleared.
        /// </summary>
        public override void OnValuesSaved(bool successful)
        {
            if (!successful)
            {
                SetErrorMessageInAllGroups(m_errorMessage);
                m_onvifBaseControl.SetValueChanged(false);
            }
        }

        /// <summary>
        /// Every response is offered to the creation dialog, the save task and the metadata
        /// handler. When the save task reaches Done, the detail settings are saved through
        /// SaveEncoderConfiguration. Removing a configuration tagged Type=Metadata schedules a
        /// reload.
        /// </summary>
        public override void SetValue(string id, Object val, ValueOptions vo)
        {
            if (m_createProfileRunning && m_createProfileDialog != null)
            {
                m_createProfileDialog.ValueResponse(id, val, vo);
            }
            if (m_profileConfigurationSaveTask.CheckProgress(id) == ProfileConfigurationSaveTask.StatusEn.Done)
            {
                SaveEncoderConfiguration();
            }

            if (id.EndsWith("GetMetadataConfigurations"))
            {
                ResponseGetMetadataConfigurations(id, vo);
            }
            if (id == "onvif:/Media/RemoveMetadataConfiguration" || id == "onvif:/Media2/RemoveConfiguration")
            {
                if (vo.Tag != null && vo.Tag.ToString() == "Type=Metadata")
                {
                    m_reloadTimer.Start();
                }
            }
        }

        /// <summary>
        /// Handles write confirmations. Deleting a profile schedules a reload unless a profile is
        /// being created, and so does adding a configuration tagged Type=Metadata. Each
        /// confirmation is then offered to the dialog and to the save task.
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            switch (id)
            {
                case "onvif:/Media/DeleteProfile":
                case "onvif:/Media2/DeleteProfile":
                    if (!m_createProfileRunning)
                        m_reloadTimer.Start();
                    break;
                case "onvif:/Media/AddMetadataConfiguration":
                case "onvif:/Media2/AddConfiguration":
                    if (vo.Tag != null && vo.Tag.ToString() == "Type=Metadata")
                    {
                        m_reloadTimer.Start();
                    }
                    break;
            }
            if (m_createProfileRunning && m_createProfileDialog != null)
            {
                m_createProfileDialog.ValueResponse(id, null, vo);
            }

            if (m_profileConfigurationSaveTask.CheckProgress(id) == ProfileConfigurationSaveTask.StatusEn.Done)
            {
                SaveEncoderConfiguration();
            }
        }

        /// <summary>
        /// A failed metadata read goes to the metadata handler and counts as handled, returning
        /// true. Other errors are passed to the dialog, their messages are collected for display,
        /// and false is returned.
        /// </summary>
        public override bool RWError(string id, ValueOptions vo)
        {
            if (id.EndsWith("GetMetadataConfigurations"))
            {
                ResponseGetMetadataConfigurations(id, vo);
                return true;
            }
            if (m_createProfileRunning && m_createProfileDialog != null)
            {
                m_createProfileDialog.ValueResponse(id, null, vo);
            }

            if (!string.IsNullOrEmpty(vo.ErrorMessage))
                m_errorMessage.Add(vo.ErrorMessage);
            
            return false;
        }

        /// <summary>
        /// Does nothing while the parent is frozen. Otherwise it stops the timer so it fires once,
        /// then resets and reloads from the devices.
        /// </summary>
        private void ReloadTimerEventProcessor(Object myObject,
                                                ElapsedEventArgs myEventArgs)
        {
            if (m_onvifBaseControl.IDynControl.State == ControlState.Freeze)
                return;

            if (m_reloadTimer != null)
                m_reloadTimer.Stop();

            Reset();
            LoadValues();
        }

        /// <summary>
        /// Hook for metadata configuration responses, both successful and failed; it is empty here.
        /// </summary>
        protected virtual void ResponseGetMetadataConfigurations(string id, ValueOptions vo)
        {

        }
        #endregion Base class methods

        #endregion Methods
    }
}
