/*
 * Windows Forms form of the system resource view. The base constructor calls the overridden
 * CreateConfigView, so m_configView is already a hidden FormsSystemConfigView when this
 * constructor registers it with the main view configuration under Preferences. Its tree, filter
 * and control members return null.
 */
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System.Windows.Forms;

 
using System.Xml.XPath;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;



namespace Britetec.VidosLite.ConfigManager.Resources.SystemConfig
{
  public class FormsSystemResourceView : SystemResourceView, IFormsResourceView
  {
    private static FormsSystemResourceView m_instance = null;
    
    public UserControl FormsControl => null;
    public bool FilterOverTree { set { ; } }
    public IFormsConfigView FormsConfigView => (m_configView as IFormsConfigView);
    public FilterControl FilterControl => null;
    public DBTreeListView Tree => null;
    
    public static new string tr(string text)
    {
      return Translator.Translate("SystemResourceView", text);
    }
    
    public FormsSystemResourceView()
      : base()
    {
      m_instance = this;
      GlobalState.Instance.MainViewConfig.AddConfigControl(this.FormsConfigView, CM_Resource.Preferences);

    }
    
    public override void Reload()
    {
      // The base reload runs first, then the config view rereads its values.
      base.Reload();
      m_configView.ReloadValues();
    }

    protected override void CreateConfigView()
    {
      m_configView = new FormsSystemConfigView(this);
      // The panel starts hidden; setting ActiveView to true shows it.
      FormsConfigView.FormsControl.Hide();
      FormsConfigView.FormsControl.Dock = System.Windows.Forms.DockStyle.Fill;
    }
    protected override void SendFreezeEvent()
    {
      // The three status bar slots are cleared only while active, before the base freeze event is
      // sent.
      if (m_activeView)
      {
        this.UpdateStatusBar();
      }
      base.SendFreezeEvent();
    }

    public void Filter()
    {
      
    }
    
    public void ShowDeviceAllocationEditor()
    {
    }
  }
}
