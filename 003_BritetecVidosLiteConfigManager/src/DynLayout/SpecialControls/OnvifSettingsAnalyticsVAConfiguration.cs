using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Class for the setting of an ONVIF device's video analytics configuration.
    /// </summary>
    public class OnvifSettingsAnalyticsVAConfiguration : OnvifSettingsAnalytics
    {
        #region Variables

        /// <summary>
        /// An list with changed video analytics configurations.
        /// </summary>
        private Dictionary<int, string> m_changedVAConfigurations = new Dictionary<int, string>();

        #endregion

        #region Override Functions

        /// <summary>
        /// Changes the control's state in dependency of the given index.
        /// </summary>
        /// <param name="iDynControl">The control which state will be changed depending on the index of the control given with the parameter "index". E.g.: an index
        /// control "Channel" will change the state of a control with the index "Next video source", "Previous video source", "Next audio source", "Previous audio source"
        /// or "Audio Recording Setting"</param>
        /// <param name="action">The action, which was triggered to change the index's value. Use this parameter to react only if the index was changed by a certain event,
        /// e.g. if the event was triggered by a mouse wheel action then the control's state will be changed.</param>
        /// <param name="cancelEventArgs">Allow or Reject index value change action.</param>
        public override void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            // If this settings object is not completely initiliazed or no valid
            // control is passed, return.
            if (m_indexControlLocked || iDynControl == null)
            {
                // While the index control is locked during initialization, index changes must not
                // trigger a save.
                return;
            }

            // Save values only, the available values have already been set up.
            ShallSaveValues();
            return;
        }

        /// <summary>
        /// Indicates a change of a control's value.
        /// </summary>
        /// <param name="iDynControl">The control which triggered the value changed event or null.</param>
        /// <param name="key">The key which determines how to handle the change of the value.</param>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(key))
            {
                // Without an explicit key, the target is derived from the control ID, which
                // carries both the profile index and the setting name.
                key = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            }

            CmTarget oCmTarget = ControlManagerTools.Parse(key);

            switch (oCmTarget.Name)
            {
                case "VAConfiguration":
                    // The control's own change flag is cleared because the change is tracked here
                    // per profile instead; only the base control is marked as changed so that
                    // saving is offered.
                    iDynControl.IsValueChanged = false;
                    m_onvifBaseControl.SetValueChanged(true);

                    // Keyed by profile index, so repeated changes on the same profile keep only
                    // the latest token. Only the last selection per profile is sent on save.
                    if (!m_changedVAConfigurations.ContainsKey(oCmTarget.Index))
                    {
                        m_changedVAConfigurations.Add(oCmTarget.Index, iDynControl.ValueString);
                    }
                    else
                    {
                        m_changedVAConfigurations[oCmTarget.Index] = iDynControl.ValueString;
                    }
                    break;

                // Event message controls are shown only. Their change flag is cleared so they
                // never mark the panel as modified.
                case "EventMessage":
                    iDynControl.IsValueChanged = false;
                    break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the identification string of the settings.
        /// </summary>
        public static string SettingsID
        {
            get { return "AnalyticsVAConfiguration"; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The reference to the base control.</param>
        public OnvifSettingsAnalyticsVAConfiguration(OnvifBaseControl parent) : base(parent)
        {
            // This mode selects which layout the base control loads for this panel.
            m_onvifBaseControl.Mode = "video_analytics_configuration";
        }

        /// <summary>
        /// Resets all values to display the values of the first device.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Pending selections are dropped so changes made for a previous device are not sent to
            // the next one.
            m_changedVAConfigurations.Clear();
        }

        /// <summary>
        /// Initializes all image video analytics configuration controls that are located on the control panel
        /// with their respective value data.
        /// </summary>
        protected override void InitVideoAnalyticsConfigurationControls()
        {
            // Add available image settings for each profile.
            ValueMapCreator oVideoAnalyticsConfigurationValueMap = new ValueMapCreator();

            int iProfileIndex = 0;

            // One placeholder entry per profile, holding just its index, keeps the shared value
            // map from matching one profile's value to another profile's index.
            foreach (Profile oProfile in m_profiles)
            {
                // Add "dummy" item to prevent re-detecting of loaded values.
                // Else if the first compatible value to index 0 matches index 1 and the second profile's value matches index 0 the
                // detected value would be index 1 even index 0 is the value of the second profile.
                oVideoAnalyticsConfigurationValueMap.Add(iProfileIndex.ToString());
                iProfileIndex++;
            }

            List<AttributeInfo> attributeInfoList = m_onvifBaseControl.IControlManager.GetRegistredAttibutes("ValmapConfigurations");

            if (attributeInfoList != null)
            {
                foreach (AttributeInfo attrInfo in attributeInfoList)
                {
                    if (attrInfo.AttributeName == "valuemap")
                    {
                        // Only the first registered value map attribute is set; any later ones are
                        // ignored.
                        attrInfo.TargetIDynControl.SetAttribute(attrInfo.AttributeName, oVideoAnalyticsConfigurationValueMap.Create());
                        break;
                    }
                }
            }

            // Profile indices must follow the order of m_profiles exactly.
            // AddVideoAnalyticsConfigurations resolves the stored index back to a profile through
            // the same list.
            iProfileIndex = 0;

            foreach (Profile oProfile in m_profiles)
            {
                GetSlave(ControlManagerTools.ComposeTarget(iProfileIndex, "ProfileName")).ValueString = oProfile.Name;
                InitSetComboBoxVAConfigurationControls(GetSlave(ControlManagerTools.ComposeTarget(iProfileIndex, "VAConfiguration")), oProfile);

                iProfileIndex++;
            }

            // Init is completed.
            m_init = false;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Initializes the video analytics configuration combo boxes and sets their selected values.
        /// </summary>
        /// <param name="vaConfiguration">The video analytics configuration drop down box.</param>
        /// <param name="profile">The profile.</param>
        private void InitSetComboBoxVAConfigurationControls(IDynControl vaConfiguration, Profile profile)
        {
            vaConfiguration.Reset();
            string strValue = "";

            // Add available image settings for each profile.
            ValueMapCreator oVideoAnalyticsConfigurationValueMap = new ValueMapCreator();

            // If the device reports no compatible list, the box offers only the configuration
            // currently assigned. If there is neither, the control is left reset with no value
            // map.
            if (profile.CompatibleVideoAnalyticsConfigurations.Count > 0)
            {
                foreach (KeyValuePair<string, OnvifSettingsAnalytics.CompatibleVideoAnalyticsConfiguration> oPair in profile.CompatibleVideoAnalyticsConfigurations)
                {
                    oVideoAnalyticsConfigurationValueMap.Add(oPair.Value.Name, oPair.Value.Token);

                    if ((profile.VideoAnalyticsConfiguration != null) && (profile.VideoAnalyticsConfiguration.Token == oPair.Value.Token))
                    {
                        // The selection stays empty if the current configuration is not among the
                        // compatible ones.
                        strValue = oPair.Value.Token;
                    }
                }
            }
            else
            {
                if (profile.VideoAnalyticsConfiguration != null)
                {
                    oVideoAnalyticsConfigurationValueMap.Add(profile.VideoAnalyticsConfiguration.Name, profile.VideoAnalyticsConfiguration.Token);
                    strValue = profile.VideoAnalyticsConfiguration.Token;
                }
                else
                {
                    return;
                }
            }

            vaConfiguration.SetAttribute("valuemap", oVideoAnalyticsConfigurationValueMap.Create());

            if (!string.IsNullOrEmpty(strValue))
            {
                vaConfiguration.ValueString = strValue;
            }
            else
            {
                vaConfiguration.ValueString = "";
            }

            // An empty value map leaves nothing to choose, so the box is kept disabled permanently
            // rather than only until the next state change.
            if (oVideoAnalyticsConfigurationValueMap.GetItemsCount() == 0)
            {
                vaConfiguration.AlwaysDisabled = true;
            }
        }

        #endregion

        #region Virual Control Panel Handling

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="parent">The reference of the parent control.</param>
        /// <returns></returns>
        static public IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsAnalyticsVAConfiguration(parent);
        }

        /// <summary>
        /// Saves the values.
        /// </summary>
        public override void SaveValues()
        {
            // Only profiles changed since the last reset are written; unchanged assignments
            // produce no requests.
            AddVideoAnalyticsConfigurations();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the specified video analytics configurations.
        /// </summary>
        private void AddVideoAnalyticsConfigurations()
        {
            // Requests go only to the first device, even when several are selected.
            if (Devices == null || Devices.Count() == 0)
            {
                return;
            }

            IDevice oDevice = Devices.First();

            List<DeviceValueRequest> deviceValueRequestList = new List<DeviceValueRequest>();

            foreach (KeyValuePair<int, string> valuePair in m_changedVAConfigurations)
            {
                // A recorded index can point past the current profile list if the profiles were
                // reloaded after the selection was made. Such entries are dropped rather than
                // throwing on the list access below.
                if (valuePair.Key >= m_profiles.Count)
                {
                    continue;
                }

                Profile oProfile = m_profiles[valuePair.Key];

                // Only profiles that listed compatible configurations get a request. A profile
                // whose box was filled from its current configuration alone is never written back.
                if (oProfile == null || oProfile.CompatibleVideoAnalyticsConfigurations.Count == 0)
                {
                    continue;
                }

                OnvifOperationAttachment onvifOperationAttachment = new OnvifOperationAttachment();

                // Add profile video analytics configurations.
                if (m_serviceVersionMedia == ServiceEn.Media)
                {
                    // Add profile video analytics configurations.
                    onvifOperationAttachment.Add("ProfileToken", oProfile.Token);
                    onvifOperationAttachment.Add("ConfigurationToken", valuePair.Value);

                    // With the older media service, analytics has its own dedicated operation that
                    // takes the two tokens directly.
                    deviceValueRequestList.Add(new DeviceValueRequest("onvif:/Media/AddVideoAnalyticsConfiguration", onvifOperationAttachment));
                }
                else if (m_serviceVersionMedia == ServiceEn.Media2)
                {
                    // Add profile analytics configurations.
                    string strPrefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);

                    onvifOperationAttachment.Add("ProfileToken", oProfile.Token);
                    // Media2 uses a single AddConfiguration call for every configuration type. The
                    // configuration is passed as Type and Token child elements, built with the
                    // service's namespace prefix. For example, "Analytics" plus the chosen token.
                    onvifOperationAttachment.Add("Configuration", OnvifTools.CreateStringXMLNode(strPrefix, "Type", "Analytics")
                                                                + OnvifTools.CreateStringXMLNode(strPrefix, "Token", valuePair.Value));

                    deviceValueRequestList.Add(new DeviceValueRequest("onvif:/Media2/AddConfiguration", onvifOperationAttachment));
                }
            }

            if (deviceValueRequestList.Count > 0)
            {
                Dictionary<IDevice, List<DeviceValueRequest>> deviceValuesRequestDictionary = new Dictionary<IDevice, List<DeviceValueRequest>>();

                deviceValuesRequestDictionary.Add(oDevice, deviceValueRequestList);
                // The requests are sent one after another in list order, so the profiles are
                // updated in dictionary enumeration order.
                m_onvifBaseControl.SaveValuesSequential(deviceValuesRequestDictionary);
            }
        }

        #endregion
    }
}
