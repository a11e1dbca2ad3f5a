/*
 * Draws a horizontal row of numbered step circles joined by lines, with word-wrapped labels below
 * and optional message icons above, and wraps it as a dynamic-layout control bound to a step
 * number. DynStepIndicatorBase builds Step objects from the "step" child nodes of its config node
 * in LoadValues and hands them to AddSteps. Its ValueString sets CurrentStep, which marks every
 * step up to that number active. Init computes each circle's x position and the hover rectangles
 * for tooltips. It waits until the control has a non-zero size and runs again on resize, on new
 * steps or messages, and from OnPaint while still pending. Tooltips show from MouseMove only while
 * the control is not frozen, and it stays frozen until Freeze(false) is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  /// <summary>
  /// One entry of the indicator. Index is its number and dictionary key, Active selects the filled
  /// colors, and Xpos is the left edge of its circle, written by Init.
  /// </summary>
  public class Step
  {
    public int Index { get; set; }
    public bool Active { get; set; }
    public string Label { get; set; } = "";
    public string Tooltip { get; set; } = "";
    public Image Icon { get; set; }
    public Image MessageIcon { get; set; }
    public string MessageTooltip { get; set; } = "";
    public int Xpos { get; set; }

    public Step(int index, string label)
    {
      Index = index;
      Label = label;
    }
  }


  public class DynStepIndicatorControl : Control,
  IIxdalinControl, IStatus, IDynStepIndicator
  {
    /// <summary>
    /// Add and remove do nothing, so handlers are never kept; the control always reports ReadOnly
    /// as true.
    /// </summary>
    public event EventHandler ReadOnlyChanged
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Keyed by step index, so enumeration runs in ascending order, which layout and painting rely
    /// on.
    /// </summary>
    private SortedDictionary<int, Step> m_steps = new SortedDictionary<int, Step>();
    public int MarginX { get; set; } = WinUtil.REM(4.0f);
    public int MarginY { get; set; } = WinUtil.REM(2.5f);

    public int CurrentStep
    {
      get => m_currentStep;
      set
      {
        m_currentStep = value;
        foreach (var step in m_steps)
        {
          // Steps up to and including the current one are active: CurrentStep 2 activates steps 1
          // and 2, and 0 deactivates every step numbered from 1.
          step.Value.Active = step.Key <= m_currentStep;
        }
        Refresh();
      }
    }

    public IndicatorTypeEn IndicatorType { get; set; }

    public string Label
    {
      get => "";
      set { }
    }

    public bool ReadOnly
    {
      get => true;
      set { }
    }

    public IxdalinStyle Style
    {
      get => m_style;
    }

    public ControlStatus Status
    {
      get => m_errorState;
      // Only SetDisplayStatus writes it; the message passed there is not kept.
      private set
      {
        if (m_errorState != value)
        {
          m_errorState = value;
        }
      }
    }

    public bool HasStatusArea { get; } = true;

    private IxdalinStyle m_style;
    private int REM_0p1 = WinUtil.REM(0.1);
    private int REM_0p7 = WinUtil.REM(0.7);
    private int REM_1 = WinUtil.REM(1);
    private int REM_2 = WinUtil.REM(2);
    private int REM_2p3 = WinUtil.REM(2.3);
    private ControlStatus m_errorState = ControlStatus.Normal;
    private int m_currentStep = 0;
    private bool m_initDone = false;
    private int m_circleDiameter;
    private int m_circleCenterSpace;
    private FontInfo m_fontInfo;
    private SolidBrush m_sbStepDisabled = new SolidBrush(IxdalinColors2.IxdalinLightGrayW50);
    private SolidBrush m_sbStepEnabled = new SolidBrush(IxdalinColors2.IxdalinLightBlue);
    private SolidBrush m_sbStepTextDisabled = new SolidBrush(IxdalinColors2.IxdalinLightGray);
    private SolidBrush m_sbStepTextEnabled = new SolidBrush(IxdalinColors2.IxdalinWhite);
    private SolidBrush m_sbStepLabelDisabled = new SolidBrush(IxdalinColors2.IxdalinLightGray);
    private SolidBrush m_sbStepLabelEnabled = new SolidBrush(IxdalinColors2.IxdalinBlack);
    /// <summary>
    /// In milliseconds. It sets both how long a tooltip shows and the timer that lets the same
    /// tooltip show again.
    /// </summary>
    private int m_tooltipIntervall = 3000;
    private ToolTip m_tooltip;
    /// <summary>
    /// Text of the tooltip last shown. ShowTooltip skips a repeat of it until the timer or Freeze
    /// resets it to "".
    /// </summary>
    private string m_tooltipObject;
    private System.Windows.Forms.Timer m_tooltipTimer;
    /// <summary>
    /// Hover areas filled by Init, mapping circle and message-icon rectangles to their tooltip
    /// texts.
    /// </summary>
    private Dictionary<Rectangle, string> m_tooltipRegions = new Dictionary<Rectangle, string>();
    /// <summary>
    /// Starts frozen, so no tooltips appear until Freeze(false) is called.
    /// </summary>
    private bool m_freeze = true;

    public DynStepIndicatorControl()
    {
      m_style = new TextBoxStyle(this, IxdalinStyle.Size.Small);
      m_fontInfo = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Large);

      // User painting with double buffering and redraw on resize; all drawing happens in OnPaint.
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.DoubleBuffer, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);

      m_tooltipTimer = new System.Windows.Forms.Timer();
      m_tooltipTimer.Tick += TooltipTimer_Tick;
      m_tooltipTimer.Interval = m_tooltipIntervall;

      this.Resize += DynStepIndicatorControl_Resize;
      this.MouseMove += DynStepIndicatorControl_MouseMove;
    }

    public void AddSteps(List<Step> steps)
    {
      m_steps.Clear();
      foreach (var step in steps)
      {
        // When several steps share an Index, only the first one is kept.
        if (!m_steps.ContainsKey(step.Index))
        {
          m_steps.Add(step.Index, step);
        }
      }
      Init();
    }

    public void SetDisplayStatus(ControlStatus state, string message)
    {
      Status = state;
      Invalidate();
    }

    public void SetMessage(int stepIndex, string tooltip, string icon)
    {
      // An index with no step is ignored. Init runs again so the message icon's hover rectangle is
      // added.
      if (!m_steps.TryGetValue(stepIndex, out Step step)) { return; }
      step.MessageIcon = GetImage(icon);
      step.MessageTooltip = tooltip;
      Init();
      Refresh();
    }

    private Image GetImage(string image)
    {
      // Icon names known to DynImageButton are drawn from the icon font at REM_2 size, in their
      // first color when colors are given. Other names go to IconManager.GetImage.
      if (DynImageButton.TryGetIxdalinIcon(image, out var icon))
      {
        if (icon.Colors != null && icon.Colors.Length > 0)
        {
          return IconManager.GetImageFromIxdalinFont(icon.IconText, icon.Colors[0], REM_2);
        }
        else
        {
          return IconManager.GetImageFromIxdalinFont(icon.IconText, REM_2);
        }
      }
      else
      {
        return IconManager.GetImage(image);
      }
    }

    private void Init()
    {
      // With fewer than two steps there is nothing to lay out and OnPaint draws nothing, so layout
      // counts as done.
      if (m_steps.Count < 2)
      {
        m_initDone = true;
        return;
      }
      // A zero-sized control cannot be laid out yet. m_initDone stays false so the next OnPaint
      // tries again.
      if (this.Width == 0 || this.Height == 0)
      {
        m_initDone = false;
        return;
      }
      m_tooltipRegions.Clear();


      m_circleDiameter = 0;
      // Only Small uses the smaller circle; Large and LargeWithIcons both take REM_2.
      // IndicatorType is read here, so a later change shows only after the next Init.
      switch (IndicatorType)
      {
        case IndicatorTypeEn.Small: m_circleDiameter = REM_1; break;
        default: m_circleDiameter = REM_2; break;
      }
      // The usable width runs from the left margin to the last circle's left edge and is split
      // evenly. For example, a 400-pixel control with MarginX 16 and a 32-pixel circle leaves 336.
      // With three steps the circles start at 16, 184 and 352, so the last one ends at 384, 16
      // pixels from the right edge.
      int width = this.Width - (MarginX * 2) - m_circleDiameter;
      m_circleCenterSpace = width / (m_steps.Count - 1);
      int xpos = MarginX;
      foreach (var step in m_steps)
      {
        step.Value.Xpos = xpos;
        // The dictionary is keyed by rectangle, so a later step with an identical rectangle
        // replaces the earlier entry.
        m_tooltipRegions[new Rectangle(xpos, MarginY, m_circleDiameter, m_circleDiameter)] = step.Value.Tooltip;
        if (step.Value.MessageIcon != null)
        {
          // The message icon's rectangle sits REM_2p3 above the circle's top, where OnPaint draws
          // the icon.
          m_tooltipRegions[new Rectangle(step.Value.Xpos, MarginY - REM_2p3, REM_2, REM_2)] = step.Value.MessageTooltip;
        }
        xpos += m_circleCenterSpace;
      }
      m_initDone = true;
    }

    public void Clear()
    {
      // Setting CurrentStep to 0 deactivates every step and refreshes before the messages are
      // cleared.
      CurrentStep = 0;
      foreach (var step in m_steps)
      {
        step.Value.MessageIcon = null;
        step.Value.MessageTooltip = "";
      }
      Init();
      Refresh();
    }

    private void ShowTooltip(string tooltip, Rectangle r)
    {
      // Nothing is shown while frozen, for empty text, or while the same text is still marked as
      // shown.
      if (m_freeze || string.IsNullOrEmpty(tooltip) || m_tooltipObject == tooltip) { return; }
      // Created lazily, because Freeze disposes it.
      if (m_tooltip == null) { m_tooltip = new ToolTip(); }
      m_tooltipObject = tooltip;
      // Shown REM(1.8) above the hovered rectangle for m_tooltipIntervall milliseconds.
      m_tooltip.Show(tooltip, this, r.X, r.Y - WinUtil.REM(1.8), m_tooltipIntervall);
      m_tooltipTimer.Start();
    }

    public void Freeze(bool on)
    {
      m_freeze = on;
      if (m_freeze)
      {
        m_tooltipTimer.Stop();
        // Reset so the same tooltip can show again after unfreezing.
        m_tooltipObject = "";
        if (m_tooltip != null)
        {
          m_tooltip.Active = false;
          m_tooltip.Dispose();
          m_tooltip = null;
        }
      }
    }

    private void TooltipTimer_Tick(object sender, EventArgs e)
    {
      m_tooltipTimer.Stop();
      // Clears the marker so hovering the same area can show its tooltip again.
      m_tooltipObject = "";
    }

    private void DynStepIndicatorControl_Resize(object sender, EventArgs e)
    {
      Init();
    }

    private void DynStepIndicatorControl_MouseMove(object sender, MouseEventArgs e)
    {
      if (m_freeze) { return; }
      foreach (var r in m_tooltipRegions)
      {
        // The first rectangle in enumeration order that holds the pointer wins.
        if (r.Key.Contains(e.Location))
        {
          ShowTooltip(r.Value, r.Key);
          break;
        }
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Layout that was put off earlier, for instance by a zero size, is computed before drawing.
      if (!m_initDone)
      {
        Init();
      }
      if (m_steps.Count > 1)
      {
        int halfDiameter = m_circleDiameter / 2;
        System.Drawing.Pen pen;
        float penWidth = REM_0p1;
        // Draws the connector between step i-1 and step i, colored by whether step i is active.
        // m_steps[i] needs the keys to run from 1 to Count without gaps, as LoadValues numbers
        // them, or the indexer throws KeyNotFoundException.
        for (int i = 2; i <= m_steps.Count; i++)
        {
          pen = (m_steps[i].Active ? new Pen(m_sbStepEnabled, penWidth) : new Pen(m_sbStepDisabled, penWidth));
          e.Graphics.DrawLine(pen, m_steps[i - 1].Xpos + halfDiameter, MarginY + halfDiameter, m_steps[i].Xpos + halfDiameter, MarginY + halfDiameter);
        }
        float yStep = (MarginY + halfDiameter);
        float yLabel = MarginY + m_circleDiameter + REM_0p7;
        foreach (var step in m_steps)
        {
          if (step.Value.MessageIcon != null)
          {
            e.Graphics.DrawImage(step.Value.MessageIcon, new PointF(step.Value.Xpos, MarginY - REM_2p3));
          }
          e.Graphics.FillEllipse(step.Value.Active ? m_sbStepEnabled : m_sbStepDisabled, step.Value.Xpos, MarginY, m_circleDiameter, m_circleDiameter);
          // The step number is centered in its circle: horizontally on the circle's center and
          // vertically around yStep, using half the text height rounded.
          SizeF size = e.Graphics.MeasureString(step.Key.ToString(), m_fontInfo.Font);
          e.Graphics.DrawString(step.Key.ToString(), m_fontInfo.Font, step.Value.Active ? m_sbStepTextEnabled : m_sbStepTextDisabled, new RectangleF(step.Value.Xpos + halfDiameter - (size.Width / 2), (float)(yStep - Math.Round(size.Height / 2.0f)), size.Width, size.Height));

          // Labels wrap to 80% of the circle spacing. Each line is centered under the circle, with
          // lines stacked REM_0p1 apart starting REM_0p7 below the circle.
          List<string> lines = StringTools.WordWrapL(step.Value.Label, (int)(m_circleCenterSpace * 0.8f), e.Graphics, m_fontInfo.Font);
          float y = yLabel;
          foreach (var line in lines)
          {
            size = e.Graphics.MeasureString(line, m_fontInfo.Font);
            e.Graphics.DrawString(line, m_fontInfo.Font, step.Value.Active ? m_sbStepLabelEnabled : m_sbStepLabelDisabled, new RectangleF(step.Value.Xpos + halfDiameter - (size.Width / 2), y, size.Width, size.Height));
            y += (size.Height + REM_0p1);
          }
        }
      }
    }
  }

  /// <summary>
  /// The Windows Forms form of the bound step indicator, using DynStepIndicatorControl.
  /// </summary>
  public class FormsDynStepIndicator : DynStepIndicatorBase<DynStepIndicatorControl>
  {
  }


  /// <summary>
  /// A dynamic-layout wrapper around an IDynStepIndicator control, whose value string is the
  /// current step number.
  /// </summary>
  public class DynStepIndicatorBase<T> : DynControl<T>
    where T : class, IControl, IDynStepIndicator, new()
  {
    /// <summary>
    /// Static per closed generic type, so each T gets its own ClassInfo; its createControl still
    /// always builds a FormsDynStepIndicator.
    /// </summary>
    private static ClassInfo m_classInfo;

    public T DControl => m_control as T;
    public override ClassInfo ClassInfo => GetClassInfo();

    protected string m_value = "";
    public override string ValueString
    {
      get { return m_value; }
      set
      {
        m_value = value;
        // Setting a single value clears the multiple-value flag. The text is converted with
        // GuardedConvert.ToInt32 and applied as the current step.
        m_multipleValue = false;
        DControl.CurrentStep = GuardedConvert.ToInt32(m_value);
        SetState(ControlState.Loaded);
      }
    }

    public override bool MultipleValue
    {
      get { return m_multipleValue; }
      set
      {
        m_multipleValue = value;
        SetState(ControlState.Loaded);
      }
    }


    #region Constructor

    /// <summary>
    /// Create a default dynamic step indicator control
    /// </summary>
    public DynStepIndicatorBase()
    {
      // Create the step indicator control
      m_control = new T();
    }
    #endregion Constructor

    #region LoadValues

    /// <summary>
    /// Only child nodes with control="step" become steps, numbered 1, 2, 3… in document order, so
    /// other nodes between them leave no gaps in the numbering OnPaint relies on. With no config
    /// node the step list is empty and the control draws nothing.
    /// </summary>
    public override void LoadValues()
    {
      List<Step> steps = new List<Step>();

      if (this.Info.ConfigXmlNode != null && this.Info.ConfigXmlNode.ConfigXmlChildNodes != null)
      {
        int stepIndex = 1;
        foreach (ConfigXmlNode cn in this.Info.ConfigXmlNode.ConfigXmlChildNodes)
        {
          if (cn.Attributes.Get("control").Equals("step"))
          {
            Step step = new Step(stepIndex, cn.Attributes.Get("label"));
            step.Tooltip = cn.Attributes.Get("tooltip");
            steps.Add(step);
            stepIndex++;
          }
        }
      }
      DControl.AddSteps(steps);
    }
    #endregion

    /// <summary>
    /// The attributes are not used.
    /// </summary>
    public static IDynControl CreateDynControl(Attributes a)
    {
      return new FormsDynStepIndicator();
    }


    #region ClassInfo
    public static ClassInfo GetClassInfo()
    {
      if (m_classInfo == null)
      {
        m_classInfo = new ClassInfo();
        m_classInfo.SetName("stepindicator");
        m_classInfo.SetProperties(DCProperties.ValueString);
        m_classInfo.createControl = CreateDynControl;
      }
      return m_classInfo;
    }
    #endregion ClassInfo

    #region SetAttribute

    public override void SetAttribute(string key, string val)
    {
      base.SetAttribute(key, val);
      int size;

      switch (key)
      {
        case "width":
          // A size that WinUtil.TryGetSize can read is applied directly and turns AutoSize off.
          // Other text goes to DynSizeTools.SetWidth.
          if (WinUtil.TryGetSize(val, out size))
          {
            if (Control.Width != size)
            {
              Control.Width = size;
              Control.AutoSize = false;
            }
          }
          else
          {
            DynSizeTools.SetWidth(val, Control);
          }
          break;
        case "height":
          if (WinUtil.TryGetSize(val, out size))
          {
            if (Control.Height != size)
            {
              Control.Height = size;
              Control.AutoSize = false;
            }
          }
          else
          {
            DynSizeTools.SetHeight(val, Control);
          }
          break;
        case "indicatorType":
          // Values other than these three leave IndicatorType unchanged.
          switch (val)
          {
            case "Large": DControl.IndicatorType = IndicatorTypeEn.Large; break;
            case "LargeWithIcons": DControl.IndicatorType = IndicatorTypeEn.LargeWithIcons; break;
            case "Small": DControl.IndicatorType = IndicatorTypeEn.Small; break;
          }
          break;
        case "marginX":
          // Margins that cannot be read as a size are ignored.
          if (WinUtil.TryGetSize(val, out size)) { DControl.MarginX = size; }
          break;
        case "marginY":
          if (WinUtil.TryGetSize(val, out size)) { DControl.MarginY = size; }
          break;
      }
    }
    #endregion SetAttribute

    /// <summary>
    /// Received values are ignored by the step indicator
    /// </summary>
    /// <param name="id"></param>
    /// <param name="val"></param>
    /// <param name="vo"></param>
    public override void AddValue(string id, object val, ValueOptions vo = null)
    {
      // Do not allow the step indicator control to pick up subscribed values
    }

    #region Overrides

    public override string GuiValue
    {
      get
      {
        string val = base.GuiValue;
        // For example, "FF1A2B3C" becomes "1A2B3C" and then "#1A2B3C".
        if (val.Length == 8) { val = val.Substring(2); }  // Strip away alpha (NET 4.8: val mostly 8 bytes)
        if (val.Length == 6 && !val.StartsWith("#")) { val = "#" + val; }
        return val;
      }
      set
      {
        base.GuiValue = value;
      }
    }

    /// <summary>
    /// Freeze the control UI when displayed values are updated
    ///  effectively eliminating intermittent display artifacts.
    /// </summary>
    /// <param name="on">true when control data are to be updated</param>
    public override void Freeze(bool on)
    {
      base.Freeze(on);
      // Also freezes the drawn control, which stops the tooltip timer and disposes the tooltip
      // when on is true.
      DControl.Freeze(on);
    }

    /// <summary>
    /// Set a step message ("index|tooltip|icon") or clear all messages
    /// </summary>
    /// <param name="key">"message" or "clear"</param>
    /// <param name="val">Value</param>
    public override void Set(string key, object val)
    {
      // A null value is ignored for every key.
      if (val == null) { return; }
      switch (key)
      {
        case "message":
          string[] parts = val.ToString().Split('|');
          // Needs exactly three parts, e.g. "2|text|iconname" for step 2. A tooltip containing '|'
          // gives more parts and is dropped.
          if (parts.Length != 3) { return; }
          DControl.SetMessage(GuardedConvert.ToInt32(parts[0]), parts[1], parts[2]);
          break;
        case "clear":
          // Goes back to step 0 and removes every step message.
          DControl.Clear();
          break;
      }
    }
    #endregion
  }
}
