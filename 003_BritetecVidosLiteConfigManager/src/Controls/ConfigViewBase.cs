/*
 * Base class for configuration views built around a dynamic tab control, which subclasses create
 * in CreateDynTabControl and fill in InitDynLayout. SetInfoMessage and SetWebApp store their input
 * and then rebuild the layout. Freezing is forwarded to the tab control and switches the device
 * monitor the opposite way. Shutdown runs once and releases the tab control and other references.
 * Save results reach subscribers through SendPageValuesSaved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls;

public class ConfigViewBase : IConfigView, IDisposable
{
    #region abbr

    /// <summary>
    /// Raised only by SendPageValuesSaved, with this view as sender; Dispose detaches all
    /// subscribers.
    /// </summary>
    public event Action<IConfigView, LogicDynTabPage, bool, string> pageValuesSaved;

    #endregion

    #region constants

    /// <summary>
    /// A reference type holding one flag, so every holder of the same instance sees the same Tag.
    /// </summary>
    public class CLock
    {
        public bool Tag;
    };

    #endregion

    #region members

    protected bool m_saveEnabled;
    protected bool m_shutdown;
    protected IDynTabControl m_dynTabControl;
    protected bool m_activeView;

    protected InfoMessageItem m_infoMessageItem;
    protected bool m_setInfoMessage;

    protected IDictionary<string, string> m_webAppAttributes;

    protected ResourceView m_resourceView;

    protected bool m_layoutInited;

    protected ConfigXml m_configXml;

    protected IIoTarget m_targets;

    #endregion

    #region properties

    public IDynTabControl DynTabControl => m_dynTabControl;

    /// <summary>
    /// Null while no tab control exists, for example after Shutdown.
    /// </summary>
    public LogicDynTabPage SelectedPage => m_dynTabControl == null ? null : m_dynTabControl.SelectedPage;

    public virtual bool ActiveView
    {
        get => m_activeView;
        set => m_activeView = value;
    }

    public virtual DevSysMonitorControl DevSysMonitorControl => null;

    #endregion

    #region public

    public void SendPageValuesSaved(
        LogicDynTabPage page,
        bool success,
        string message)
    {
        if (pageValuesSaved != null)
            pageValuesSaved(this, page, success, message);
    }

    /// <summary>
    /// Does nothing without a tab control; freezing passes false to stop the monitor and unfreezing
    /// passes true to start it.
    /// </summary>
    public virtual void OnFreeze(bool on)
    {
        if (m_dynTabControl == null)
            return;

        m_dynTabControl.Freeze(on);
        SwitchDevSysMonitorControl(!on);
    }

    protected virtual void SwitchDevSysMonitorControl(bool start)
    {
    }

    public virtual void SaveButtonEnabled(bool enabled)
    {
        m_saveEnabled = enabled;
    }

    public ConfigViewBase(ResourceView resourceView)
    {
        // In library mode the view starts out active.
        if (MainStartup.m_library)
            m_activeView = true;

        m_infoMessageItem = new InfoMessageItem();

        m_resourceView = resourceView;

        // An override of this virtual method runs before any subclass constructor body, so it
        // cannot use fields that body sets.
        CreateDynTabControl();
    }

    protected virtual void CreateDynTabControl()
    {
    }

    public virtual void Shutdown()
    {
        // Makes repeated calls harmless: only the first call releases anything.
        if (m_shutdown)
            return;

        m_shutdown = true;

        m_resourceView = null;
        m_configXml = null;
        m_infoMessageItem = null;

        if (m_dynTabControl != null)
        {
            // Pages are removed before the control itself is shut down and dropped.
            m_dynTabControl.RemoveTabPages();
            m_dynTabControl.Shutdown();
            m_dynTabControl = null;
        }
    }

    public virtual void SetInfoMessage(InfoMessageItem im)
    {
        // Copies the fields into the item this view already holds instead of keeping im; after
        // Shutdown nothing is copied, but the flag is still set and the layout rebuilt.
        if (m_infoMessageItem != null)
        {
            m_infoMessageItem.Caption = im.Caption;
            m_infoMessageItem.Message = im.Message;
            m_infoMessageItem.Icon = im.Icon;
        }
        m_setInfoMessage = true;

        InitDynLayout();
    }

    public virtual void SetWebApp(IDictionary<string, string> attributes)
    {
        m_webAppAttributes = attributes;

        InitDynLayout();
    }

    public virtual bool CheckChangedValues()
    {
        if (m_dynTabControl == null)
            return false;

        return m_dynTabControl.CheckChangedValues();
    }

    public virtual void ReloadValues()
    {
        if (m_shutdown)
            return;

        if (m_dynTabControl != null &&
            m_dynTabControl.SelectedPage != null)
        {
            // Only the selected page is reloaded; other pages keep their current values.
            m_dynTabControl.SelectedPage.LoadValues(null);
        }
    }

    public virtual void Clear()
    {
        DynTabControl.RemoveTabPages();
    }

    public virtual void InitDynLayout()
    {
    }

    public void Dispose()
    {
        // Only the event subscribers are released here; Shutdown handles the tab control.
        pageValuesSaved = null;
    }

    #endregion
}
