/*
 * Chooses which layout from the Preferences XML collection the dynamic tab control shows. That is
 * the requested element, or an info message when nothing is selected or the app config isn't
 * writable, or an empty layout when the element is missing. Loading the collection calls back into
 * OnConfigCreated, which rebuilds the layout for ConfigViewElementName and, on a reload, resets
 * the resource view's selection to an empty target.
 */
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;



using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;



namespace Britetec.VidosLite.ConfigManager.Resources.SystemConfig
{
  public class LogicSystemConfigView : ConfigViewBase
  {
    protected string tr(string text)
    {
      return Translator.Translate("SystemConfigView", text);
    }

    public LogicSystemConfigView(ResourceView resourceView)
      : base(resourceView)
    {
    }

    protected virtual void OnConfigCreated(bool isReload)
    {
      System.Action<string> pageActivatedHandler = null;
      pageActivatedHandler = page =>
      {
        m_dynTabControl.pageActivated -= pageActivatedHandler;
      };
      m_dynTabControl.pageActivated += pageActivatedHandler;
      InitDynLayout();
      if (isReload)
      {
        m_resourceView.Select(new IoTarget(), "");
      }
    }

    public override void InitDynLayout()
    {
      InitDynLayout(ConfigViewElementName);
    }

    public void LoadXmlFiles(CollectionType type, bool isReload)
    {
      if (type == CollectionType.Preferences)
      {
        // Only the Preferences type loads anything. The callback ignores its bool argument and
        // passes isReload through to OnConfigCreated.
        ConfigXmlCollectionFactory.Instance.Load(CollectionType.Preferences, isReload, (bool config) =>
        {
          OnConfigCreated(isReload);
        });
      }
    }
    
    
    
    
    /// <summary>
    /// Default layout element name used by InitDynLayout(); as a public static field, a change to
    /// it affects every instance.
    /// </summary>
    public static string ConfigViewElementName = "Applications_ConfigManager";
    

    protected void InitDynLayout(string target)
    {
      ConfigXmlCollection col = ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences;
      // Without a loaded Preferences collection, the current layout stays as it is.
      if (col == null)
        return;

      ISystemDataPriv sys = Config.GetConfigFileRef(Config.ConfigFile.AppConfig) as ISystemDataPriv;

      m_configXml = null;
      // Checks run in order: empty target, then write permission, then the target element. The
      // first two show info_message with different text and stop.
      if (String.IsNullOrEmpty(target))
      {
        m_configXml = col.GetConfigXml("info_message");
        if (m_configXml != null)
        {
          InfoMessageItem msg = new InfoMessageItem(tr("Configuration Manager"), tr("No item selected."), InfoMessageIcon.Wrench);
          m_dynTabControl.InfoMessageItem = msg;
          SetConfigXml(m_configXml);
        }
        return;
      }

      // If the app config reference isn't an ISystemDataPriv, sys is null and the permission check
      // is skipped.
      if (sys != null && sys.XmlPermissions != SCDBPermissions.ReadWrite)
      {
        m_configXml = col.GetConfigXml("info_message");
        if (m_configXml != null)
        {
          InfoMessageItem msg = new InfoMessageItem(tr("Configuration Manager"), tr("Database is offline."), InfoMessageIcon.Wrench);
          m_dynTabControl.InfoMessageItem = msg;
          SetConfigXml(m_configXml);
        }
        return;
      }

      m_configXml = col.GetConfigXml(target);

      // A missing target falls back to the empty layout; if that is missing too, the method
      // returns without setting a layout.
      if (m_configXml == null)
      {
        m_configXml = col.GetConfigXml("empty");
        if (m_configXml != null)
        {
          m_dynTabControl.SetConfigXml(m_configXml);
        }
        if (m_configXml == null)
          return;
      }
      SetConfigXml(m_configXml);
    }

    protected virtual List<string> SetConfigXml(ConfigXml configXml)
    {
      // Returns the list the tab control reports, after it creates and activates its page.
      List<string> result = m_dynTabControl.SetConfigXml(m_configXml);
      m_dynTabControl.CreateActivatePage();
      return result;
    }
  }
}
