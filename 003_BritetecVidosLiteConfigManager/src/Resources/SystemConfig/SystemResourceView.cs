/*
 * Resource view for the Preferences resource. The constructor creates the config view through the
 * virtual CreateConfigView and subscribes that view to the freeze event. It also subscribes to
 * three global events: expert-mode setting changes, external changes to the app config database,
 * and connection-state changes. Each handler ignores events after shutdown and otherwise reloads;
 * the database and settings handlers reload on DeviceManager.SynchronizingObject, while the
 * connection handler reloads on the raising thread. Shutdown removes these subscriptions.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Settings;


namespace Britetec.VidosLite.ConfigManager.Resources.SystemConfig
{
  public class SystemResourceView : ResourceView
  {

    public override CM_Resource Resource
    {
      get { return CM_Resource.Preferences; }
    }

    public override bool ActiveView
    {
      get { return m_activeView; }
      set
      {
        m_activeView = value;
        // The config view takes the new state before the freeze event goes out.
        m_configView.ActiveView = value;

        SendFreezeEvent();
      }
    }

    public override void Shutdown()
    {
      base.Shutdown();
      // Set after base.Shutdown; handlers already queued on the synchronizing thread check it and
      // return.
      m_shutdown = true;
      DisconnectEvents();
      DisconnectEventsForViews();
    }

    public static string tr(string text)
    {
      return Translator.Translate("SystemResourceView", text);
    }

    protected void UpdateStatusBar()
    {
      SendStatusMessage(1, "");
      SendStatusMessage(2, "");
      SendStatusMessage(3, "");
    }

    protected virtual void DisconnectEventsForViews()
    {
      DisconnectEvents(m_configView as LogicSystemConfigView);
    }

    protected void AddEventsForView(LogicSystemConfigView view)
    {
      if (view == null) return;
      freeze += new FreezeEvent(view.OnFreeze);
    }

    protected void AddEvents()
    {
      Settings.Settings.expertModeChanged += new Settings.Settings.SettingsChangedEvent(OnSettingsChanged);

      Config.dbChangedByExternal += new Config.DBChangedByExternalEvent(OnSystemDBChangedByExternalEvent);
      

      
      SystemConfigCollection.connectionStateChanged += new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.ConnectionStateChangedEvent(SystemConfigCollection_connectionStateChanged);
    }

    protected void DisconnectEvents(LogicSystemConfigView view)
    {
      // Removing a newly created delegate works because delegates compare equal by target and
      // method.
      freeze -= new FreezeEvent(view.OnFreeze);
    }

    /// <summary>
    /// The expertModeChanged subscription is removed here as well; OnSettingsChanged also checks
    /// m_shutdown.
    /// </summary>
    private void DisconnectEvents()
    {
      Settings.Settings.expertModeChanged -= new Settings.Settings.SettingsChangedEvent(OnSettingsChanged);

      Config.dbChangedByExternal -= new Config.DBChangedByExternalEvent(OnSystemDBChangedByExternalEvent);

      SystemConfigCollection.connectionStateChanged -= new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.ConnectionStateChangedEvent(SystemConfigCollection_connectionStateChanged);
    }

    private void OnSystemDBChangedByExternalEvent(Config.ConfigFile cf)
    {
      // Ignored while this view is inactive. Only AppConfig changes reload, and the reload is
      // queued on the synchronizing thread.
      if (!m_activeView || m_shutdown || GlobalState.Instance.IsShutdown)
        return;

      if (cf == Config.ConfigFile.AppConfig)
      {
        DeviceManager.SynchronizingObject.BeginInvoke(new Action(Reload), null);
      }
    }

    private void SystemConfigCollection_connectionStateChanged(string srvID, SCConnectEventArgs result)
    {
      if (m_shutdown || GlobalState.Instance.IsShutdown)
        return;

      ISystemConfig root = SystemConfigCollection.RootSystemConfig;
      // Only a connection change of the root system config triggers a reload.
      if (root != null && srvID == root.ID)
      {
        Reload();
      }
    }

    private void OnSettingsChanged(string path, object val)
    {
      if (DeviceManager.SynchronizingObject.InvokeRequired)
      {
        // Re-posts itself with the same arguments to the synchronizing thread, where the shutdown
        // check and the path test then run.
        DeviceManager.SynchronizingObject.BeginInvoke(new Action<string, object>(OnSettingsChanged), new object[] { path, val });
      }
      else
      {

        if (m_shutdown || GlobalState.Instance.IsShutdown)
          return;

        // Only this exact expert-mode setting path triggers a reload.
        if (path == "/config/ConfigManager/ExpertMode")
        {
          Reload();
        }
      }
    }

    
    
    
    protected virtual void CreateConfigView()
    {
      m_configView = new LogicSystemConfigView(this);
    }

    public SystemResourceView() : base()
    {
      // This is a virtual call, so a derived override runs before the derived constructor body and
      // can rely only on state set by field initialisers.
      CreateConfigView();
      AddEventsForView(m_configView as LogicSystemConfigView);
      AddEvents();

    }
  }
}
