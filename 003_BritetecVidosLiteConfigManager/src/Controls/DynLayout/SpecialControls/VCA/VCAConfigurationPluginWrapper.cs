/*
 * Bridges a dynamic-layout control to the VCA plugin inside a VCAPluginControl's live video,
 * reaching the plugin's ConfigHelper through the VCA property on every access. Configuration bytes
 * are cached in m_vcaConfiguration and are exchanged with the plugin only while its state is
 * britetecForwardVideo or britetecLive; in other states, edits go to the cache. Connect either
 * starts the live video or reloads the plugin, and states are fed to OnConnectionStateChanged,
 * which attaches the property panel, sets m_vcaConnected and reports the wrapper to the parent
 * through AddValue. Edit-mode and tab-page events from the plugin control drive panel visibility,
 * size and display modes, and Release clears the cached state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Ixdalin.VideoSDK;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Device = Britetec.VidosLite.ConfigManager.Resources.Devices.Device;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
public class VCAConfigurationPluginWrapper
{
    public event ConfigChanged configurationChanged;
    /// <summary>
    /// The accessors are empty, so subscribing or unsubscribing has no effect and the event cannot
    /// be raised.
    /// </summary>
    public event ElementChanged elementChanged{ add{} remove{} }

    /// <summary>
    /// Cached configuration bytes, refreshed from the plugin by the getter while it is live and
    /// cleared by Download and Release.
    /// </summary>
    private byte[] m_vcaConfiguration;
    /// <summary>
    /// Set only when OnConnectionStateChanged sees britetecLive, and cleared on britetecNoConfig,
    /// britetecError, britetecPending and in Release; it decides whether the getter queries the
    /// plugin.
    /// </summary>
    private bool m_vcaConnected;

    private VCAPluginControl m_pluginControl;
    protected Britetec.VidosLite.ConfigManager.DynLayout.IDynControl m_parentDynControl;
    /// <summary>
    /// Holds the state from the previous OnConnectionStateChanged call and starts as -1 cast to the
    /// enum.
    /// </summary>
    private VcaConfigStates m_lastState = (VcaConfigStates)(-1);
    /// <summary>
    /// The last edit mode handled, used to drop repeated editModeChanged notifications.
    /// </summary>
    private bool m_lastEditMode;

    /// <summary>
    /// When true, Connect reloads the plugin instead of replaying its current state; Reset sets it
    /// from whether a plugin id is loaded, and Connect ORs in a detector mode change or an error
    /// state.
    /// </summary>
    public bool m_reconnectPlugins;

    public byte[] VcaConfiguration
    {
        get
        {
            // When not connected, the cache is returned without asking the plugin.
            if (m_vcaConnected)
            {
                try
                {
                    if (VCA == null || 
                        VCA.Config == null)
                        return null;

                    if (VCA.ConnectionState == VcaConfigStates.britetecForwardVideo ||
                        VCA.ConnectionState == VcaConfigStates.britetecLive)
                    {
                        VcaConfigData cfg = VCA.Config.Configuration;
                        if (cfg == null)
                        {
                            if (m_vcaConfiguration == null)
                                return null;
                            // The plugin holds no configuration yet, so the cached bytes are
                            // pushed into it and its buffer then becomes the cache.
                            cfg = new VcaConfigDataClass();
                            cfg.Buffer = m_vcaConfiguration;
                            VCA.Config.Configuration = cfg;
                        }
                        m_vcaConfiguration = cfg.Buffer;
                        return m_vcaConfiguration;
                    }
                    return m_vcaConfiguration;
                }
                catch
                {
                    // Any failure while talking to the plugin yields null rather than the cache.
                    return null;
                }
            }
            else
            {
                return m_vcaConfiguration;
            }
        }
        set
        {
            try
            {
                // Null or empty values skip the plugin but still replace the cache.
                if (value != null && 
                    value.Length > 0 && 
                    VCA != null && 
                    VCA.Config != null)
                {
                    if (VCA.ConnectionState == VcaConfigStates.britetecForwardVideo ||
                        VCA.ConnectionState == VcaConfigStates.britetecLive)
                    {
                        VcaConfigData cfg = new VcaConfigDataClass();
                        cfg.Buffer = value;
                        VCA.Config.Configuration = cfg;
                    }
                }

                // This is reached only if the push did not throw, so a failed push leaves the old
                // cache in place.
                m_vcaConfiguration = value;
            }
            catch
            {
            }
        }
    }
    
    /// <summary>
    /// Resolved on each access through the plugin control's live video; it is null when there is no
    /// live video.
    /// </summary>
    private ConfigHelper VCA
    {
        get
        {
            if (m_pluginControl.m_liveVideo == null)
                return null;
            return m_pluginControl.m_liveVideo.Vca;
        }
    }

    public ILiveVideo LiveVideo
    {
        get
        {
            return m_pluginControl.m_liveVideo;
        }
    }

    private bool IsConnected
    {
        get
        {
            return VCA != null && VCA.IsConnected;
        }
    }

    /// <summary>
    /// Returns false for a null or empty tag list, or when nothing is cached, because the header
    /// bytes come from the cache.
    /// </summary>
    public bool SetConfigTags(List<VcaConfigTag> tags)
    {
        if (tags == null || 
            tags.Count == 0 || 
            m_vcaConfiguration == null)
            return false;

        try
        {
            // While the plugin is live, a fresh buffer holding only the given tags goes to the
            // plugin and configurationChanged(false) is raised; otherwise the tags are inserted
            // into the cached configuration.
            if (VCA != null && 
                VCA.Config != null && 
                (VCA.ConnectionState == VcaConfigStates.britetecForwardVideo || 
                 VCA.ConnectionState == VcaConfigStates.britetecLive))
            {
                VcaConfigData cfg = new VcaConfigDataClass();

                // Example: tags of length 10 and 6 give 8 + (10+4) + (6+4) = 32 bytes.
                int count = 4 + 4; //4 byte version + 4 byte CRC
                foreach (VcaConfigTag tag in tags)
                    count += tag.Length + 4; //length of tag + 4 byte tag header

                byte[] b = new byte[count];
                // Tags are written after the four header bytes copied from the cache, and each
                // CopyTo return value advances the offset.
                count = 4;
                Array.Copy(m_vcaConfiguration, 0, b, 0, 4);
                // Sets the bit with value 8 in the third byte of the copied header.
                b[2] |= 8;

                foreach (VcaConfigTag tag in tags)
                    count += tag.CopyTo(b, count);

                cfg.Buffer = b;
                VCA.Config.Configuration = cfg;

                configurationChanged(false);
            }
            else
            {
                VcaConfiguration vcaConfig = new VcaConfiguration(m_vcaConfiguration);
                foreach (VcaConfigTag tag in tags)
                    vcaConfig.InsertTag(tag);

                m_vcaConfiguration = vcaConfig.Buffer;                
            }
        }
        catch
        {
            // Any exception, including one from InsertTag or from the event, reports false.
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when no plugin is available, because the call is skipped; it returns false only
    /// if the plugin call throws.
    /// </summary>
    public virtual bool SetOption(string option, string value)
    {
        bool success = false;
        try
        {
            if (VCA != null && VCA.Config != null)
                VCA.Config.SetOption(option, value);
            success = true;
        }
        catch (Exception) { }

        return success;
    }

    /// <summary>
    /// Returns an empty string when the plugin or its config is missing or when the call throws.
    /// </summary>
    public virtual string GetOption(string option)
    {
        string val = "";
        try
        {
            val = VCA.Config.GetOption(option);
        }
        catch (Exception) { }

        return val;
    }
    
    private int TabPage
    {
        get { return m_pluginControl.TabPage; }
    }

    private string tr(string text)
    {
        return Translator.Translate("VCAConfigurationPluginWrapper", text);
    }

    /// <summary>
    /// Markers that GetSizeFromPlugin searches for in the plugin's propertyPanel option text.
    /// </summary>
    const string w_start = "<width>";
    const string h_start = "<height>";

    //-------------------------------------------------------------------------
    // constructor
    //-------------------------------------------------------------------------
    public VCAConfigurationPluginWrapper(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl parent, VCAPluginControl pluginControl)
    {
        m_pluginControl = pluginControl;
        m_parentDynControl = parent;
        pluginControl.editModeChanged += PluginControl_editModeChanged;
        pluginControl.tabPageSet += PluginControl_tabPageSet;
    }

    //-------------------------------------------------------------------------
    private void PluginControl_tabPageSet(int tabPage)
    {
        // Sends the tab as the tabid option only while connected, with a parent that is present
        // and not frozen. The lock is re-entrant, so OnConnectionStateChanged can call this while
        // it already holds the lock.
        if (IsConnected)
        {
            lock (this)
            {
                if (m_parentDynControl == null ||
                    m_parentDynControl.State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
                    return;

                SetOption("tabid", tabPage.ToString());
                GetOption("subpageid");
            }
        }
    }

    //-------------------------------------------------------------------------
    private void PluginControl_editModeChanged(bool editMode)
    {
        if (m_lastEditMode == editMode) return;  // nothing changed -> return

        m_lastEditMode = editMode;
        PropertyPanel pp = m_pluginControl.PropertyPanel;
        // A positive tab page means configuration mode, and tab 0 is plain live view.
        bool isConfigMode = TabPage > 0;
        // The property panel is created the first time configuration mode is entered with video
        // present, and its handle is then passed to the plugin.
        if (isConfigMode && pp == null && LiveVideo != null)
        {
            // create the navigation component
            m_pluginControl.CreateVCAConfiguration();

            // assign the newly created property panel
            pp = m_pluginControl.PropertyPanel;
            if (pp != null)
                VCA.PropertyPanel = pp.Handle;
        }

        // setting the property panel as visible is the simple part
        if (pp != null) 
        {
            bool visible = editMode && isConfigMode;
            if (pp != null && 
                visible != pp.Visible)
            {
                FormsDynTabPage tabctrl_parent = null;
                if (m_pluginControl.m_parent != null)
                    tabctrl_parent = m_pluginControl.m_parent.Info.IDynParentControl as FormsDynTabPage;

                // Scroll-to-control is suppressed while the panel is shown or hidden so that the
                // tab page does not jump, and it is restored afterwards.
                if (tabctrl_parent != null)
                    tabctrl_parent.TabPage.PreventScrollToControl = true;

                pp.Visible = visible;

                // A visible panel takes the plugin's reported size, and a hidden one shrinks to
                // width 1 with the video control's height, or the panel's own height when there is
                // no video control.
                if (m_pluginControl.UpdatePropertyPanelSize(pp, visible ? GetSizeFromPlugin() : new Size(1, (LiveVideo != null && LiveVideo.Control != null) ? LiveVideo.Control.Height : pp.Height)))
                    m_pluginControl.UpdateSize();

                if (tabctrl_parent != null)
                    tabctrl_parent.TabPage.PreventScrollToControl = false;
            }
        }

        if (IsConnected)
        {
            try
            {
                // Overlays are editable in edit mode unless configuration mode has no panel;
                // otherwise they are hidden and not saved.
                VCA.VcaDisplayModes = (editMode && (!isConfigMode || pp != null)
                                    ? VcaDisplayModes.vdmModVisible
                                    : VcaDisplayModes.vdmNotVisible | VcaDisplayModes.vdmNotSave);
            }
            catch (System.Exception) { }
        }
    }

    //-------------------------------------------------------------------------
    public void Upload(Device.ValueResponseEvent resp)
    {
         // Results go through resp under the id VCAconfig: the plugin receives resp for the
         // upload, a COM failure is logged and passed back as ErrorMessage, and a disconnected
         // plugin gets Status -1.
         if (IsConnected)
        {
            try
            {
                VCA.UploadConfig(resp, null);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                string err = "VCAConfigurationPluginWrapper.Upload: " + e.Message;
                CmLog.Log(LoggingType.Error, err);
                m_parentDynControl.AddErrorMessage(err);
                resp("VCAconfig", null, new ValueOptions() { ErrorMessage = err });
            }
        }
        else
            resp("VCAconfig", null, new ValueOptions() { Status = -1 });
    }

    //-------------------------------------------------------------------------
    public void Download()
    {
        if (VCA == null) return;

        // A pending plugin is also reloaded. The cache is cleared and overlays are hidden before
        // ReloadPlugin.
        if (IsConnected || VCA.ConnectionState == VcaConfigStates.britetecPending)
        {
            try
            {
                m_vcaConfiguration = null;
                VCA.VcaDisplayModes = VcaDisplayModes.vdmNotVisible | VcaDisplayModes.vdmNotSave;
                VCA.ReloadPlugin(false);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                string err = "VCAConfigurationPluginWrapper.Download: " + e.Message;
                CmLog.Log(LoggingType.Error, err);
                m_parentDynControl.AddErrorMessage(err);
            }
        }
    }

    //-------------------------------------------------------------------------
    public void Reset()
    {
        if (LiveVideo == null) return;

        // Records whether a plugin was loaded, so the next Connect reloads it.
        m_reconnectPlugins = VCA.PluginId != 0;

        VCA.Reset();
        LiveVideo.FreezeFrame = false;
    }


    //-------------------------------------------------------------------------
    public void Connect(ISubDevice camera)
    {
        if (LiveVideo != null)
        {
            // The detector mode is forced to britetecForwardImage, and a change from the previous
            // mode marks the plugin for reload.
            VcaConfig.DetectorModes oldMode = VCA.VcaConfigDetectorMode;
            VCA.VcaConfigDetectorMode = VcaConfig.DetectorModes.britetecForwardImage;
            VCA.VcaDisplayModes = VcaDisplayModes.vdmNotVisible | VcaDisplayModes.vdmNotSave;
            LiveVideo.FreezeWithVCA = false;

            VcaConfigStates state = VCA.ConnectionState;
            m_reconnectPlugins |= oldMode != VCA.VcaConfigDetectorMode;
            m_reconnectPlugins |= state == VcaConfigStates.britetecError;

            // Without a configuration, the live video connects to the camera stream; otherwise the
            // plugin is reloaded if flagged, or the current state is replayed so the panel setup
            // runs again.
            if (state == VcaConfigStates.britetecNoConfig)
            {
                LiveVideo.Connect(camera, m_pluginControl.Stream);
            }
            else
            {
                if (m_reconnectPlugins)
                {
                    VCA.ReloadPlugin(false);
                }
                else
                {
                    OnConnectionStateChanged(state);
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    public void Release()
    {
        // Clearing m_vcaConnected makes the next britetecLive send configMode again, and resetting
        // m_lastEditMode keeps the next edit-mode event from being dropped as a repeat.
        m_vcaConnected = false;
        m_lastEditMode = false;
        m_vcaConfiguration = null;

        try
        {
            if (VCA != null)
                VCA.VcaDisplayModes = VcaDisplayModes.vdmNotVisible | VcaDisplayModes.vdmNotSave;
        }
        catch (System.Exception ex)
        {
            CmLog.Log(LoggingType.Error, "Exception caught while disconnecting: " + ex.ToString());
        }
    }

    public void OnConnectionStateChanged(VcaConfigStates state)
    {
        // A move from britetecLiveNotSave to britetecLive resets the VCA config of every target
        // camera and signals a save, skipping the panel setup.
        if (m_lastState == VcaConfigStates.britetecLiveNotSave && state == VcaConfigStates.britetecLive)
        {
            // reset VCA configuration ID in Vipro
            if (m_parentDynControl != null)
            {
                foreach (Camera camera in m_parentDynControl.Info.IDynParentControl.IResourceView.Targets.Cameras)
                    camera.VcaConfigReset();
                m_parentDynControl.SendEventValueSaved();
            }
        }
        else if (state == VcaConfigStates.britetecLive)
        {
            lock (this)
            {
                if (m_parentDynControl == null ||
                    m_parentDynControl.State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
                    return;

                // configMode is sent only on the first live state after a disconnect, and only
                // outside tab 0.
                if (m_vcaConnected == false && TabPage != 0)
                    SetOption("configMode", "true");

                PropertyPanel pp = m_pluginControl.PropertyPanel;
                if (pp == null)
                {
                    pp = m_pluginControl.RecreatePropertyPanel();
                }

                // check if we need to update the current tab
                if (TabPage != 0)
                    PluginControl_tabPageSet(TabPage);

                if (pp != null)
                {
                    if (m_pluginControl.UpdatePropertyPanelSize(pp, GetSizeFromPlugin()))
                        m_pluginControl.UpdateSize();

                    if (!pp.IsDisposed)    // Setting the property panel may produce access violation(IDisposable???), so check first
                        VCA.PropertyPanel = pp.Handle;
                }

                // Set before the edit-mode handler runs again, so that handler sees the plugin as
                // connected.
                m_vcaConnected = true;
                PluginControl_editModeChanged(m_pluginControl.EditMode);
                m_parentDynControl?.AddValue("VCAConfigurationPluginWrapper", this, new ValueOptions());
            }
        }
        else if (state == VcaConfigStates.britetecNoConfig || state == VcaConfigStates.britetecError || state == VcaConfigStates.britetecPending)
        {
            m_vcaConnected = false;
            if (state == VcaConfigStates.britetecError)
                m_parentDynControl.AddErrorMessage("VcaConfigStates.britetecError");
        }

        // Stored for every state, including those not handled above.
        m_lastState = state;
    }

    /// <summary>
    /// Keeps the plugin control's default panel size when the plugin is missing, disconnected or
    /// reports viproc id 327681.
    /// </summary>
    public System.Drawing.Size GetSizeFromPlugin()
    {
        System.Drawing.Size size = new Size(VCAPluginControl.PluginDefaultPropertyPanelWidth, VCAPluginControl.PluginDefaultPropertyPanelHeight);
        if (VCA == null ||
            VCA.GetViprocID() == 327681 ||
            VCA.Config == null ||
            VCA.IsConnected == false)
            return size;

        try
        {
            // Example: "<width>400</width><height>300</height>" gives 400x300. A missing marker or
            // an unparsable number keeps that dimension's default, and an exception returns
            // whatever was set before it.
            string result = VCA.Config.GetOption("propertyPanel");
            int start = -1;
            if (!string.IsNullOrEmpty(result))
            {
                start = result.IndexOf(w_start);
                if (start != -1)
                {
                    start += w_start.Length;
                    int val;
                    if (Int32.TryParse(result.Substring(start, result.IndexOf("</", start) - start), out val))
                        size.Width = val;
                }
                start = result.IndexOf(h_start);
                if (start != -1)
                {
                    start += h_start.Length;
                    int val;
                    if (Int32.TryParse(result.Substring(start, result.IndexOf("</", start) - start), out val))
                        size.Height = val;
                }
            }
        }
        catch (System.Exception) { }
        return size;
    }
}
}
