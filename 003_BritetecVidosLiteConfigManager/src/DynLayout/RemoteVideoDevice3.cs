/*
 * Wraps a RemoteVideoDeviceControl3 as a dynamic layout control. One shared ClassInfo, built on
 * first use, registers the name "RemoteVideoDevice3" with a factory delegate. Each instance passes
 * load, value, write-confirmation, error and reset calls to the control made in its constructor.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class RemoteVideoDevice3 : DynControl<RemoteVideoDeviceControl3>
  {
    private static ClassInfo m_classInfo = null;
    public override ClassInfo ClassInfo        { get { return GetClassInfo(); } }

    /// <summary>
    /// The Attributes argument is not read, and every call returns a new wrapper.
    /// </summary>
    public static IDynControl CreateDynControl(Attributes a)
    {
      return new RemoteVideoDevice3();
    }

    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("RemoteVideoDevice3");
        m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
      }
      return m_classInfo;
    }

    public override void LoadValues()
    {
      // Every load runs the control's Reset before its LoadValues.
      DControl.Reset();
      DControl.LoadValues();
    }

    public override void AddValue( string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null)
    {
      DControl.SetValue(id, val, vo);
    }

    public override void ValueWritten(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
    {
      DControl.ValueWritten(id, vo);
    }
    
    public override void RWError(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo)
    {
      DControl.RWError(id, vo);
    }

    /// <summary>
    /// Saving is a no-op at this level.
    /// </summary>
    public override void SaveValues() { }
    
    public override void Reset()
    {
      DControl.Reset();
    }

    public RemoteVideoDevice3()
    {
      // The control is given a reference back to this wrapper.
      m_control = new RemoteVideoDeviceControl3(this);
    }

  }
}
