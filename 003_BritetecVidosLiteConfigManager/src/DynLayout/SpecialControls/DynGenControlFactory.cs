/*
 * Builds generated form controls of type T, each described by an XML string made from a schema
 * item, and keeps them in one list. Each public Create method collects attribute strings and picks
 * a schema element type, then hands off to a shared private builder. The builder adds a default
 * width and a table-layout location, creates a T, sets its key, ID and XML, and stores it only
 * when XML came back. CreateInitControls later passes all stored XML to the settings object under
 * the value-map name and seeds each resulting control's value. RemoveControls undoes this by key,
 * so controls must be created before either call.
 */
using System;
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Onvif;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  /// <summary>
  /// Each control is a new T cast to IDynGenControl, so T must implement that interface or the cast
  /// throws.
  /// </summary>
  public class DynGenControlFactory<T> where T : class, new()
  {
    private OnvifSettings m_onvifSettings = null;
    private List<IDynGenControl> m_controls = new List<IDynGenControl>();
    public List<IDynGenControl> Controls
    {
      get { return m_controls; }
    }
    private string m_valmapDynGenControls = "";
    private string m_cidPrefix = "";
    private string m_tlpLocationName = "";

    public DynGenControlFactory(OnvifSettings onvifSettings,
      string valmapDynGenControls, string cidPrefix, string tlpLocationName)
    {
      m_onvifSettings = onvifSettings;
      m_valmapDynGenControls = valmapDynGenControls;
      m_cidPrefix = cidPrefix;
      m_tlpLocationName = tlpLocationName;
    }


    #region Create control items
    public IDynGenControl CreateTextBox(string key, string label,
      int col, int row, string[] attributes = null)
    {
      // The attributes go into a new list because the builder appends its width and location
      // entries to it.
      List<string> lstAttributes = new List<string>();
      if (attributes != null)
      {
        foreach(string attr in attributes)
        {
          lstAttributes.Add(attr);
        }
      }
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
          OnvifSchemaItemElementTypeEn.String, label);
      return CreateControlItemControlXml(
        key, onvifSchemaItem, label, lstAttributes, col, row);
    }
    public IDynGenControl CreateLabel(string key, string label,
      int col, int row, string[] attributes = null)
    {
      List<string> lstAttributes = new List<string>();
      if (attributes != null)
      {
        foreach (string attr in attributes)
        {
          lstAttributes.Add(attr);
        }
      }
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
        OnvifSchemaItemElementTypeEn.String, label);
      // This setting is the only difference from a text box, which uses the same string schema
      // item.
      onvifSchemaItem.ReplaceDefaultDynControl = "label";
      return CreateControlItemControlXml(key, onvifSchemaItem, label,
        lstAttributes, col, row);
    }
    public IDynGenControl CreateComboBox(string key, List<string> values,
      string label, int col, int row, string[] attributes = null)
    {
      List<string> lstAttributes = new List<string>();
      if (attributes != null)
      {
        foreach (string attr in attributes)
        {
          lstAttributes.Add(attr);
        }
      }
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
          OnvifSchemaItemElementTypeEn.Enum, label);
      onvifSchemaItem.Values = values;
      return CreateControlItemControlXml(
        key, onvifSchemaItem, label, lstAttributes, col, row);
    }
    public IDynGenControl CreateSpinboxInt(string key,
      Int32ValueContainer ivcMin, Int32ValueContainer ivcMax,
      string label, int col, int row)
    {
      List<string> lstAttributes = new List<string>();
      // The minimum is emitted whenever it holds a single value, but the maximum only when it is
      // also positive: a max of 0 adds no maxval, while 100 adds "maxval='100'".
      if (!ivcMin.MultipleValue) { lstAttributes.Add(string.Format("minval='{0}'", ivcMin.Value)); }
      if (!ivcMax.MultipleValue && (ivcMax.Value > 0)) { lstAttributes.Add(string.Format("maxval='{0}'", ivcMax.Value)); }
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
          OnvifSchemaItemElementTypeEn.Int, label);
      return CreateControlItemControlXml(
        key, onvifSchemaItem, label, lstAttributes, col, row);
    }
    public IDynGenControl CreateSpinboxDecimal(string key,
      DecimalValueContainer dvcMin, DecimalValueContainer dvcMax,
      string label, int col, int row)
    {
      List<string> lstAttributes = new List<string>();
      // Same rule as the integer spinbox, applied to decimal bounds.
      if (!dvcMin.MultipleValue) { lstAttributes.Add(string.Format("minval='{0}'", dvcMin.Value)); }
      if (!dvcMax.MultipleValue && (dvcMax.Value > 0)) { lstAttributes.Add(string.Format("maxval='{0}'", dvcMax.Value)); }
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
          OnvifSchemaItemElementTypeEn.Decimal, label);
      return CreateControlItemControlXml(
        key, onvifSchemaItem, label, lstAttributes, col, row);
    }
    public IDynGenControl CreateCheckBox(string key, string label,
      int col, int row)
    {
      // No attributes are accepted, so the builder's default width and location are the only ones.
      List<string> lstAttributes = new List<string>();
      OnvifSchemaItem onvifSchemaItem =
        new OnvifSchemaItem(OnvifSchemaItemTypeEn.Simple,
          OnvifSchemaItemElementTypeEn.Boolean, label);
      return CreateControlItemControlXml(
        key, onvifSchemaItem, label, lstAttributes, col, row);
    }
    private IDynGenControl CreateControlItemControlXml(string key,
      OnvifSchemaItem onvifSchemaItem, string ctrlLabel,
      List<string> attributes, int col, int row)
    {
      bool withWidth = false;
      foreach(string attribute in attributes)
      {
        // Matching on the "width=" prefix means a caller entry such as "width='30'" suppresses the
        // default of 18.
        if (attribute.StartsWith("width=")) { withWidth = true; break; }
      }
      if (!withWidth) { attributes.Add("width='18'"); }
      // With col 1 and row 2 this yields "tlplocation='<name>,1,2'", using the layout name given
      // to the constructor.
      attributes.Add(string.Format("tlplocation='{0},{1},{2}'", m_tlpLocationName, col, row));

      T prototype = new T();
      IDynGenControl prototypeControl = (IDynGenControl)prototype;
      prototypeControl.Key = key;
      // The ID is the prefix joined to the key, so prefix "cid" and key "Port" give "cidPort".
      prototypeControl.ID = string.Format("{0}{1}", m_cidPrefix, prototypeControl.Key);
      prototypeControl.ControlXml = OnvifTools.CreateControlXML(
        onvifSchemaItem, prototypeControl.ID, prototypeControl.Key,
        ctrlLabel, attributes);
      // When no XML is produced the control is dropped: it is not stored, and the caller receives
      // null.
      if (string.IsNullOrEmpty(prototypeControl.ControlXml))
      {
        return null;
      }
      m_controls.Add(prototypeControl);
      return prototypeControl;
    }
    #endregion Create control items

    public void CreateInitControls()
    {
      // With nothing created, the settings object is not called at all.
      if (m_controls.Count == 0) { return; }

      List<string> lstControlXmls = new List<string>();
      foreach(IDynGenControl item in m_controls)
      {
        lstControlXmls.Add(item.ControlXml);
      }
      // All XML is registered in one call before any values are set, since each control is looked
      // up by key right after.
      m_onvifSettings.CreateCMDynControls(m_valmapDynGenControls, lstControlXmls);
      foreach(IDynGenControl item in m_controls)
      {
        IDynControl masterControl = m_onvifSettings.GetSlave(item.Key);
        // A pending edit recorded by SetControlChanged takes precedence over the control's stored
        // value.
        masterControl.ValueString = item.Changed ? item.NewValue : item.Value;
      }
    }

    public void RemoveControls()
    {
      if (m_controls.Count == 0) { return; }

      List<string> keys = new List<string>();
      foreach (IDynGenControl item in m_controls)
      {
        keys.Add(item.Key);
      }
      // Controls are removed from the settings object by key, then the local list is emptied so
      // that later lookups find nothing.
      m_onvifSettings.RemoveCMDynControls(m_valmapDynGenControls, keys);
      m_controls.Clear();
    }

    public IDynGenControl GetControl(string key)
    {
      foreach(IDynGenControl control in m_controls)
      {
        // Keys are compared exactly, and the first match wins if a key was created twice.
        if (control.Key == key) { return control; }
      }
      return null;
    }

    public void SetControlChanged(string val, string key)
    {
      foreach (IDynGenControl control in m_controls)
      {
        // Only the first control with the key is marked; an unknown key changes nothing.
        if (control.Key == key) { control.NewValue = val; control.Changed = true; break; }
      }
    }
  }
}
