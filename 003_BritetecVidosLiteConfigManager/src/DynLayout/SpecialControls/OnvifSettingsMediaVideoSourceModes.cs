/*
 * Shows the video source modes that ONVIF devices offer and lets the user pick one for the
 * selected video source configuration. Loading happens in stages: LoadValues requests the video
 * source configurations, and OnValuesReceived parses them. Then, one configuration at a time from
 * a queue, it requests the modes of that configuration's source on every device, until the queue
 * is empty and the two-level tree is built. Selecting a mode fills detail controls. SaveValues
 * sends SetVideoSourceMode to each device, and a one-second timer then checks the replies for a
 * reboot request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Timers;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  public class OnvifSettingsMediaVideoSourceModes : OnvifSettings
  {
    /// <summary>
    /// Control IDs. OnValueChanged compares them with the parsed target name; VideoSources is the
    /// tree of configurations and modes.
    /// </summary>
    public class CIDs
    {
      public const string VideoSources      = "VideoSources";
      public const string Enabled           = "Enabled";
      public const string MaxFramerate      = "MaxFramerate";
      public const string MaxResolution     = "MaxResolution";
      public const string Encodings         = "Encodings";
      public const string Reboot            = "Reboot";
      public const string Description       = "Description";
      public const string LiveVideo         = "LiveVideo";
    }

    /// <summary>
    /// A video source configuration grouped by Name across all selected devices, holding each
    /// device's own source token for it.
    /// </summary>
    public class VideoSourceConfigurations
    {
      public string                                 Name                   = "";
      /// <summary>
      /// One token per device: the parser adds only the first token found for a device under a
      /// given name.
      /// </summary>
      public Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string>
                                                    SourceTokenByDevice    = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string>();

      public VideoSourceConfigurations(string name)
      {
        Name                    = name;
      }
    }

    /// <summary>
    /// Dynamic detail control that keeps a reference to the mode whose value it shows.
    /// </summary>
    public class DynGenControl : DynGenControlBase
    {
      public    VideoSourceModes         VideoSourceModes;
    }

    /// <summary>
    /// One mode as reported by a device. All fields are kept as the raw strings from the reply.
    /// </summary>
    public class VideoSourceModes
    {
      /// <summary>
      /// Used as the tree's description column when the device gives no Description, e.g.
      /// MaxResolution "1920x1080" and MaxFramerate "30" give "1920x1080@30fps".
      /// </summary>
      public string AlternativeDescription
      {
        get
        {
          return MaxResolution + "@" + MaxFramerate + "fps";
        }
      }
      public      string      Token              = "";
      public      string      Enabled            = "";
      public      string      MaxFramerate       = "";
      public      string      MaxResolution      = "";
      public      string      Encodings          = "";
      public      string      Reboot             = "";
      public      string      Description        = "";

      /// <summary>
      /// The token is the mode's identity and is the value sent back as VideoSourceModeToken when
      /// saving.
      /// </summary>
      public VideoSourceModes(string token)
      {
        Token = token;
      }
    }

    /// <summary>
    /// Modes indexed first by device and then by video source token, filled by
    /// ParseGetVideoSourceModes and read while building the tree.
    /// </summary>
    public class VideoSourceModesCollection
    {
      public Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, Dictionary<string, List<VideoSourceModes>>> VideoSourceModesByDevice
      {
        get
        {
          return m_videoSourceModesByDevice;
        }
      }

      public void Clear()
      {
        m_videoSourceModesByDevice.Clear();
      }

      /// <summary>
      /// Returns null, not an empty list, when either the device or the source token has no entry,
      /// so callers must check for null.
      /// </summary>
      public List<VideoSourceModes> GetVideoSourceModes(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, string videoSourceConfigurationToken)
      {
        Dictionary<string, List<VideoSourceModes>> dicVsm = null;
        if (!m_videoSourceModesByDevice.TryGetValue(device, out dicVsm))
        {
          return null;
        }
        List<VideoSourceModes>  lstVsm = null;
        if (!dicVsm.TryGetValue(videoSourceConfigurationToken, out lstVsm))
        {
          return null;
        }
        return lstVsm;
      }

      private Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, Dictionary<string, List<VideoSourceModes>>> m_videoSourceModesByDevice = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, Dictionary<string, List<VideoSourceModes>>>();
    }

    /// <summary>
    /// Which reply OnValuesReceived expects next. None means no request of this class is pending,
    /// and it also blocks LoadVideoSourceModes from starting again until Reset.
    /// </summary>
    public enum ValuesReceivedStageEn
    {
      None = 0,
      Basic,
      VideoSourceModes,
    }


    public OnvifSettingsMediaVideoSourceModes(OnvifBaseControl parent) : base(parent)
    {
      // The factory owns the detail controls of the selected mode; InitSelectedVideoSourceModes
      // rebuilds them on every selection.
      m_dynGenControlFactory  = new DynGenControlFactory<DynGenControl>(this, "ValmapDynGenControls", @"cm:../../MEDIA_VideoSourceModes_GRP/ONVIF:", "TableDynGenControls");

      m_checkRebootTimer      = new System.Timers.Timer();
      m_checkRebootTimer.Interval  = 1000;
      // With a SynchronizingObject set, Elapsed runs on that object's thread, so the handler can
      // touch the UI and device state directly.
      m_checkRebootTimer.SynchronizingObject  = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;
      m_checkRebootTimer.Elapsed  += new System.Timers.ElapsedEventHandler(CheckRebootTimerTimerEventProcessor);

      m_liveVideoConnector    = new LiveVideoConnector(this, CIDs.LiveVideo);
    }

    public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
    {
      return new OnvifSettingsMediaVideoSourceModes(parent);
    }

    public static string SettingsID
    {
      get
      {
        return "media.VideoSourceModes";
      }
    }

    private string tr(string text)
    {
      return Britetec.Translator.Translate("OnvifSettingsMediaVideoSourceModes", text);
    }

    private System.Timers.Timer                     m_checkRebootTimer;
    private DynGenControlFactory<DynGenControl>     m_dynGenControlFactory;
    /// <summary>
    /// Starts at Basic so that the first successful receive, the reply to LoadValues, is parsed as
    /// configurations.
    /// </summary>
    private ValuesReceivedStageEn                   m_valuesReceivedStageEn               = ValuesReceivedStageEn.Basic;
    /// <summary>
    /// A set, so the same error text reported by several devices is shown only once.
    /// </summary>
    private HashSet<string>                         m_errorMessage                        = new HashSet<string>();
    private List<VideoSourceConfigurations>         m_videoSourceConfigurations           = new List<VideoSourceConfigurations>();
    private VideoSourceModesCollection              m_videoSourceModesCollection          = new VideoSourceModesCollection();
    /// <summary>
    /// Queue of configurations whose modes are still to be requested; the head is removed only
    /// after its reply has been parsed.
    /// </summary>
    private List<VideoSourceConfigurations>         m_loadVideoSourceModes                = new List<VideoSourceConfigurations>();
    /// <summary>
    /// Devices a SetVideoSourceMode was sent to in the latest save; the reboot check reads these
    /// keys.
    /// </summary>
    private Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, bool>             m_deviceSaved  = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, bool>();
    private GTreeMap<VideoSourceConfigurations, VideoSourceModes>
                                                    m_treeMap                             = new GTreeMap<VideoSourceConfigurations, VideoSourceModes>();

    /// <summary>
    /// Returns every stage and cache to the state before the first load, including the stage back
    /// to Basic, so the next reply is again treated as configurations.
    /// </summary>
    public override void Reset()
    {
      ResetErrorMessageInAllGroups();
      m_valuesReceivedStageEn     = ValuesReceivedStageEn.Basic;
      m_errorMessage.Clear();
      m_videoSourceConfigurations.Clear();
      m_loadVideoSourceModes.Clear();
      m_videoSourceModesCollection.Clear();
      m_treeMap.Clear();
      m_liveVideoConnector.Reset();
    }

    /// <summary>
    /// Each early exit still raises the value-received event before setting the message, so the
    /// load counts as finished even though no request was sent.
    /// </summary>
    public override void LoadValues()
    {
      if (Devices.Count() == 0)
      {
        m_onvifBaseControl.IDynControl.SendEventValueReceived();
        SetMessageInAllGroups(tr("No devices selected."));
        return;
      }

      string                                      message = "";
      if (false == SetServiceVersionMedia(ref message))
      {
        m_onvifBaseControl.IDynControl.SendEventValueReceived();
        SetMessageInAllGroups(message);
        return;
      }

      // The capability key is the service enum name plus ".VideoSourceMode", e.g.
      // "Media2.VideoSourceMode"; an empty result is taken as no support.
      var                                         videoSourceModeSupport = Britetec.VidosLite.ConfigManager.Onvif.OnvifServiceCapabilities.Get(m_serviceVersionMedia.ToString() + ".VideoSourceMode", Devices);
      if (videoSourceModeSupport == "")
      {
        m_onvifBaseControl.IDynControl.SendEventValueReceived();
        SetMessageInAllGroups(tr("Video source mode not supported by device."));
        return;
      }

      List<string>                                ids = new List<string>();
      // Only the configurations request is sent here; the modes are requested later, per
      // configuration, once this reply has been parsed.
      switch (m_serviceVersionMedia)
      {
      case Britetec.VidosLite.ConfigManager.Onvif.ServiceEn.Media:
        ids.Add("onvif:/Media/GetVideoSourceConfigurations");
        break;
      case Britetec.VidosLite.ConfigManager.Onvif.ServiceEn.Media2:
        ids.Add("onvif:/Media2/GetVideoSourceConfigurations");
        break;
      }
      m_onvifBaseControl.LoadValues(ids);
    }

    /// <summary>
    /// Requests the modes for the head of the queue. A reply leads back here through
    /// ParseGetVideoSourceModes, which pops the head, so the configurations are fetched one after
    /// another.
    /// </summary>
    private void LoadVideoSourceModes()
    {
      if (m_valuesReceivedStageEn == ValuesReceivedStageEn.None)
      {
        return;
      }
      // Set to None before the queue check, so when nothing is requested the stage stays None and
      // later receives are not parsed again.
      m_valuesReceivedStageEn = ValuesReceivedStageEn.None;

      if (m_loadVideoSourceModes.Count == 0)
      {
        InitSetListVideoSources();
        return;
      }

      Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>>  ids = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>>();
      VideoSourceConfigurations                   video = m_loadVideoSourceModes[0];
      foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string> pair in video.SourceTokenByDevice)
      {
        List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>                                  video_ids = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>();
        // The same operation is sent to each device, each with its own source token as the
        // VideoSourceToken attachment.
        video_ids.Add(new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest(m_serviceVersionMedia == Britetec.VidosLite.ConfigManager.Onvif.ServiceEn.Media ? "onvif:/Media/GetVideoSourceModes" : "onvif:/Media2/GetVideoSourceModes", new Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice.OnvifOperationAttachment("VideoSourceToken", pair.Value)));
        ids.Add(pair.Key, video_ids);
      }

      // The stage is moved on only when a request really goes out; with no requests the tree is
      // built at once from what is already cached.
      if (ids.Count > 0)
      {
        m_valuesReceivedStageEn = ValuesReceivedStageEn.VideoSourceModes;
        m_onvifBaseControl.LoadValues(ids);
        return;
      }
      InitSetListVideoSources();
    }

    /// <summary>
    /// Clearing m_deviceSaved first means a save that stops early, with nothing selected, leaves no
    /// devices for the reboot check.
    /// </summary>
    public override void SaveValues()
    {
      m_deviceSaved.Clear();

      VideoSourceConfigurations                   video = m_treeMap.GetLastSelectedNodeL0Object;
      if (video == null)
      {
        return;
      }
      VideoSourceModes                            vsm = m_treeMap.GetLastSelectedNodeL1Object;
      if (vsm == null)
      {
        return;
      }
      
      // Every device receives the same mode token but its own source token. E.g. with two devices
      // both using configuration "A", two requests are sent, each naming that device's source
      // token and the one selected mode token.
      Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>> ids = new Dictionary<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>>();
      foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string> pair in video.SourceTokenByDevice)
      {
        List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>                 toSet = new List<Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest>();
        toSet.Add(new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceValueRequest(m_serviceVersionMedia == Britetec.VidosLite.ConfigManager.Onvif.ServiceEn.Media ? "onvif:/Media/SetVideoSourceMode" : "onvif:/Media2/SetVideoSourceMode",
                                                Britetec.VidosLite.ConfigManager.Onvif.OnvifRules.CreateXmlNode("tt:VideoSourceToken", pair.Value)
                                              + Britetec.VidosLite.ConfigManager.Onvif.OnvifRules.CreateXmlNode("tt:VideoSourceModeToken", vsm.Token)
                                              ));
        m_deviceSaved.Add(pair.Key, false);
        ids.Add(pair.Key, toSet);
      }

      m_onvifBaseControl.SaveValues(ids);
    }

    /// <summary>
    /// After parsing, only configurations present on every selected device are queued. E.g. with 3
    /// devices, a name found on just 2 of them is skipped.
    /// </summary>
    private void SetReceivedVideoSourceConfigurations()
    {
      ParseGetVideoSourceConfigurations();

      m_loadVideoSourceModes.Clear();
      int                                         noOfDevices = Devices.Count();
      foreach (VideoSourceConfigurations vsc in m_videoSourceConfigurations)
      {
        if (vsc.SourceTokenByDevice.Count == noOfDevices)
        {
          m_loadVideoSourceModes.Add(vsc);
        }
      }
      LoadVideoSourceModes();
    }

    private void SetReceivedVideoSourceModes()
    {
      ParseGetVideoSourceModes();
    }

    /// <summary>
    /// Stopping the timer on freeze keeps the reboot check from running while the control is
    /// frozen.
    /// </summary>
    public override void Freeze(bool on)
    {
      base.Freeze(on);
      if (on == true)
      {
        m_checkRebootTimer.Stop();
      }
    }

    /// <summary>
    /// Builds the tree. Level 0 holds the configurations present on all devices, and level 1 holds
    /// the modes found for each device's source token. A single counter gives unique IDs across
    /// both levels.
    /// </summary>
    private void InitSetListVideoSources()
    {
      m_treeMap.Clear();
      int                                         nID                 = 0;
      int                                         noOfDevices = Devices.Count();
      foreach (VideoSourceConfigurations vsc in m_videoSourceConfigurations)
      {
        if (vsc.SourceTokenByDevice.Count == noOfDevices)
        {
          CNode                                       vscNode = m_treeMap.AddNode(null, vsc.Name, nID.ToString(), vsc);
          ++nID;
          // With several devices, the modes of each device are all added as children of the same
          // configuration node.
          foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string> pair in vsc.SourceTokenByDevice)
          {
           List<VideoSourceModes>                     lstVsm = m_videoSourceModesCollection.GetVideoSourceModes(pair.Key, pair.Value);
            if (lstVsm != null && lstVsm.Count > 0)
            {
              foreach (VideoSourceModes vsm in lstVsm)
              {
                CNode                                       vsmNode = m_treeMap.AddNode(vscNode, vsm.Token, nID.ToString(), vsm);
                if (vsmNode != null)
                {
                  // Columns are token, description (or the built resolution@framerate text), and
                  // the Enabled string.
                  vsmNode.ColText = new SortedList<int, string>() { { 0, vsm.Token}, { 1, (string.IsNullOrEmpty(vsm.Description) ? vsm.AlternativeDescription : vsm.Description) }, { 2, vsm.Enabled } };
                }
                ++nID;
              }
            }
          }
        }
      }
      GetSlave(CIDs.VideoSources).Set("AddNodes", m_treeMap.Nodes);
      // Restores the previous selection after the nodes are replaced, then refreshes the detail
      // controls and the live video for it.
      m_treeMap.RestoreLastSelectedNode(GetSlave(CIDs.VideoSources));
      InitSelectedVideoSourceModes();
      GetStreamUri();
    }

    /// <summary>
    /// Removes the old detail controls first, so when no mode is selected the detail area is left
    /// empty.
    /// </summary>
    private void InitSelectedVideoSourceModes()
    {
      m_dynGenControlFactory.RemoveControls();

      if (string.IsNullOrEmpty(m_treeMap.LastSelectedNodeL1ID))
      {
        return;
      }
      VideoSourceModes                            vsm = m_treeMap.GetLastSelectedNodeL1Object;
      if (vsm == null)
      {
        return;
      }

      // Enabled is the only control created as a check box; the other values are shown as labels.
      InitDynGenControl(m_dynGenControlFactory.CreateCheckBox(CIDs.Enabled, tr(CIDs.Enabled), 0, m_dynGenControlFactory.Controls.Count), vsm.Enabled, vsm);
      InitDynGenControl(m_dynGenControlFactory.CreateLabel(CIDs.MaxFramerate, tr("Max. framerate"), 0, m_dynGenControlFactory.Controls.Count, null), vsm.MaxFramerate, vsm);
      InitDynGenControl(m_dynGenControlFactory.CreateLabel(CIDs.MaxResolution, tr("Max. resolution"), 0, m_dynGenControlFactory.Controls.Count, null), vsm.MaxResolution, vsm);
      InitDynGenControl(m_dynGenControlFactory.CreateLabel(CIDs.Encodings, tr(CIDs.Encodings), 0, m_dynGenControlFactory.Controls.Count, null), vsm.Encodings, vsm);
      InitDynGenControl(m_dynGenControlFactory.CreateLabel(CIDs.Reboot, tr(CIDs.Reboot), 0, m_dynGenControlFactory.Controls.Count, null), vsm.Reboot, vsm);
      InitDynGenControl(m_dynGenControlFactory.CreateLabel(CIDs.Description, tr(CIDs.Description), 0, m_dynGenControlFactory.Controls.Count, null), vsm.Description, vsm);

      m_dynGenControlFactory.CreateInitControls();
    }

    /// <summary>
    /// A null control is skipped; otherwise the control gets the value and a link to its mode.
    /// </summary>
    private void InitDynGenControl(IDynGenControl dynGenControl, string val, VideoSourceModes vsm)
    {
      if (dynGenControl == null)
      {
        return;
      }
      dynGenControl.Value                       = val;
      ((DynGenControl)dynGenControl).VideoSourceModes = vsm;
    }

    /// <summary>
    /// When no key is passed, the target is taken from the control's ID, and its name decides
    /// whether this is a tree selection or an edit of a detail control.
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
      CmTarget                                    target = ControlManagerTools.Parse(key);
      switch (target.Name)
      {
      case CIDs.VideoSources:
        {
          // A tree click is not an edit, so its changed flag is cleared.
          iDynControl.IsValueChanged            = false;
          // If there are unsaved edits and the user chooses to save, the save starts and this
          // selection is not applied.
          if (ShallSaveValues())
          {
            return;
          }
          // The previous configuration is kept so the live video is reset only when the level-0
          // selection really changes, not when only the mode changes.
          VideoSourceConfigurations               lastVideoSource = m_treeMap.GetLastSelectedNodeL0Object;
          m_treeMap.UpdateLastSelectedNodes(iDynControl);
          InitSelectedVideoSourceModes();
          VideoSourceConfigurations               newVideoSource = m_treeMap.GetLastSelectedNodeL0Object;
          if (lastVideoSource != newVideoSource)
          {
            m_liveVideoConnector.Reset();
            GetStreamUri();
          }
        }
        break;
      default:
        {
          SetControlChanged(iDynControl, key);
        }
        break;
      }
    }

    private void SetControlChanged(IDynControl iDynControl, string key)
    {
      m_onvifBaseControl.SetValueChanged(true);
      m_dynGenControlFactory.SetControlChanged(iDynControl.ValueString, key);
    }

    /// <summary>
    /// A live device other than the first selected one gets the connector's generic stream request.
    /// For the first device, the stream is requested by that device's source token in the selected
    /// configuration.
    /// </summary>
    private void GetStreamUri()
    {
      Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice                        device = m_liveVideoConnector.Device;
      if (device == null)
      {
        return;
      }

      if (Devices.Count() > 0 && Devices.First() != device)
      {
        m_liveVideoConnector.GetStreamUrl();
        return;
      }
      
      VideoSourceConfigurations                   vsc = m_treeMap.GetLastSelectedNodeL0Object;
      if (vsc == null || vsc.SourceTokenByDevice.Count == 0)
      {
        return;
      }
      string                                      sourceToken = "";
      if (vsc.SourceTokenByDevice.TryGetValue(device, out sourceToken))
      {
        m_liveVideoConnector.GetStreamUriByVideoSourceSourceToken(sourceToken);
      }
    }

    /// <summary>
    /// Each Configurations element is matched by Name across devices. E.g. two devices each
    /// reporting "Cfg1" give one entry holding both devices' SourceTokens. A missing Name or
    /// SourceToken element leaves an empty string.
    /// </summary>
    private void ParseGetVideoSourceConfigurations()
    {
      m_videoSourceConfigurations.Clear();
      foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.Device device in Devices)
      {
        XmlNode                                     xmlResultSet = device.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetVideoSourceConfigurations", false, true);
        if (xmlResultSet != null)
        {
          foreach (XmlNode node in xmlResultSet.ChildNodes)
          {
            if (node.LocalName != "Configurations")
            {
              continue;
            }

            string                                          sourceToken = "";
            string                                          name = "";
            foreach (XmlNode resultNode in node.ChildNodes)
            {
              switch (resultNode.LocalName)
              {
              case "Name":
                name = resultNode.InnerText;
                break;
              case "SourceToken":
                sourceToken = resultNode.InnerText;
                break;
              }
            }

            VideoSourceConfigurations                       vsc = null;
            foreach (VideoSourceConfigurations vsc_it in m_videoSourceConfigurations)
            {
              if (vsc_it.Name == name)
              {
                vsc = vsc_it;
                break;
              }
            }
            if (vsc == null)
            {
              vsc = new VideoSourceConfigurations(name);
              m_videoSourceConfigurations.Add(vsc);
            }
            // If one device reports the same name twice, only its first source token is kept.
            if (!vsc.SourceTokenByDevice.ContainsKey(device))
            {
              vsc.SourceTokenByDevice.Add(device, sourceToken);
            }
          }
        }
      }
    }

    /// <summary>
    /// Parses the GetVideoSourceModes reply of each device for the queue head. It stores the modes
    /// under that device's source token, then pops the head and moves on to the next configuration.
    /// </summary>
    private void ParseGetVideoSourceModes()
    {
      if (m_loadVideoSourceModes.Count == 0)
      {
        InitSetListVideoSources();
        return;
      }

      VideoSourceConfigurations                           video = m_loadVideoSourceModes[0];
      foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, string> pair in video.SourceTokenByDevice)
      {
        XmlNode                                           xmlResultSet = pair.Key.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/GetVideoSourceModes", false, true);
        if (xmlResultSet != null)
        {
          /// Temporarily store VSM for device.
          Dictionary<string, List<VideoSourceModes>>        dicVsm = new Dictionary<string, List<VideoSourceModes>>();

          foreach (XmlNode node in xmlResultSet.ChildNodes)
          {
            if (node.LocalName != "VideoSourceModes")
            {
              continue;
            }

            VideoSourceModes                                    vsm = null;
            // Mode elements without a token attribute are skipped, since the token is what a save
            // sends back.
            XmlNode                                             nodeAttr = node.Attributes.GetNamedItem("token");
            if (nodeAttr != null)
            {
              vsm = new VideoSourceModes(nodeAttr.Value);
              nodeAttr = node.Attributes.GetNamedItem("Enabled");
              if (nodeAttr != null)
              {
                vsm.Enabled = nodeAttr.Value;
              }
              foreach (XmlNode resultNode in node.ChildNodes)
              {
                switch (resultNode.LocalName)
                {
                case "MaxFramerate":
                  vsm.MaxFramerate = resultNode.InnerText;
                  break;
                case "MaxResolution":
                  {
                    // The resolution is built as width "x" height, e.g. 1920 and 1080 give
                    // "1920x1080". Without a Width node the text starts with "x", and without a
                    // Height node it is just the width.
                    XmlNode                                 nodeWH = Britetec.VidosLite.ConfigManager.Onvif.OnvifTools.GetNode(resultNode.ChildNodes, "Width");
                    if (nodeWH != null)
                    {
                      vsm.MaxResolution = nodeWH.InnerText;
                    }
                    nodeWH = Britetec.VidosLite.ConfigManager.Onvif.OnvifTools.GetNode(resultNode.ChildNodes, "Height");
                    if (nodeWH != null)
                    {
                      vsm.MaxResolution = vsm.MaxResolution + "x" + nodeWH.InnerText;
                    }
                  }
                  break;
                case "Encodings":
                  vsm.Encodings = resultNode.InnerText;
                  break;
                case "Reboot":
                  vsm.Reboot = resultNode.InnerText;
                  break;
                case "Description":
                  vsm.Description = resultNode.InnerText;
                  break;
                }
              }

              // Modes are collected per source token; one reply here always uses the same token,
              // so they form a single list.
              List<VideoSourceModes>                            newList = null;
              if (dicVsm.TryGetValue(pair.Value, out newList))
              {
                newList.Add(vsm);
              }
              else
              {
                newList = new List<VideoSourceModes>();
                newList.Add(vsm);
                dicVsm.Add(pair.Value, newList);
              }
            }
          }
          // The first result stored for a device is kept, and later configurations of the same
          // device are added to it under their own source tokens.
          if (!m_videoSourceModesCollection.VideoSourceModesByDevice.ContainsKey(pair.Key))
          {
            m_videoSourceModesCollection.VideoSourceModesByDevice.Add(pair.Key, dicVsm);
          }
          else
          {
            foreach (KeyValuePair<string, List<VideoSourceModes>> kv in dicVsm)
            {
              // Replaces the list for that token with the new reply and leaves the lists of other
              // tokens as they are.
              m_videoSourceModesCollection.VideoSourceModesByDevice[pair.Key][kv.Key] = kv.Value;
            }
          }
        }
      }

      // The head is removed only after the reply has been parsed, which is what moves the chain on
      // to the next configuration.
      m_loadVideoSourceModes.RemoveAt(0);
      LoadVideoSourceModes();
    }

    /// <summary>
    /// Returns true only when a save was started. Declining the save clears the changed flag, so
    /// the pending edits are dropped and the caller goes on with the selection.
    /// </summary>
    private bool ShallSaveValues()
    {
      if (!m_onvifBaseControl.IDynControl.IsValueChanged)
      {
        return false;
      }

      DialogResult                                ret = Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(tr("Settings for video source modes contain unsaved changes.") + "\n" 
                                            + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, 
                                                                                        MessageBoxIcon.Warning);
      if (ret != DialogResult.Yes)
      {
        m_onvifBaseControl.SetValueChanged(false);
        return false;
      }
      ParentSaveValues();
      return true;
    }

    /// <summary>
    /// On success the current stage decides how the reply is parsed; on failure the collected error
    /// texts are shown instead.
    /// </summary>
    public override bool OnValuesReceived(bool successful)
    {
      if (successful)
      {
        switch (m_valuesReceivedStageEn)
        {
        case ValuesReceivedStageEn.Basic:
          SetReceivedVideoSourceConfigurations();
          break;
        case ValuesReceivedStageEn.VideoSourceModes:
          SetReceivedVideoSourceModes();
          break;
        }
        return true;
      }
      SetErrorMessageInAllGroups(m_errorMessage);
      return false;
    }

    /// <summary>
    /// A successful save starts the one-second reboot check; a failed one shows the collected
    /// errors.
    /// </summary>
    public override void OnValuesSaved(bool successful)
    {
      if (successful)
      {
        m_checkRebootTimer.Start();
      }
      else
      {
        SetErrorMessageInAllGroups(m_errorMessage);
      }
    }

    /// <summary>
    /// For the two SetVideoSourceMode IDs, a device not in the current save returns here without
    /// reaching the base handler.
    /// </summary>
    public override void ValueWritten(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
    {
      if ((id == "onvif:/Media/SetVideoSourceMode") || (id == "onvif:/Media2/SetVideoSourceMode"))
      {
        if (!m_deviceSaved.ContainsKey(vo.Device))
        {
          return;
        }
        m_deviceSaved[vo.Device]     = true;
      }
      base.ValueWritten(id, vo);
    }

    /// <summary>
    /// Collects non-empty error texts for the later error display and always returns false.
    /// </summary>
    public override bool RWError(string id, ValueOptions vo)
    {
      if (!string.IsNullOrEmpty(vo.ErrorMessage))
      {
        m_errorMessage.Add(vo.ErrorMessage);
      }
      return false;
    }

    /// <summary>
    /// While the control is frozen the tick is ignored without stopping the timer, so the check
    /// runs again on a later tick.
    /// </summary>
    private void CheckRebootTimerTimerEventProcessor(object myObject, EventArgs myEventArgs)
    {
      if (m_onvifBaseControl.IDynControl.State == ControlState.Freeze)
      {
        return;
      }
      if (m_checkRebootTimer != null)
      {
        m_checkRebootTimer.Stop();
      }

      bool                                        reboot = false;

      // The saved reply of each device in the latest save is checked whatever its flag. The first
      // reply whose text contains "true" is enough to show the reset-devices message once.
      foreach (KeyValuePair<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice, bool> pair in m_deviceSaved)
      {
        XmlNode                                   xmlNode = pair.Key.OnvifDeviceClass.GetServiceOperationNode(MediaVersionString + "/SetVideoSourceMode", false, false);
        if (xmlNode != null && xmlNode.InnerText.Contains("true"))
        {
          reboot = true;
          break;
        }
      }

      if (reboot)
      {
        m_onvifBaseControl.IDynControl.Info.IDynParentControl.ShowResetDevicesMessage(null);
      }
    }
  }
}
