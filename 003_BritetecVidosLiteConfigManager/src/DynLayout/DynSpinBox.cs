using System;
using System.Windows.Media.Animation;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class DynSpinBox : DynNumeric<SpinBox>
  {
    public const string Name = "spinbox";
    #region ClassInfo

    private static ClassInfo m_classInfo;

    public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName(Name);
        m_classInfo.SetProperties(DCProperties.ValueString);
        // The same ClassInfo instance is cached and shared by every spin box.
        m_classInfo.createControl = new ClassInfo.CreateControlDelegate((a) => { return new DynSpinBox(new SpinBox(a, IxdalinStyle.Size.Standard, true, TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect)); });
        m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate((a) => { return new WebDynSpinBox(); });
      }
      return m_classInfo;
    }
    #endregion ClassInfo

    #region SetAttribute

    /// <summary>
    /// Set one attribute
    /// </summary>
    /// <param name="key">Attribute key</param>
    /// <param name="val">Attribute value</param>
    public override void SetAttribute(string key, string val)
    {
      base.SetAttribute(key, val);
      switch (key)
      {
        case "width": DynSizeTools.SetWidth(val, Control); break;
        case "readonly":
          bool readOnly = false;
          // Unparsable text leaves the read-only state unchanged.
          if (bool.TryParse(val, out readOnly)) { DControl.ReadOnly = readOnly; }
          break;
      }
    }
    #endregion

    #region Constructor(s)

    /// <summary>
    /// Constructor (standard)
    /// </summary>
    public DynSpinBox(SpinBox control)
    {
      m_control = control;
      // The spin box's own mapper replaces the one made by the base constructor, so attributes and
      // values go to the mapper that drives the control.
      m_mapper = control.Mapper;
      m_mapper.onValueChanged += this_ValueChanged;
      control.TextChanged += Control_TextChanged;
      // The following limit is because VB code in ConfigManager sometimes uses long values
      m_mapper.Max = 65535;
    }

    private void Control_TextChanged(object sender, EventArgs e)
    {
      decimal val;
      // Validates while typing so the odd/even error appears before the value is committed;
      // non-numeric text is not checked.
      if (decimal.TryParse(Control.Text, out val)) { this.CheckValue(val); }
    }

    //Note: needed when web controls implemented
    public DynSpinBox() :
        this(
          new SpinBox(null, IxdalinStyle.Size.Standard, true
          , TextBox.TextStyle.BottomBorder | TextBox.TextStyle.WarningRect))
    {
    }
    #endregion Constructor(s)

    #region IDynNumeric (+ multiple value simplifications)

    /// <summary>
    /// Indicates if the control value has changed
    /// </summary>
    public override bool IsValueChanged
    {
      // Pulls pending typed text into the mapper first so the change flag reflects what the user
      // sees.
      get { DControl.UpdateValue(); return base.IsValueChanged; }
      set { base.IsValueChanged = value; }
    }

    /// <summary>
    /// Getter for the current value of the spinbox
    /// </summary>
    public override string ValueString
    {
      // Same reason: pending text must be committed before reading the value.
      get { DControl.UpdateValue(); return base.ValueString; }
      set { base.ValueString = value; }
    }

    #region ValueChanged

    #region onValueChanged handling (value string changed or scrolled)

    /// <summary>
    /// Event insufficent to detect change: has happened although not
    /// changed. m_mapper.IsChanged differentiates
    /// </summary>
    /// <param name="source"></param>
    protected void this_ValueChanged(DynNumMapper.Source source)
    {
      // Changes during initialisation or while frozen are value loads, not user edits, and must
      // not set the changed flag.
      if (m_init || this.State == ControlState.Freeze) { return; }
      // Only display-side changes come from the user; value-string changes come from loading.
      if (source == DynNumMapper.Source.Display)
      {
        IsValidData();
        IsValueChanged = true;
      }
    }
    #endregion
    #endregion

    #endregion IDynNumeric
  }
}
