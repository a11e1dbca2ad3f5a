/*
 * Implements a display-only message line for dynamic layouts. DynInfoLine wraps an info control
 * with an icon, a tooltip and an optional click event, while WebDynInfoLine only keeps the value
 * as a string. Both report the same ClassInfo, registered as "infoline", whose factories create
 * one or the other. The constructor builds the control and then applies the layout attributes
 * through SetAttribute, which maps each recognized key to a control property.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class DynInfoLine : DynControl<DynInfoLineControl>
  {
    static ClassInfo m_classInfo;

    protected DynInfoLine(Attributes attributes)
    {
      m_control = new DynInfoLineControl();
      // The tooltip is shown as a balloon and stays up for 30 seconds.
      ToolTip toolTip = ToolTip;
      toolTip.IsBalloon = true;
      toolTip.AutoPopDelay = 30000; // in ms => 30 seconds

      DControl.toolTip = toolTip;

      // Clicks on the inner rich text box become value-changed events only when sendeventonclick
      // was set.
      DControl.RichTextBoxControl.Click += RichTextBox_Click;

      // The control is created before the attribute loop because SetAttribute ignores every key
      // while DControl is null.
      if (attributes != null)
      {
        foreach (var attribute in attributes)
        {
          SetAttribute(attribute.Key, attribute.Value);
        }
      }
    }

    private void RichTextBox_Click(object sender, EventArgs e)
    {
      if (DControl.SendEventOnClick)
      {
        SendEventValueChanged();
      }
    }

    public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

    public override string ValueString
    {
      get
      {
        return DControl.Message;
      }
      set
      {
        // Writing the message also marks the control as loaded.
        DControl.Message = value;
        SetState(ControlState.Loaded);
      }
    }

    public static IDynControl CreateDynControl(Attributes a)
    {
      return new DynInfoLine(a);
    }

    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("infoline");
        m_classInfo.SetProperties(DCProperties.ValueString);
        m_classInfo.createControl = CreateDynControl;
        m_classInfo.createWebControl = WebDynInfoLine.CreateDynControl;
      }
      return m_classInfo;
    }

    public override void SetAttribute(string key, string val)
    {
      if (DControl == null)
        return;
      base.SetAttribute(key, val);
      switch (key)
      {
        case "width":
          DynSizeTools.SetWidth(val, Control);
          break;
        case "icon":
          switch (val)
          {
            case "error":
              DControl.Icon = InfoLineIcon.Error;
              break;
            case "exclamation":
              DControl.Icon = InfoLineIcon.Exclamation;
              break;
            case "information":
              DControl.Icon = InfoLineIcon.Information;
              break;
            case "question":
              DControl.Icon = InfoLineIcon.Question;
              break;
            case "ok":
              DControl.Icon = InfoLineIcon.Ok;
              break;
            case "wrench":
              DControl.Icon = InfoLineIcon.Wrench;
              break;
            case "none":
              DControl.Icon = InfoLineIcon.None;
              break;
          }
          break;
        case "fontSize":
          // The size from the layout is multiplied by the Windows scale factor, and the current
          // font family is kept.
          DControl.Font = new System.Drawing.Font(DControl.Font.FontFamily, DynLayoutTools.ToFloat(val) * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
          break;

        case "msgraw":
          DControl.RawMessage = val;
          break;
        case "msg":
          // The text is converted with StringTools.ConvertFromXML first; the exact token
          // MsgFuncNotSupportedOnOS is replaced by the shared message from DynControlCollection.
          string tmp = StringTools.ConvertFromXML(val);
          if (tmp == "MsgFuncNotSupportedOnOS")
            DControl.Message = DynControlCollection.MsgFuncNotSupportedOnOS;
          else
            DControl.Message = tmp;
          break;
        case "borderstyle":
          switch (val)
          {
            case "fixed3d":
              DControl.BorderStyle = BorderStyle.Fixed3D;
              break;
            case "fixedsingle":
              DControl.BorderStyle = BorderStyle.FixedSingle;
              break;
            case "none":
              DControl.BorderStyle = BorderStyle.None;
              break;
          }
          break;
        case "custombackcolor":
          switch (val)
          {
            // Only TabPageBackgroundColor is recognized; it maps to the group box background
            // color.
            case "TabPageBackgroundColor":
              DControl.CustomBackColor = LayoutManagement.ColorScheme.GroupBoxBackColor;
              break;
          }
          break;
        case "textforecolor":
          try
          {
            // The value is parsed as hexadecimal and passed to FromArgb(int), whose top byte is
            // alpha. So "FFFF0000" is opaque red, while "FF0000" has alpha 0; text that does not
            // parse is ignored.
            DControl.RichTextBoxControl.ForeColor = System.Drawing.Color.FromArgb(System.Convert.ToInt32(val, 16));
          }
          catch
          {
          }
          break;
        case "cursor":
          // Any value other than "hand" restores the default cursor, which is applied to both the
          // wrapper and the inner rich text box.
          System.Windows.Forms.Cursor cur = System.Windows.Forms.Cursors.Default;
          if (val == "hand")
          {
            cur = System.Windows.Forms.Cursors.Hand;
          }

          DControl.Cursor = cur;
          DControl.RichTextBoxControl.Cursor = cur;
          break;
        case "sendeventonclick":
          DControl.SendEventOnClick = GuardedConvert.ToBoolean(val);
          break;
      }
    }
  }

  public class WebDynInfoLine : DynControl<object>
  {
    /// <summary>
    /// The web variant has no visible control; the value is only stored in this string, and
    /// attributes are not applied.
    /// </summary>
    private string m_value = "";

    public WebDynInfoLine()
    {
    }

    public static IDynControl CreateDynControl(Attributes a)
    {
      return new WebDynInfoLine();
    }

    public override ClassInfo ClassInfo { get { return DynInfoLine.GetClassInfo(); } }

    public override string ValueString
    {
      get { return m_value; }
      set { m_value = value; }
    }
  }
}
