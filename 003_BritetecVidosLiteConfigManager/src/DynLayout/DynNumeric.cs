/*
 * A numeric dynamic-layout control base that keeps its value, limits, scale and multiple-value
 * flag in a DynNumMapper and exposes them through the value, display and CSV properties. Setup
 * comes through SetAttribute, which passes every key to the base class and the mapper before it
 * handles parity checks, width and an optional ISO 8601 duration mode. In duration mode the mapper
 * holds a plain count of seconds, minutes, hours or days. ValueString and AddValue exchange "PT…"
 * strings, which FromPT and ToPT convert. Received values are merged in AddValue, and IsValidData
 * applies the odd/even rule to the displayed value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  /// <summary>
  /// Dynamic numeric
  /// </summary>
  public abstract class DynNumeric<T> : DynControl<T>, IDynNumeric where T : class
  {
    protected DynNumMapper m_mapper;
    protected bool m_init;
    private static string tr(string text) { return Translator.Translate("DynNumeric", text); }
    public int DecimalPlaces { get { return m_mapper.DecimalPlaces; } }
    public virtual decimal Maximum { get { return m_mapper.Max; } set { m_mapper.Max = value; } }
    public virtual decimal Minimum { get { return m_mapper.Min; } set { m_mapper.Min = value; } }
    public decimal Increment { get { return m_mapper.Increment; } set { m_mapper.Increment = value; } }
    public decimal Scale { get { return m_mapper.Scale; } }
    public override bool MultipleValue
    {
      get { return m_mapper.MultipleValue; }
      set { m_mapper.MultipleValue = value; }
    }
    public override string ValueString
    {
      // In duration mode the mapper's count is wrapped back into a "PT" string, e.g. 5 in minute
      // mode reads as "PT5M".
      get { return m_isoDuration > 0 ? ToPT(m_mapper.ValueString) : m_mapper.ValueString; }
      set
      {
        if (m_isoDuration > 0) { value = FromPT(value); }
        m_mapper.ValueString = value;
        SetState(ControlState.Loaded);
      }
    }
    public override string GuiValue
    {
      get { return m_mapper.DisplayString; }
      // The display text goes into the mapper first. Its value string is then re-read, put into
      // "PT" form when needed and set again through ValueString, which converts it back and marks
      // the control Loaded.
      set { m_mapper.DisplayString = value; this.ValueString = m_isoDuration > 0 ? ToPT(m_mapper.ValueString) : m_mapper.ValueString; }
    }
    public decimal ValueDecimal
    {
      get { return m_mapper == null ? 0 : m_mapper.ValueDeciaml; }
    }
    public override string CsvValue
    {
      get { return m_mapper.FormatString(m_mapper.DisplayValue, GridViewCSV.NumberDecimalSeparator); }
      // Parses with the CSV decimal separator, makes the same round trip through ValueString as
      // GuiValue, and also raises the value-changed event.
      set { m_mapper.UpdateFromDisplay(value, GridViewCSV.NumberDecimalSeparator); ValueString = m_isoDuration > 0 ? ToPT(m_mapper.ValueString) : m_mapper.ValueString; SendEventValueChanged(); }
    }

    public void UpdateValueString()
    {
      m_mapper.UpdateFromValueString(m_mapper.DisplayString, false);
    }

    #region Check
    private enum Check { none, odd, even }
    private Check m_check;
    private int m_isoDuration;
    /// <summary>
    /// Unit size in seconds for each isoDuration attribute value; m_isoDuration is 0 while duration
    /// mode is off.
    /// </summary>
    private static Dictionary<string, int> m_durationFactors = new Dictionary<string, int>() { { "S", 1 }, { "M", 60 }, { "H", 3600 }, { "D", 86400 } };

    public override bool IsValidData()
    {
      return CheckValue(m_mapper.DisplayValue);

    }

    protected bool CheckValue(decimal value)
    {
      string message = null;
      switch (m_check)
      {
        // A non-integer such as 2.5 leaves a remainder of 0.5 and so fails both the odd and the
        // even check.
        case Check.odd: if (value % 2 != 1) { message = tr("Value must be odd"); } break;
        case Check.even: if (value % 2 != 0) { message = tr("Value must be even"); } break;
      }
      // Called on every check; message stays null when the value passes or no rule is set.
      SetStatus(ControlStatus.Error, message);
      return (message == null);
    }
    #endregion

    protected DynNumeric()
    {
      m_mapper = new DynNumMapper();
    }

    public override void SetAttribute(string key, string val)
    {
      base.SetAttribute(key, val);
      m_mapper.SetAttribute(key, val);
      switch (key)
      {
        // A value that is not an exact member name leaves m_check at none, because Enum.TryParse
        // writes the default on failure.
        case "contentcheck": Enum.TryParse(val, out m_check); break;
        case "width": DynSizeTools.SetWidth(val, Control); break;

        // An unknown unit letter sets m_isoDuration to 0 through TryGetValue, which turns duration
        // mode off.
        case "isoDuration": m_durationFactors.TryGetValue(val, out m_isoDuration); break;
      }
    }

    public override object Get(string key)
    {
      switch (key)
      {
        case "minval": return this.Minimum;
        case "maxval": return this.Maximum;
      }
      return base.Get(key);
    }

    private string FromPT(string val)
    {
      // Any text that does not start with "PT", including an empty string, reads as zero units.
      if (!val.StartsWith("PT")) { return "0"; }
      // Total seconds are divided by the unit size and truncated: "PT90M" in hour mode gives 5400
      // / 3600 = 1.5, stored as "1".
      int i = (int)(System.Xml.XmlConvert.ToTimeSpan(val).TotalSeconds / m_isoDuration);
      return i.ToString();
    }

    private string ToPT(string val)
    {
      // Seconds wrap the text as is, including non-integer text.
      if (m_isoDuration == 1) { return "PT" + val + "S"; }
      int i;
      // The stored number is already a count of units, e.g. 5 with minutes gives "PT5";
      // unparsable text is passed through as it is.
      val = "PT" + (int.TryParse(val, out i) ? i.ToString() : val);
      switch (m_isoDuration)
      {
        case 60: return val + "M";
        case 3600: return val + "H";
        case 86400: return val + "D";
      }
      return val;
    }

    public override void Reset()
    {
      m_mapper.ValueString = "";
      base.Reset();
    }

    public override void AddValue(string id, object oval, ValueOptions vo)
    {
      string val = Convert.ToString(oval);
      if (m_isoDuration > 0) { val = FromPT(val); }
      // The first value received is stored. Any later value that differs after conversion sets
      // MultipleValue instead of replacing it.
      if (++this.ReceivedCount == 1)
      {
        m_mapper.ValueString = val;
      }
      else if (m_mapper.ValueString != val)
      {
        this.MultipleValue = true;
      }
      if (State != ControlState.Loaded) { CheckReceiveStatus(); }
    }
  }
}
