/*
 * Runs a three-step wizard that creates a media profile on one or more ONVIF devices and attaches
 * a video source, a video encoder and, when PTZ is offered, a PTZ configuration to it. Each Next
 * click sends one device request through the loadValues or loadValuesByPathList events. The host
 * passes the replies back into ValueResponse, which reads the cached response nodes and either
 * fills the next step or starts the next request. The steps must run in order, because each reply
 * supplies the profile token or the choices for the next request. If the dialog closes without OK
 * after the profile exists, FormClosing deletes that profile on every device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.Controls;
using System.Collections;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Controls.MediaProfiles
{
    public partial class CreateProfileDialog : Form
    {
        /// <summary>
        /// Holds one configuration parsed from a response. All three strings start as "", so the
        /// Length checks on them never meet null.
        /// </summary>
        public class VideoSource
        {
            public string Token = "";
            public string Name = "";
            public string SourceToken = "";

            public VideoSource()
            {
            }

            public VideoSource(string token, string name)
            {
                Token = token;
                Name = name;
            }
        }
        /// <summary>
        /// Every request built in this class is sent to each device in this list. The loops that
        /// read it cast each entry to Device, so an IDevice of another type would throw
        /// InvalidCastException there.
        /// </summary>
        private List<IDevice> m_devices = new List<IDevice>();
        private ServiceEn m_serviceVersionMedia;
        /// <summary>
        /// Gives "Media" or "Media2" without the "onvif:/" prefix. This is the form
        /// GetServiceOperationNode paths use, while request ids carry the prefix.
        /// </summary>
        private string MediaVersionString { get { return "Media" + (m_serviceVersionMedia == ServiceEn.Media2 ? "2" : ""); } }
        /// <summary>
        /// Starts at ProfileName, the first enum value. Only m_buttonNextOK_Click moves it forward.
        /// </summary>
        WizardStepEnum m_wizardStep;
        /// <summary>
        /// True only while the constructor runs, so TextChanged from setting the default name does
        /// not run CheckEnableControls before the explicit call at the end.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// Stays true while a combo is being filled, because adding items and setting SelectedIndex
        /// raise SelectedIndexChanged. If filling finds no items it is left true, and the dialog
        /// closes anyway.
        /// </summary>
        private bool m_comboBoxVideoSourceConfigurationInit = true;
        private bool m_comboBoxVideoEncoderConfigurationInit = true;
        /// <summary>
        /// Set once a CreateProfile reply carries a token. From then on, a close without
        /// DialogResult.OK deletes the profile again.
        /// </summary>
        private bool m_profileCreated = false;
        /// <summary>
        /// Names that already exist. The name step refuses any text found in this set.
        /// </summary>
        private HashSet<string> m_profileNames;
        /// <summary>
        /// Token of the profile being built. Every Add request and the rollback delete use it.
        /// </summary>
        private string m_profileToken = "";
        private string m_ptzConfigurationToken = "";
        /// <summary>
        /// Remembers which kind Save last added. Media2 answers all three kinds under the one id
        /// "onvif:/Media2/AddConfiguration", so ValueResponse needs this to tell which step just
        /// finished.
        /// </summary>
        private string m_addConfigurationType = "";
        /// <summary>
        /// Decides whether a PTZ configuration is read and added after the encoder step, or whether
        /// the dialog closes right away.
        /// </summary>
        private bool m_createPTZ = false;
        /// <summary>
        /// Video source configurations per device, filled from the get-configurations reply and
        /// read when the source combo is filled.
        /// </summary>
        private Dictionary<IDevice, List<VideoSource>> m_videoSourceConfigurations = new Dictionary<IDevice, List<VideoSource>>();

        /// <summary>
        /// Passes the text to Translator.Translate with this dialog's context name.
        /// </summary>
        private String tr(String text) { return Translator.Translate("CreateProfileDialog", text); }

        /// <summary>
        /// Raised with one request list per device. The host is expected to send them and report
        /// each result through ValueResponse.
        /// </summary>
        public delegate void LoadValuesDelegate(Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice);
        public event LoadValuesDelegate loadValues;
        /// <summary>
        /// Raised with plain operation paths and no attachment or device map. Only the PTZ
        /// configuration read uses it.
        /// </summary>
        public delegate void LoadValuesByPathListDelegate(List<String> pathList);
        public event LoadValuesByPathListDelegate loadValuesByPathList;
        /// <summary>
        /// The order matches the button's progress. PTZConfiguration is never assigned here, and
        /// Save only marks that the last button step has run.
        /// </summary>
        public enum WizardStepEnum
        {
            ProfileName,
            VideoSourceConfiguration,
            VideoEncoderConfiguration,
            PTZConfiguration,
            Save
        }

        /// <summary>
        /// Translates the texts the designer set, copies the devices and proposes a default profile
        /// name. The Next button state is computed before m_init is cleared.
        /// </summary>
        public CreateProfileDialog(IEnumerable<IDevice> devices, HashSet<string> profileNames, ServiceEn serviceVersionMedia)
        {
            InitializeComponent();
            Text = tr("Add Profile");
            m_labelProfileName.Text = tr("Profile name");
            m_labelVideoSourceConfiguration.Text = tr("Video source configuration");
            m_labelVideoEncoderConfiguration.Text = tr("Video encoder configuration");
            m_buttonNextOK.Text = tr("Next >");
            m_buttonCancel.Text = tr("Cancel");
            this.BackColor = ColorScheme.DialogBackgroundColor;
            foreach (IDevice device in devices)
            {
                m_devices.Add(device);
                // Overwritten for each device, so after the loop it reflects only the last device
                // in the sequence. With no devices it stays false.
                m_createPTZ = device.OnvifDeviceClass.ServiceAvailable(ServiceEn.PTZ);
            }
            m_profileNames = profileNames;
            m_serviceVersionMedia = serviceVersionMedia;
            // Builds the default name from the translated "New profile" and the existing names,
            // then selects it so that typing replaces it.
            m_textBoxProfileName.Text = StringTools.GetCreateUniqueString(tr("New profile"), profileNames, ' ');
            m_textBoxProfileName.SelectAll();
            CheckEnableControls();
            m_init = false;
        }

        /// <summary>
        /// Enables Next only when the current step has a valid choice. For the Save step there is
        /// no case, so the button keeps the disabled state set by the click handler.
        /// </summary>
        private void CheckEnableControls()
        {
            switch (m_wizardStep)
            {
                case WizardStepEnum.ProfileName:
                    // For example, if the text is "New profile" and that name is already in
                    // m_profileNames, Next stays disabled. Empty text also disables it.
                    m_buttonNextOK.Enabled = m_textBoxProfileName.Text.Length > 0 && !m_profileNames.Contains(m_textBoxProfileName.Text);
                    break;
                case WizardStepEnum.VideoSourceConfiguration:
                    m_buttonNextOK.Enabled = m_comboBoxVideoSourceConfiguration.Text.Length > 0;
                    break;
                case WizardStepEnum.VideoEncoderConfiguration:
                    m_buttonNextOK.Enabled = m_comboBoxVideoEncoderConfiguration.Text.Length > 0;
                    break;
            }
        }

        /// <summary>
        /// Reads the cached CreateProfile reply of the given device. It returns the token attribute
        /// of a Profile child or the text of a Token child, whichever comes first, and "" if
        /// neither is present or there is no cached reply.
        /// </summary>
        private string GetTokenOfCreatedProfile(IDevice device)
        {
            XmlNode node = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/CreateProfile", false, true);
            if (node == null)
            {
                return "";
            }
            // The two shapes cover both reply forms. A Media reply carries a Profile element with
            // a token attribute, and a Media2 reply carries a Token element.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.LocalName == "Profile")
                {
                    XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                    if (attribute != null)
                    {
                        return attribute.Value;
                    }
                }
                else if (childNode.LocalName == "Token")
                {
                    return childNode.InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// Sends one path-only request through loadValuesByPathList. With no subscriber nothing is
        /// sent, and the wizard then waits with no reply.
        /// </summary>
        private void LoadValue(string serviceOperation)
        {
            List<string> pathList = new List<string>();
            pathList.Add(serviceOperation);
            if (loadValuesByPathList != null)
            {
                loadValuesByPathList(pathList);
            }
        }

        /// <summary>
        /// Sends the same operation and attachment to every device through loadValues. All devices
        /// share one attachment instance.
        /// </summary>
        private void LoadValue(string serviceOperation, DeviceValueRequest.IAttachment attachment)
        {
            Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
            foreach (Device device in m_devices)
            {
                List<DeviceValueRequest> deviceValueRequestList = new List<DeviceValueRequest>();
                deviceValueRequestList.Add(new DeviceValueRequest(serviceOperation, attachment, null));
                deviceValueRequestByDevice.Add(device, deviceValueRequestList);
            }
            if (loadValues != null)
            {
                loadValues(deviceValueRequestByDevice);
            }
        }

        /// <summary>
        /// Builds and sends the Add request for the chosen configuration type. Media uses a
        /// dedicated operation per type with a ConfigurationToken. Media2 uses AddConfiguration
        /// with a Configuration value made of Type and Token XML nodes.
        /// </summary>
        private void Save(string configurationType)
        {
            ComboBoxItem token;
            OnvifOperationAttachment attachment = new OnvifOperationAttachment();
            string prefix = OnvifServiceCollection.GetPrefix(m_serviceVersionMedia);
            // Recorded before the early returns below, so it names the latest attempt even when no
            // request goes out.
            m_addConfigurationType = configurationType;

            switch (configurationType)
            {
                case "VideoSource":
                    token = (ComboBoxItem)m_comboBoxVideoSourceConfiguration.SelectedItem;
                    // A missing selection, or an item whose Tag token is empty, sends nothing and
                    // leaves the wizard on the current step.
                    if (token == null || token.Tag == null || token.Tag.ToString().Length == 0)
                    {
                        return;
                    }
                    attachment.Add("ProfileToken", m_profileToken);
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        attachment.Add("ConfigurationToken", token.Tag.ToString());
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        // The Type node carries configurationType itself, here "VideoSource",
                        // followed by the token. The two node strings are joined into one
                        // attachment value.
                        attachment.Add("Configuration", OnvifTools.CreateStringXMLNode(prefix, "Type", configurationType) + OnvifTools.CreateStringXMLNode(prefix, "Token", token.Tag.ToString()));
                    }
                    // The id chosen here is the one ValueResponse later receives, and it decides
                    // which branch handles the result.
                    LoadValue(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/AddVideoSourceConfiguration" : "onvif:/Media2/AddConfiguration", attachment);
                    break;
                case "VideoEncoder":
                    token = (ComboBoxItem)m_comboBoxVideoEncoderConfiguration.SelectedItem;
                    if (token == null || token.Tag == null || token.Tag.ToString().Length == 0)
                    {
                        return;
                    }
                    attachment.Add("ProfileToken", m_profileToken);
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        attachment.Add("ConfigurationToken", token.Tag.ToString());
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        attachment.Add("Configuration", OnvifTools.CreateStringXMLNode(prefix, "Type", configurationType) + OnvifTools.CreateStringXMLNode(prefix, "Token", token.Tag.ToString()));
                    }
                    LoadValue(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/AddVideoEncoderConfiguration" : "onvif:/Media2/AddConfiguration", attachment);
                    break;
                // Unlike the combo steps, this takes the token that ParseAddPTZConfiguration
                // found. ParseAddPTZConfiguration only calls Save when that token is not empty.
                case "PTZ":
                    attachment.Add("ProfileToken", m_profileToken);
                    if (m_serviceVersionMedia == ServiceEn.Media)
                    {
                        attachment.Add("ConfigurationToken", m_ptzConfigurationToken);
                    }
                    else if (m_serviceVersionMedia == ServiceEn.Media2)
                    {
                        attachment.Add("Configuration", OnvifTools.CreateStringXMLNode(prefix, "Type", configurationType) + OnvifTools.CreateStringXMLNode(prefix, "Token", m_ptzConfigurationToken));
                    }
                    LoadValue(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/AddPTZConfiguration" : "onvif:/Media2/AddConfiguration", attachment);
                    break;
            }
        }

        /// <summary>
        /// Appends an item for every parsed source of every device, in device order, without
        /// clearing earlier items. It returns false when nothing was added, and the caller then
        /// closes the dialog.
        /// </summary>
        private bool InitComboBoxVideoSourceConfigurations()
        {
            m_comboBoxVideoSourceConfigurationInit = true;
            foreach (IDevice device in m_devices)
            {
                List<VideoSource> videoSources = null;
                // Devices that had no cached reply have no dictionary entry and are skipped.
                if (m_videoSourceConfigurations.TryGetValue(device, out videoSources) && videoSources != null && videoSources.Count > 0)
                {
                    foreach (VideoSource videoSource in videoSources)
                    {
                        m_comboBoxVideoSourceConfiguration.Items.Add(new ComboBoxItem(videoSource.Name, videoSource.Token));
                    }
                }
            }
            // Selecting the first item gives the combo text, so Next can be enabled as soon as the
            // list is filled.
            if (m_comboBoxVideoSourceConfiguration.Items.Count > 0)
            {
                m_comboBoxVideoSourceConfiguration.SelectedIndex = 0;
            }
            else
            {
                return false;
            }
            m_comboBoxVideoSourceConfigurationInit = false;
            return true;
        }

        /// <summary>
        /// Reads each device's cached encoder-configuration reply directly and adds one item per
        /// Configurations element that has both a name and a token. Entries missing either are
        /// logged and left out.
        /// </summary>
        private bool InitComboBoxVideoEncoderConfigurations()
        {
            m_comboBoxVideoEncoderConfigurationInit = true;
            foreach (IDevice device in m_devices)
            {
                XmlNode node = null;
                // Media asks for configurations compatible with the profile, while Media2 uses the
                // plain list operation. The path must match the request that
                // ValueResponseAddVideoSourceConfiguration sent.
                switch (m_serviceVersionMedia)
                {
                    case ServiceEn.Media:
                        node = device.OnvifDeviceClass.GetServiceOperationNode("Media/GetCompatibleVideoEncoderConfigurations", false, true);
                        break;
                    case ServiceEn.Media2:
                        node = device.OnvifDeviceClass.GetServiceOperationNode("Media2/GetVideoEncoderConfigurations", false, true);
                        break;
                }
                if (node != null)
                {
                    List<VideoSource> videoSources = new List<VideoSource>();
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.LocalName == "Configurations")
                        {
                            string token = "";
                            XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                            if (attribute != null)
                            {
                                token = attribute.Value;
                            }
                            else
                            {
                                CmLog.Log(LoggingType.Error, "CreateProfileDialog.InitComboBoxVideoEncoderConfiguration: Configurations token not found.");
                            }
                            string name = "";
                            foreach (XmlNode childNode2 in childNode.ChildNodes)
                            {
                                if (childNode2.LocalName == "Name")
                                {
                                    name = childNode2.InnerText;
                                }
                            }
                            if (name.Length == 0)
                            {
                                CmLog.Log(LoggingType.Error, "CreateProfileDialog.InitComboBoxVideoEncoderConfiguration: Configurations name not found.");
                            }
                            // For example, an element with token attribute "enc1" but no Name
                            // child logs the missing name and adds no item.
                            if (name.Length > 0 && token.Length > 0)
                            {
                                m_comboBoxVideoEncoderConfiguration.Items.Add(new ComboBoxItem(name, token));
                            }
                        }
                    }
                }
            }
            if (m_comboBoxVideoEncoderConfiguration.Items.Count > 0)
            {
                m_comboBoxVideoEncoderConfiguration.SelectedIndex = 0;
            }
            else
            {
                return false;
            }
            m_comboBoxVideoEncoderConfigurationInit = false;
            return true;
        }

        /// <summary>
        /// Sends CreateProfile with the typed name to every device. The token used afterwards comes
        /// from the reply, not from this method.
        /// </summary>
        private void CreateProfile()
        {
            // For Media, a locally made token is sent with the request. Media2 sends only the name
            // and leaves the token to the device. In both cases ValueResponse replaces
            // m_profileToken with the token read from the reply.
            if (m_serviceVersionMedia == ServiceEn.Media)
            {
                m_profileToken = OnvifTools.CreateUniqueToken("");
            }
            Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
            OnvifOperationAttachment attachment = new OnvifOperationAttachment();
            attachment.Add("Name", m_textBoxProfileName.Text);
            if (m_serviceVersionMedia == ServiceEn.Media)
            {
                attachment.Add("Token", m_profileToken);
            }
            foreach (Device device in m_devices)
            {
                List<DeviceValueRequest> deviceValueRequestList = new List<DeviceValueRequest>();
                deviceValueRequestList.Add(new DeviceValueRequest(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/CreateProfile" : "onvif:/Media2/CreateProfile", attachment, null));
                deviceValueRequestByDevice.Add(device, deviceValueRequestList);
            }
            if (loadValues != null)
            {
                loadValues(deviceValueRequestByDevice);
            }
        }

        /// <summary>
        /// Clears dict and fills it again from each device's cached reply at the given path. It
        /// keeps only Configurations that have a Name. The token may stay "", and Save then refuses
        /// such an item.
        /// </summary>
        private void ParseVideoSourceConfigurations(Dictionary<IDevice, List<VideoSource>> dict, string serviceOperation)
        {
            dict.Clear();
            foreach (Device device in m_devices)
            {
                XmlNode node = device.OnvifDeviceClass.GetServiceOperationNode(serviceOperation, false, true);
                if (node != null)
                {
                    List<VideoSource> videoSources = new List<VideoSource>();
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.LocalName == "Configurations")
                        {
                            VideoSource videoSource = new VideoSource();
                            XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                            if (attribute != null)
                            {
                                videoSource.Token = attribute.Value;
                            }
                            foreach (XmlNode childNode2 in childNode.ChildNodes)
                            {
                                if (childNode2.LocalName == "Name")
                                {
                                    videoSource.Name = childNode2.InnerText;
                                }
                                else if (childNode2.LocalName == "SourceToken")
                                {
                                    videoSource.SourceToken = childNode2.InnerText;
                                }
                            }
                            if (videoSource.Name.Length > 0)
                            {
                                videoSources.Add(videoSource);
                            }
                        }
                    }
                    // Guards against adding the same device key twice if the device list holds it
                    // more than once.
                    if (!dict.ContainsKey(device))
                    {
                        dict.Add(device, videoSources);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the first PTZConfiguration with a token attribute, checking the devices in
        /// order and stopping at the first hit. It then adds that configuration to the profile. If
        /// none is found, no request is sent.
        /// </summary>
        private void ParseAddPTZConfiguration()
        {
            m_ptzConfigurationToken = "";
            foreach (Device device in m_devices)
            {
                XmlNode node = device.OnvifDeviceClass.GetServiceOperationNode("PTZ/GetConfigurations", false, true);
                if (node != null)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.LocalName == "PTZConfiguration")
                        {
                            XmlNode attribute = childNode.Attributes.GetNamedItem("token");
                            if (attribute != null)
                            {
                                m_ptzConfigurationToken = attribute.Value;
                                break;
                            }
                        }
                    }
                    // Leaves the device loop too, so a later device cannot replace the token
                    // already found.
                    if (m_ptzConfigurationToken.Length > 0)
                    {
                        break;
                    }
                }
            }
            if (m_ptzConfigurationToken.Length > 0)
            {
                Save("PTZ");
            }
        }

        /// <summary>
        /// Entry point for results of the requests raised by this dialog. id is the operation path
        /// that was sent, and vo.Error reports failure. Each success branch sends the next request
        /// or closes with OK. Each failure shows a message and closes without OK, which triggers
        /// the rollback in FormClosing.
        /// </summary>
        public void ValueResponse(string id, object val, ValueOptions vo)
        {
            switch (id)
            {
                case "onvif:/Media/CreateProfile":
                case "onvif:/Media2/CreateProfile":
                    bool showErrorMessage = false;
                    if (!vo.Error)
                    {
                        // Only the first device's reply is read for the token, and the same token
                        // is then used for every device.
                        m_profileToken = GetTokenOfCreatedProfile(m_devices[0]);
                        if (m_profileToken.Length > 0)
                        {
                            m_profileCreated = true;
                            // Marking the profile as created before asking for its source
                            // configurations means any later failure or Cancel deletes it.
                            LoadValue(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleVideoSourceConfigurations" : "onvif:/Media2/GetVideoSourceConfigurations", new OnvifOperationAttachment("ProfileToken", m_profileToken));
                        }
                        else
                        {
                            showErrorMessage = true;
                            CmLog.Log(LoggingType.Error, "CreateProfileDialog.ValueResponse: onvif:/" + MediaVersionString + "/CreateProfileResponse, token length is empty.");
                        }
                    }
                    else
                    {
                        showErrorMessage = true;
                    }
                    // Close here leaves DialogResult unset. When m_profileCreated is still false,
                    // FormClosing sends no delete.
                    if (showErrorMessage)
                    {
                        TopMostMessageBox.Show(tr("Could not create new profile."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }
                    break;
                // Parses the cached reply for the service version in use and then fills the combo.
                // An empty result closes the dialog just like a failed request.
                case "onvif:/Media/GetCompatibleVideoSourceConfigurations":
                case "onvif:/Media2/GetVideoSourceConfigurations":
                    if (!vo.Error)
                    {
                        switch (m_serviceVersionMedia)
                        {
                            case ServiceEn.Media:
                                ParseVideoSourceConfigurations(m_videoSourceConfigurations, "Media/GetCompatibleVideoSourceConfigurations");
                                break;
                            case ServiceEn.Media2:
                                ParseVideoSourceConfigurations(m_videoSourceConfigurations, "Media2/GetVideoSourceConfigurations");
                                break;
                        }
                        // CheckEnableControls runs only after a successful fill. For example, two
                        // sources on one device give two items, the first is selected, and Next is
                        // enabled.
                        if (InitComboBoxVideoSourceConfigurations())
                        {
                            CheckEnableControls();
                        }
                        else
                        {
                            TopMostMessageBox.Show(tr("Invalid compatible video source configurations."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Close();
                        }
                    }
                    else
                    {
                        TopMostMessageBox.Show(tr("Could not get video source configurations."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }
                    break;
                case "onvif:/Media/GetCompatibleVideoEncoderConfigurations":
                case "onvif:/Media2/GetVideoEncoderConfigurations":
                    if (!vo.Error)
                    {
                        if (InitComboBoxVideoEncoderConfigurations())
                        {
                            CheckEnableControls();
                        }
                        else
                        {
                            TopMostMessageBox.Show(tr("Invalid compatible video encoder configurations."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Close();
                        }
                    }
                    else
                    {
                        TopMostMessageBox.Show(tr("Could not get compatible video encoder configurations."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }
                    break;
                case "onvif:/Media/AddVideoSourceConfiguration":
                    ValueResponseAddVideoSourceConfiguration(!vo.Error);
                    break;
                case "onvif:/Media/AddVideoEncoderConfiguration":
                    ValueResponseAddVideoEncoderConfiguration(!vo.Error);
                    break;
                // This reply arrives only after the encoder was added while m_createPTZ was true.
                // The else branch covers m_createPTZ being false at that point.
                case "onvif:/PTZ/GetConfigurations":
                    if (!vo.Error)
                    {
                        if (m_createPTZ)
                        {
                            ParseAddPTZConfiguration();
                        }
                        else
                        {
                            CloseDlg();
                        }
                    }
                    else
                    {
                        TopMostMessageBox.Show(tr("Could not read PTZ configurations."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                    }
                    break;
                case "onvif:/Media/AddPTZConfiguration":
                    CloseDlg();
                    break;
                // Media2 uses one id for all Add requests, so the kind stored by Save selects the
                // handler.
                case "onvif:/Media2/AddConfiguration":
                    switch (m_addConfigurationType)
                    {
                        case "VideoSource":
                            ValueResponseAddVideoSourceConfiguration(!vo.Error);
                            break;
                        case "VideoEncoder":
                            ValueResponseAddVideoEncoderConfiguration(!vo.Error);
                            break;
                        case "PTZ":
                            CloseDlg();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves from the source step to the encoder step. On success it requests the encoder
        /// configurations for the new profile. On failure it closes, which rolls the profile back.
        /// </summary>
        private void ValueResponseAddVideoSourceConfiguration(bool success)
        {
            if (success)
            {
                LoadValue(m_serviceVersionMedia == ServiceEn.Media ? "onvif:/Media/GetCompatibleVideoEncoderConfigurations" : "onvif:/Media2/GetVideoEncoderConfigurations", new OnvifOperationAttachment("ProfileToken", m_profileToken));
            }
            else
            {
                TopMostMessageBox.Show(tr("Could not add video source configuration."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Finishes the encoder step. With PTZ enabled it asks for the PTZ configurations, and
        /// otherwise the wizard is done and closes with OK.
        /// </summary>
        private void ValueResponseAddVideoEncoderConfiguration(bool success)
        {
            if (success)
            {
                if (m_createPTZ)
                {
                    LoadValue("onvif:/PTZ/GetConfigurations");
                }
                else
                {
                    CloseDlg();
                }
            }
            else
            {
                TopMostMessageBox.Show(tr("Could not add video encoder configuration."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// DialogResult must be set to OK before Close, so FormClosing keeps the profile instead of
        /// deleting it.
        /// </summary>
        private void CloseDlg()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CreateProfileDialog_Shown(object sender, EventArgs e)
        {
            m_textBoxProfileName.Focus();
        }

        /// <summary>
        /// Deletes the profile on every device whenever the dialog closes without OK after creation
        /// succeeded, whether through Cancel, the window's close button or an error branch.
        /// </summary>
        private void CreateProfileDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK && m_profileCreated)
            {
                Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
                foreach (Device device in m_devices)
                {
                    List<DeviceValueRequest> deviceValueRequestList = new List<DeviceValueRequest>();
                    switch (m_serviceVersionMedia)
                    {
                        case ServiceEn.Media:
                            deviceValueRequestList.Add(new DeviceValueRequest("onvif:/Media/DeleteProfile", new OnvifOperationAttachment("ProfileToken", m_profileToken), null));
                            break;
                        case ServiceEn.Media2:
                            // Media2's DeleteProfile takes the token under "Token", while Media
                            // takes it under "ProfileToken".
                            deviceValueRequestList.Add(new DeviceValueRequest("onvif:/Media2/DeleteProfile", new OnvifOperationAttachment("Token", m_profileToken), null));
                            break;
                    }
                    deviceValueRequestByDevice.Add(device, deviceValueRequestList);
                }
                if (loadValues != null)
                {
                    loadValues(deviceValueRequestByDevice);
                }
            }
        }

        /// <summary>
        /// Checks the name on every edit once construction has finished.
        /// </summary>
        private void m_textBoxProfileName_TextChanged(object sender, EventArgs e)
        {
            if (!m_init)
            {
                CheckEnableControls();
            }
        }

        /// <summary>
        /// Ignores index changes raised while the combo is being filled.
        /// </summary>
        private void m_comboBoxVideoSourceConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_comboBoxVideoSourceConfigurationInit)
            {
                CheckEnableControls();
            }
        }

        private void m_comboBoxVideoEncoderConfiguration_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_comboBoxVideoEncoderConfigurationInit)
            {
                CheckEnableControls();
            }
        }

        /// <summary>
        /// Each click hides the finished step, shows the next panel, disables Next and sends that
        /// step's request. The reply then fills the next step and re-enables the button.
        /// </summary>
        private void m_buttonNextOK_Click(object sender, EventArgs e)
        {
            switch (m_wizardStep)
            {
                case WizardStepEnum.ProfileName:
                    m_wizardStep = WizardStepEnum.VideoSourceConfiguration;
                    m_panelStep1.Visible = false;
                    // Panel 2 is placed below the 88-pixel-high client area. Moving it to panel
                    // 1's Top, 12, brings it into view in the same spot.
                    m_panelStep2.Top = m_panelStep1.Top;
                    m_panelStep2.Visible = true;
                    m_buttonNextOK.Enabled = false;
                    CreateProfile();
                    break;
                case WizardStepEnum.VideoSourceConfiguration:
                    m_wizardStep = WizardStepEnum.VideoEncoderConfiguration;
                    m_panelStep2.Visible = false;
                    // Panel 3 also sits below the visible area and takes panel 1's place, while
                    // the button switches to "Save" for the last step.
                    m_panelStep3.Top = m_panelStep1.Top;
                    m_panelStep3.Visible = true;
                    m_buttonNextOK.Text = tr("Save");
                    m_buttonNextOK.Enabled = false;
                    Save("VideoSource");
                    break;
                // Moving to Save takes this step out of CheckEnableControls, and disabling the
                // combo keeps the choice fixed while the remaining requests run.
                case WizardStepEnum.VideoEncoderConfiguration:
                    m_buttonNextOK.Enabled = false;
                    m_wizardStep = WizardStepEnum.Save;
                    m_comboBoxVideoEncoderConfiguration.Enabled = false;
                    Save("VideoEncoder");
                    m_buttonNextOK.Enabled = false;
                    break;
            }
        }


   }
}
