/*
 * Shows a week or a list of holiday periods as stacked rows. Each row has a clickable label, a
 * DayTimeEdit strip and, when toggling is allowed, an enable checkbox; the rows sit in a
 * vertically scrolling panel under a shared DayTimeHead header and above a bar of cursor-time
 * labels. Rows are held in a SortedDictionary keyed by id, and the Set overloads copy schedule
 * data into them while the getters read it back, translating weekday positions through
 * HDRecordSchedule.DayMapRcpp. Mouse input on the header is forwarded to the rows whose boundaries
 * line up, so one drag can move the same boundary in several rows. The per-row and header
 * checkboxes update each other through handlers that check the shared m_localChange and
 * m_globalChange flags to stop recursion, and edits surface outward through valueChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.RcppTools;
using IxdalinStyle2018 = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Controls
{
  public class WeekTimeEdit : UserControl
  {
    /// <summary>
    /// Row height in pixels, 25 scaled by the Windows DPI factor; Convert.ToInt32 rounds half to
    /// even, so a factor of 1.5 gives 37.5 and then 38.
    /// </summary>
    public static int RowHeight => Convert.ToInt32(25 * IxdalinStyle2018.Scale.WinScale);

    /// <summary>
    /// The numeric values double as the m_days keys of weekday rows, so SetInterval, GetIntervals
    /// and GetIntervalsCount look up Monday as row 0.
    /// </summary>
    public enum Day
    {
      Monday = 0,
      Tuesday = 1,
      Wednesday = 2,
      Thursday = 3,
      Friday = 4,
      Saturday = 5,
      Sunday = 6
    }

    /// <summary>
    /// Values are editor widths in pixels, passed as the constructor's size; the constructor
    /// switches the header to the shorter time format only above 500, which applies to L and XL.
    /// </summary>
    public enum EditorSize
    {
      S = 385,
      M = 481,
      L = 577,
      XL = 769
    };

    /// <summary>
    /// One row of the editor: label, DayTimeEdit and optional enable checkbox laid out left to
    /// right in m_dayPanel, which the owning WeekTimeEdit adds to its flow panel.
    /// </summary>
    internal class DayRow
    {
      internal Label DayTimeLabel;
      internal DayTimeEdit DayTimeEdit;
      WeekTimeEdit m_weekTimeEdit;

      internal string LabelText => DayTimeLabel.Text;
      internal FlowLayoutPanel m_dayPanel;

      /// <summary>
      /// Derives the row state from its holiday period: no period, or a start no earlier than
      /// today's midnight, means Valid and Checked; an earlier start means EventInPast and
      /// Unchecked. For example, a period that started yesterday ends up EventInPast with an empty
      /// box. m_localChange is raised so the CheckedChanged handler does not turn this programmatic
      /// change back into a status change.
      /// </summary>
      private void CheckIfValid(DayTimeEdit dayTimeEdit)
      {
        m_weekTimeEdit.m_localChange = true;

        // Truncating to midnight ignores the time of day, so a period starting at 00:00 today
        // still counts as current.
        var date = DateTime.Now;
        DateTime CurrentDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);

        // check event date
        if (dayTimeEdit.HolidaysPeriod == null || dayTimeEdit.HolidaysPeriod.StartDate >= CurrentDate)
        {
          // Status and check state are written only when they differ from the target value.
          if (dayTimeEdit.EditStatus != DayTimeEdit.Status.Valid)
            dayTimeEdit.EditStatus = DayTimeEdit.Status.Valid;
          if (dayTimeEdit.EnableCheckBox.CheckState != CheckState.Checked)
            dayTimeEdit.EnableCheckBox.CheckState = CheckState.Checked;
        }
        else // event in past
        {
          if (dayTimeEdit.EditStatus != DayTimeEdit.Status.EventInPast)
            dayTimeEdit.EditStatus = DayTimeEdit.Status.EventInPast;
          if (dayTimeEdit.EnableCheckBox.CheckState != CheckState.Unchecked)
            dayTimeEdit.EnableCheckBox.CheckState = CheckState.Unchecked;
        }

        m_weekTimeEdit.m_localChange = false;
      }

      /// <summary>
      /// Row panel width is label column plus editor plus checkbox column; the checkbox column
      /// width is reserved even when the row gets no checkbox.
      /// </summary>
      private void CreateFlowPanel(int top, int editorSize, int height, int datesWidth)
      {
        m_dayPanel = new System.Windows.Forms.FlowLayoutPanel();
        m_dayPanel.AutoSize = false;
        m_dayPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
        m_dayPanel.Margin = new System.Windows.Forms.Padding(0);
        m_dayPanel.Padding = new System.Windows.Forms.Padding(0);
        m_dayPanel.Name = "m_dayPanel";
        m_dayPanel.Size = new System.Drawing.Size(datesWidth + editorSize + CheckBoxRectW, RowHeight);
        m_dayPanel.TabIndex = 0;
      }

      /// <summary>
      /// Builds the label and editor, puts them in the row panel and, when checkbox is true, adds
      /// the enable checkbox with its initial state and two handlers that keep status and check
      /// state in step.
      /// </summary>
      public DayRow(WeekTimeEdit weekTimeEdit, int id, HolidaysPeriod period, int editorSize, int datesWidth, bool checkbox, bool multipleMode,
        int maxIntervals, int labelFontSize, string labelText, int requestedValues, int top = -1)
      {
        m_weekTimeEdit = weekTimeEdit;

        DayTimeLabel = new Label();

        DayTimeLabel.Font = new Font("Arial", labelFontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
        DayTimeLabel.Width = datesWidth;
        DayTimeLabel.Text = labelText;

        // The editor receives the owning control and the label, along with the mode, interval
        // limit and requested value count.
        DayTimeEdit = new DayTimeEdit(editorSize, RowHeight, id, weekTimeEdit, DayTimeLabel, multipleMode, maxIntervals, requestedValues);
        DayTimeEdit.HolidaysPeriod = period;
        DayTimeLabel.Margin = DayTimeEdit.Margin = DayTimeEdit.Padding = DayTimeLabel.Padding = new Padding(0);

        DayTimeLabel.Cursor = HdpiCursor.SystemHandCursor;
        // Label height follows the editor so both line up in the left-to-right row panel.
        DayTimeLabel.Height = DayTimeEdit.Height;

        CreateFlowPanel(top, editorSize, DayTimeEdit.Height, datesWidth);

        m_dayPanel.Controls.Add(DayTimeLabel);
        m_dayPanel.Controls.Add(DayTimeEdit);

        if (checkbox)
        {
          DayTimeEdit.EnableCheckBox = new CheckBox();
          // The top margin centres the checkbox vertically, e.g. a 25-pixel panel and a 17-pixel
          // checkbox give a 4-pixel margin.
          DayTimeEdit.EnableCheckBox.Margin = new Padding(IxdalinStyle2018.WinUtil.REM_0_125, (m_dayPanel.Height - DayTimeEdit.EnableCheckBox.Height) / 2, 0, 0);
          DayTimeEdit.EnableCheckBox.Padding = new Padding(0);
          DayTimeEdit.EnableCheckBox.Width = CheckBoxRectW - IxdalinStyle2018.WinUtil.REM_0_125;
          DayTimeEdit.EnableCheckBox.Text = null;
          // Called before any handler is attached, so setting the initial state raises nothing in
          // this control.
          CheckIfValid(DayTimeEdit);
          // On a status change: Multiple shows an indeterminate box; Valid is re-checked against
          // the period date and may turn into EventInPast; the header checkbox is then recomputed.
          // valueChanged is raised only when the status changed inside this handler.
          DayTimeEdit.editStatusChanged += (sender) =>
          {
            // avoid loop
            // localChange -> CheckedChanged(keine logik)
            // CheckedChanged -> localChange -> CheckedChanged ...
            if (sender.EditStatus == DayTimeEdit.Status.Multiple)
            {
              m_weekTimeEdit.m_localChange = true;
              DayTimeEdit.EnableCheckBox.CheckState = CheckState.Indeterminate;
              m_weekTimeEdit.m_localChange = false;
            }

            // Captured after the Multiple branch but before CheckIfValid, so the comparison below
            // sees only a change made by CheckIfValid.
            var lastDayEditStatus = sender.EditStatus;
            if (sender.EditStatus == DayTimeEdit.Status.Valid)
            {
              CheckIfValid(DayTimeEdit);
            }
            m_weekTimeEdit.UpdateGlobalEnableCB();

            // repaint vertical line if in multiple mode
            if (lastDayEditStatus != sender.EditStatus)
              m_weekTimeEdit.OnValueChanged();
          };


          // update status if checkbox was checked
          // avoid loop
          // localChange -> CheckedChanged(keine logik)
          // CheckedChanged -> localChange -> CheckedChanged ...
          DayTimeEdit.EnableCheckBox.CheckedChanged += (s, a) =>
          {
            // While the header checkbox is pushing its state to all rows, its own handler sets the
            // statuses, so this handler does nothing.
            if (m_weekTimeEdit.m_globalChange)
              return;

            // Only user-driven changes map to a status: Unchecked becomes RemoveByUser and Checked
            // becomes Valid; Indeterminate leaves the status as it is.
            if (!m_weekTimeEdit.m_localChange)
            {
              switch (DayTimeEdit.EnableCheckBox.CheckState)
              {
                case CheckState.Unchecked:
                  DayTimeEdit.EditStatus = DayTimeEdit.Status.RemoveByUser;
                  break;
                case CheckState.Checked:
                  DayTimeEdit.EditStatus = DayTimeEdit.Status.Valid;
                  break;
              }
            }

            // Runs for programmatic changes as well, so the header state and repaint follow every
            // check-state change outside a global change.
            m_weekTimeEdit.UpdateGlobalEnableCB();
            m_weekTimeEdit.OnValueChanged();
            DayTimeEdit.Invalidate();
          };

          // initial global checkbox state
          m_weekTimeEdit.UpdateGlobalEnableCB();

          m_dayPanel.Controls.Add(DayTimeEdit.EnableCheckBox);
        }
      }
    }

    /// <summary>
    /// Raised with no arguments whenever any row's values or enabled state change.
    /// </summary>
    public delegate void ValueChangedEvent();
    /// <summary>
    /// The AddRow asks this handler whether an add happened; with no subscriber the answer is
    /// false.
    /// </summary>
    public event Func<bool> addRequested;
    public event ValueChangedEvent valueChanged;

    /// <summary>
    /// Rows keyed by id: 0 to 6 for weekdays, GetHashCode of a HolidaysPeriod, or an index into
    /// HDRecordHolidays. Key order drives getters such as GetDayTimeUnits, while on-screen order is
    /// the order rows were added.
    /// </summary>
    SortedDictionary<int, DayRow> m_days = new SortedDictionary<int, DayRow>();
    /// <summary>
    /// Translated once at construction and indexed by the Day value when the weekday rows are
    /// built.
    /// </summary>
    string[] m_dayName = new string[] { tr("Monday"), tr("Tuesday"), tr("Wednesday"), tr("Thursday"), tr("Friday"), tr("Saturday"), tr("Sunday") };
    internal bool m_removeAllowed = true;
    private DayTimeHead m_dayTimeHead;

    public DayTimeHead.HeadAppearanceEnum DayTimeHeadAppearance { get { return m_dayTimeHead.HeadAppearance; } set { m_dayTimeHead.HeadAppearance = value; } }

    internal bool m_moveAllowed;
    internal bool m_toggleEnabledAllowed;

    /// <summary>
    /// Counts calls to the holiday Set overloads since the last Clear; CheckMultiple compares it
    /// with each editor's ValueCount.
    /// </summary>
    int m_valuesCount;
    bool m_multipleMode;
    Func<int, Color> m_colorsDelegate;

    int m_labelFontSize = 9;
    int m_maxIntervals = 96;
    int m_editorSize = (int)EditorSize.L;

    const int m_marginLeft = 4;
    /// <summary>
    /// True while the header checkbox handler is writing every row's check state.
    /// </summary>
    internal bool m_globalChange = false;
    /// <summary>
    /// True while check states are changed from code, so the CheckedChanged handlers know the
    /// change was not a user click.
    /// </summary>
    internal bool m_localChange = false;
    /// <summary>
    /// Width of the label column, 100 pixels scaled; static, so every instance shares it.
    /// </summary>
    internal static int m_datesWidth = (int)(IxdalinStyle2018.Scale.WinScale * 100);
    static int CheckBoxRectW = IxdalinStyle2018.WinUtil.REM_1_5;
    int m_scrollWidth = SystemInformation.VerticalScrollBarWidth;

    FlowLayoutPanel m_flowPanel;
    Panel m_flowContainer;
    AddRow m_addRow;
    Control m_layoutControl;
    FlowLayoutPanel m_labelsPanel;
    Label m_labelCurrentTime;
    Label m_labelCursorTimeSpan;
    System.ComponentModel.Container components;

    public int DaysCount { get { return m_days.Count; } }
    public Dictionary<int, string> DaysLabels
    {
      get
      {
        Dictionary<int, string> dayLabels = new Dictionary<int, string>();
        foreach (var day in m_days)
        {
          dayLabels.Add(day.Key, day.Value.LabelText);
        }
        return dayLabels;
      }
    }

    /// <summary>
    /// Header bottom plus the container's bottom margin, which the constructor sets to the
    /// labels-panel height plus m_marginLeft.
    /// </summary>
    public int HeaderFooterHeight { get { return m_dayTimeHead.Bottom + m_flowContainer.Margin.Bottom; } }

    /// <summary>
    /// Room for the header and footer plus one row once any row exists, matching the constructor's
    /// note that the editor shrinks but keeps one row.
    /// </summary>
    public int MinimumHeight
    {
      get
      {
        int height = HeaderFooterHeight;
        if (m_days.Count > 0)
          height += RowHeight;
        return height;
      }
    }

    /// <summary>
    /// Turns a pixel height into a row limit, e.g. 300 with a 100-pixel header and footer and
    /// 25-pixel rows gives 8 rows; a negative remainder becomes 0 rows, which MaxRows raises to 1.
    /// </summary>
    public int MaximumHeight
    {
      set
      {
        value -= HeaderFooterHeight;
        if (value < 0)
          value = 0;
        MaxRows = Convert.ToInt32(Math.Floor((double)((float)value / (float)RowHeight)));
      }
    }

    /// <summary>
    /// Caps both the control and the scroll container at the given row count, never below one row.
    /// </summary>
    public int MaxRows
    {
      set
      {
        if (value < 1)
          value = 1;
        this.MaximumSize = new Size(this.Width, m_dayTimeHead.Height + m_labelsPanel.Height + value * RowHeight);
        m_flowContainer.MaximumSize = new Size(m_flowContainer.Width, value * RowHeight);
        // Adding, laying out and removing the empty control runs m_flowPanel through a layout pass
        // under the new limits.
        m_flowPanel.Controls.Add(m_layoutControl);
        m_flowPanel.PerformLayout();
        m_flowPanel.Controls.Remove(m_layoutControl);
      }
    }

    /// <summary>
    /// intervals defaults to 16 and replaces the field's initial 96; size is the editor width in
    /// pixels, usually an EditorSize value.
    /// </summary>
    public WeekTimeEdit(
      int maxRowsWithoutScroll,
      int size,
      bool setWeekdays,
      bool multiple,
      Func<int, Color> colorsDelegate,
      bool moveAllowed,
      bool removeAllowed,
      bool toggleEnabledAllowed,
      bool addInline,
      int intervals = 16
      )
    {
      // Created before InitializeComponent because the layout code below reads its Height and
      // Bottom.
      m_dayTimeHead = new DayTimeHead(RowHeight);

      InitializeComponent();

      m_labelsPanel.Height = WeekTimeEdit.RowHeight;

      this.DoubleBuffered = true;
      m_multipleMode = multiple;
      m_maxIntervals = intervals;
      m_colorsDelegate = colorsDelegate;
      m_moveAllowed = moveAllowed;
      m_toggleEnabledAllowed = toggleEnabledAllowed;
      m_removeAllowed = removeAllowed;
      m_labelCurrentTime.Text = tr("Current time:") + " 00:00:00";
      m_labelCursorTimeSpan.Text = tr("Selected time:") + " 00:00:00 - 00:00:00";

      m_editorSize = size;
      // Example: size 577, a 100-pixel label column and no checkbox give 677; with a 17-pixel
      // scroll bar and the 4-pixel margin the control is 698 wide.
      int fullWidth = m_editorSize + m_datesWidth + (m_toggleEnabledAllowed ? CheckBoxRectW : 0);

      this.Width = fullWidth + m_scrollWidth + m_marginLeft;

      // control is nested inside m_flowPanel to calculate size
      m_layoutControl = new Control();

      this.MinimumSize = new Size(this.Width, m_dayTimeHead.Height + m_labelsPanel.Height);
      this.MaximumSize = new Size(this.Width, (maxRowsWithoutScroll + 2) * RowHeight); // autoshrink editor if empty (but allow for one row) + header(Height=2) + labels(Height=1)

      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.AutoSize = true;

      m_labelsPanel.Padding = new Padding(m_datesWidth, 0, 0, 0);

      m_flowPanel = new FlowLayoutPanel();
      m_flowPanel.FlowDirection = FlowDirection.TopDown;
      m_flowPanel.Width = fullWidth;
      m_flowPanel.MinimumSize = new System.Drawing.Size(m_flowPanel.Width, 0);
      // Fixed width with unbounded height; the surrounding container supplies the vertical
      // scrolling.
      m_flowPanel.MaximumSize = new System.Drawing.Size(m_flowPanel.Width, Int32.MaxValue);
      m_flowPanel.Padding = m_flowPanel.Margin = new Padding(0);
      m_flowPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_flowPanel.AutoSize = true;

      // container removes horizontal scroll
      m_flowContainer = new Panel();
      m_flowContainer.Left = m_marginLeft;
      m_flowContainer.Width = this.Width - m_marginLeft;
      m_flowPanel.Padding = m_flowContainer.Margin = new Padding(0);
      m_flowContainer.MinimumSize = new System.Drawing.Size(m_flowContainer.Width, 0);
      m_flowContainer.MaximumSize = new System.Drawing.Size(m_flowContainer.Width, maxRowsWithoutScroll * RowHeight);
      m_flowContainer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_flowContainer.AutoSize = true;
      // The bottom margin reserves the labels panel and a small gap; HeaderFooterHeight relies on
      // this value.
      m_flowContainer.Margin = new Padding(0, 0, 0, m_labelsPanel.Height + m_marginLeft);
      m_flowContainer.AutoScroll = true;
      m_flowContainer.HorizontalScroll.Enabled = false;
      m_flowContainer.Controls.Add(m_flowPanel);
      m_flowContainer.Scroll += OnScroll;

      // day time head
      m_dayTimeHead.Top = 0;
      m_dayTimeHead.Left = m_datesWidth + m_marginLeft;
      m_dayTimeHead.Width = this.Width - m_datesWidth;
      // Header ticks are painted over the editor width only, so they align with the row strips.
      m_dayTimeHead.PaintWidth = m_editorSize;

      if (m_toggleEnabledAllowed)
      {
        m_dayTimeHead.EnableCheckBox = new CheckBox();
        m_dayTimeHead.EnableCheckBox.Margin = m_dayTimeHead.EnableCheckBox.Padding = new Padding(0);
        m_dayTimeHead.EnableCheckBox.Width = CheckBoxRectW - IxdalinStyle2018.WinUtil.REM_0_125;
        m_dayTimeHead.EnableCheckBox.Top = (m_dayTimeHead.Height - m_dayTimeHead.EnableCheckBox.Height) / 2;
        // Places the header checkbox at the right edge just left of the scroll bar, above the row
        // checkboxes.
        m_dayTimeHead.EnableCheckBox.Left = m_flowContainer.Right - m_scrollWidth - m_dayTimeHead.EnableCheckBox.Width;
        m_dayTimeHead.EnableCheckBox.CheckState = CheckState.Checked;
        // Pushes the header state into every row: Checked makes rows Valid, any other state makes
        // them RemoveByUser. It returns early when UpdateGlobalEnableCB set the box, and raises
        // m_globalChange so the row handlers skip their own status logic.
        m_dayTimeHead.EnableCheckBox.CheckedChanged += (object s, EventArgs a) =>
        {
          if (m_localChange)
            return;

          m_globalChange = true;

          foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
          {
            if (dayTimeEdit.EnableCheckBox.CheckState != m_dayTimeHead.EnableCheckBox.CheckState)
              dayTimeEdit.EnableCheckBox.CheckState = m_dayTimeHead.EnableCheckBox.CheckState;
            dayTimeEdit.EditStatus = dayTimeEdit.EnableCheckBox.CheckState == System.Windows.Forms.CheckState.Checked ? DayTimeEdit.Status.Valid : DayTimeEdit.Status.RemoveByUser;
          }

          // only setCheckBoxes w/o days does not affect values
          if (m_days.Count > 0)
            OnValueChanged();

          m_globalChange = false;
        };

        this.Controls.Add(m_dayTimeHead.EnableCheckBox);
      }

      m_dayTimeHead.MouseLeave += new EventHandler(OnHeaderMouseLeave);
      m_dayTimeHead.MouseDown += new MouseEventHandler(OnHeaderMouseDown);
      m_dayTimeHead.MouseUp += new MouseEventHandler(OnHeaderMouseUp);
      m_dayTimeHead.MouseMove += new MouseEventHandler(OnHeaderMouseMove);
      m_flowContainer.Top = m_dayTimeHead.Bottom;

      // Values 3 and 2 pick the span format in the trailing comments; only wider editors get the
      // shorter one.
      m_dayTimeHead.PrintTimeSpanHours = 3; // 0:00:00 - 0:00:00
      if (m_editorSize > 500)
        m_dayTimeHead.PrintTimeSpanHours = 2; // 0:00 - 0:00

      // With setWeekdays the seven rows get ids 0 to 6 and the panel keeps room for
      // maxRowsWithoutScroll rows; otherwise an inline add button can head the labels panel.
      if (setWeekdays)
      {
        for (int id = 0; id < 7; id++)
        {
          AddDay(id, m_dayName[id], null);
        }
        m_flowPanel.MinimumSize = new System.Drawing.Size(m_flowPanel.Width, maxRowsWithoutScroll * RowHeight);
      }
      else if (addInline)
      {
        // The add button is half a row high and wide.
        m_addRow = new AddRow(RowHeight / 2, RowHeight / 2);
        m_addRow.addClicked += () =>
        {
          return addRequested != null && addRequested();
        };
        m_labelsPanel.Controls.Add(m_addRow);
        m_labelsPanel.Controls.SetChildIndex(m_addRow, 0);
      }

      // The labels panel was already added in InitializeComponent and is docked to the bottom.
      this.Controls.Add(m_dayTimeHead);
      this.Controls.Add(m_flowContainer);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // After the base disposal the per-id brush cache is released; the static brushes are left
      // alone.
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);

      DisposeBrushes();
    }

    /// <summary>
    /// Presses are forwarded only while the header shows the split or hand cursor, and only to rows
    /// whose Cursor equals the header's, which are the rows chosen during the last move.
    /// </summary>
    private void OnHeaderMouseDown(object sender, MouseEventArgs e)
    {
      if (m_dayTimeHead.Cursor != System.Windows.Forms.Cursors.VSplit && m_dayTimeHead.Cursor != HdpiCursor.SystemHandCursor)
        return;

      foreach (var day in m_days.Values.Where(day => day.DayTimeEdit.Cursor == m_dayTimeHead.Cursor))
        day.DayTimeEdit.OnMouseDown(sender, e);
    }

    /// <summary>
    /// Every row gets the release so a drag started on the header ends in all of them.
    /// </summary>
    private void OnHeaderMouseUp(object sender, MouseEventArgs e)
    {
      foreach (var day in m_days.Values)
        day.DayTimeEdit.OnMouseUp(sender, e);
    }

    /// <summary>
    /// Hovering in the band between Offset and Height, each row is asked whether e.X lies on a
    /// boundary. The first match fixes reference unit ids, and later rows join when their start or
    /// stop unit id matches one of them. While the button is down, moves go to rows whose cursor
    /// matches the header, so a drag stays on the rows it started with.
    /// </summary>
    private void OnHeaderMouseMove(object sender, MouseEventArgs e)
    {
      bool headerHover = m_dayTimeHead.Offset <= e.Y && e.Y < m_dayTimeHead.Height;

      if (!m_dayTimeHead.MousePressed)
      {
        bool anyEditable = true;

        List<DayTimeEdit> editable = new List<DayTimeEdit>();

        if (headerHover)
        {
          int startIndex = -1;
          int stopIndex = -1;

          foreach (var dte in m_days.Values.Select(day => day.DayTimeEdit))
          {
            int startIdx, stopIdx;
            if (dte.ShowVSplit(e.X, out stopIdx, out startIdx))
            {
              var tempIds = dte.UnitIDs;
              if (startIndex == -1 && stopIndex == -1)
              {
                startIndex = tempIds[startIdx];
                stopIndex = tempIds[stopIdx];
              }
              if ((startIndex == tempIds[startIdx]) || (stopIndex == tempIds[stopIdx]))
                editable.Add(dte);
            }
          }
        }
        anyEditable = editable.Count > 0;

        // Split cursor over a shared boundary, hand cursor elsewhere in the band, default outside
        // it.
        m_dayTimeHead.Cursor = headerHover ? anyEditable ? Cursors.VSplit : HdpiCursor.SystemHandCursor : Cursors.Default;

        if (headerHover && anyEditable)
        {
          editable.ForEach(dte => dte.OnMouseMove(sender, e));
          // Rows that do not share the boundary have their mouse state reset so they do not react
          // to the drag.
          foreach (var dte in m_days.Values.Select(day => day.DayTimeEdit).Where(dte => !editable.Contains(dte)))
            dte.ResetMouseStatus();
        }
        else
      if (headerHover)
          foreach (var dte in m_days.Values.Select(day => day.DayTimeEdit))
            dte.OnMouseMove(sender, e);
      }
      else
      {
        foreach (var dte in m_days.Values.Select(day => day.DayTimeEdit).Where(dteitem => dteitem.Cursor == m_dayTimeHead.Cursor))
          dte.OnMouseMove(sender, e);
      }

    }

    /// <summary>
    /// Forwards the leave to every row.
    /// </summary>
    private void OnHeaderMouseLeave(object sender, EventArgs e)
    {
      foreach (var day in m_days.Values.Select(day => day.DayTimeEdit))
        day.OnMouseLeave(sender, e);
    }

    /// <summary>
    /// Creates the footer panel with the selected-span and current-time labels; its height is
    /// overwritten with RowHeight and its texts with translated ones by the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      m_labelsPanel = new FlowLayoutPanel();
      m_labelCursorTimeSpan = new Label();
      m_labelCurrentTime = new Label();
      m_labelsPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_labelsPanel
      // 
      m_labelsPanel.FlowDirection = FlowDirection.LeftToRight;
      m_labelsPanel.Controls.Add(m_labelCursorTimeSpan);
      m_labelsPanel.Controls.Add(m_labelCurrentTime);
      m_labelsPanel.Dock = DockStyle.Bottom;
      m_labelsPanel.Margin = new Padding(0, 0, 0, 0);
      m_labelsPanel.Name = "m_labelsPanel";
      m_labelsPanel.Size = new Size(704, 20);
      m_labelsPanel.TabIndex = 0;
      // 
      // m_labelCursorTimeSpan
      // 
      m_labelCursorTimeSpan.Name = "m_labelCursorTimeSpan";
      m_labelCursorTimeSpan.Anchor = AnchorStyles.Bottom;
      m_labelCursorTimeSpan.TextAlign = ContentAlignment.MiddleLeft;
      m_labelCursorTimeSpan.Width = 232;
      m_labelCursorTimeSpan.AutoSize = true;
      m_labelCursorTimeSpan.TabIndex = 5;
      m_labelCursorTimeSpan.Text = "00:00:00 - 00:00:00";
      // 
      // m_labelCurrentTime
      // 
      m_labelCurrentTime.Name = "m_labelCurrentTime";
      m_labelCurrentTime.Anchor = AnchorStyles.Bottom;
      m_labelCurrentTime.TextAlign = ContentAlignment.MiddleRight;
      m_labelCurrentTime.AutoSize = true;
      m_labelCurrentTime.Width = 160;
      m_labelCurrentTime.TabIndex = 4;
      m_labelCurrentTime.Text = "00:00:00";
      // 
      // WeekTimeEdit
      // 
      this.Controls.Add(m_labelsPanel);
      this.Name = "WeekTimeEdit";
      this.Size = new System.Drawing.Size(704, 232);
      m_labelsPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Drops the cached brushes, resets the value counter so the next holiday Set counts from 1,
    /// and clears each editor's values and current unit value; the rows stay.
    /// </summary>
    public void Clear()
    {
      DisposeBrushes();

      m_valuesCount = 0;
      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
      {
        dayTimeEdit.CurrentUnitValue = 0;
        dayTimeEdit.Clear();
      }
    }

    /// <summary>
    /// With empty labels the next SetLabel takes its text as given instead of switching to the
    /// Multiple text.
    /// </summary>
    public void ClearLabels()
    {
      foreach (var label in m_days.Values.Select(day => day.DayTimeLabel))
        label.Text = String.Empty;
    }

    /// <summary>
    /// Row `day` receives the table's day DayMapRcpp[day]; DayCount - 1 days are read, and a null
    /// table or a missing row is skipped.
    /// </summary>
    public void Set(HDTimeTable tt)
    {
      if (tt == null)
        return;

      for (int day = 0; day < tt.DayCount - 1; day++)
      {
        DayRow dayRow;
        if (m_days.TryGetValue(day, out dayRow))
          dayRow.DayTimeEdit.SetIntervals(tt, HDRecordSchedule.DayMapRcpp[day]);
      }
    }

    /// <summary>
    /// Each row reads the schedule entry that DayMapRcpp maps its position to.
    /// </summary>
    public void Set(HDRecordSchedule rs)
    {
      if (rs == null || rs.Schedule == null)
        return;

      for (int day = 0; day < rs.Schedule.Length; day++)
      {
        DayRow dayRow;
        if (m_days.TryGetValue(day, out dayRow))
          dayRow.DayTimeEdit.SetIntervals(rs.Schedule[HDRecordSchedule.DayMapRcpp[day]]);
      }
    }

    /// <summary>
    /// config is seven equal blocks, one per day; e.g. 672 elements give 96 per day, and row 0
    /// copies the block starting at DayMapRcpp[0] * 96. Elements beyond a multiple of seven are
    /// ignored.
    /// </summary>
    public void Set<T>(T[] config, bool setZeroUnit = false) where T : struct, IComparable
    {
      if (config == null)
        return;

      int intervalsCount = config.Length / 7;

      for (int day = 0; day < 7; day++)
      {
        T[] dayConfig = new T[intervalsCount];
        Array.Copy(config, HDRecordSchedule.DayMapRcpp[day] * intervalsCount, dayConfig, 0, intervalsCount);
        DayRow dayRow;
        if (m_days.TryGetValue(day, out dayRow))
          dayRow.DayTimeEdit.SetIntervals<T>(dayConfig, true);
      }
    }

    public void Update(int oldVal, int newVal)
    {
      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
        dayTimeEdit.UpdateIntervals(oldVal, newVal);
    }

    /// <summary>
    /// Adds or reuses one row per period, up to 25 rows, and merges labels across calls so
    /// differing selections show the Multiple text; the counter goes up even for a null list.
    /// </summary>
    public void Set(List<HolidaysPeriod> periods, Func<int, Color> colorDelegate, int requestedValues = -1)
    {
      m_valuesCount++;

      if (periods == null)
        return;

      foreach (var period in periods)
      {
        if (DaysCount >= 25)
          return;

        // Convert.ToInt32 rounds, so a 12-hour period rounds to 0 days and is skipped, while 18
        // hours becomes 1.
        int periodDays = Convert.ToInt32(period.Duration.TotalDays);
        if (periodDays >= 1)
        {
          // Subtracting one second labels the last covered day, e.g. a 3-day period starting on
          // the 1st shows the 1st to the 3rd.
          string periodLabelText = Utility.DateTimeTools.ToStringDMY(period.StartDate, period.StartDate.Add(period.Duration).AddSeconds(-1), true); // the last day, not the day after
          // A row is reused when a later call passes a period with the same hash code.
          int uniquePeriodId = period.GetHashCode();
          DayRow dayRow = null;
          DayTimeEdit editor = null;
          if (m_days.TryGetValue(uniquePeriodId, out dayRow))
            editor = dayRow.DayTimeEdit;
          if (editor == null)
            editor = AddDay(uniquePeriodId, periodLabelText, period, requestedValues);
          if (editor != null)
          {
            SetLabel(editor.DayTimeLabel, periodLabelText);
            editor.SetIntervals(period.Values, true);
          }
        }
      }
    }

    /// <summary>
    /// Row ids are positions in HolidaySchedule; entries that are null or last under one day are
    /// skipped, and new rows get a HolidaysPeriod whose PrimaryID is that position.
    /// </summary>
    public void Set(HDRecordHolidays rh, Func<int, Color> colorDelegate)
    {
      m_valuesCount++;

      if (rh == null)
        return;

      for (int index = 0; index < rh.HolidaySchedule.Length; index++)
      {
        var holiday = rh.HolidaySchedule[index];

        if (holiday != null && holiday.NumberOfDays >= 1)
        {
          DateTime startTime = new DateTime(holiday.YearAD, (int)holiday.Month, (int)holiday.Day);
          // NumberOfDays counts the start day, so 3 days from the 10th end on the 12th.
          DateTime endTime = startTime.AddDays(holiday.NumberOfDays - 1 /*today is also a day*/);

          string periodLabelText = Utility.DateTimeTools.ToStringDMY(startTime, endTime, true);
          DayRow dayRow = null;
          DayTimeEdit editor = null;
          if (m_days.TryGetValue(index, out dayRow))
            editor = dayRow.DayTimeEdit;
          if (editor == null)
          {
            HolidaysPeriod period = new HolidaysPeriod(holiday);
            period.PrimaryID = index;
            editor = AddDay(index, periodLabelText, period, -1);
          }
          if (editor != null)
          {
            SetLabel(editor.DayTimeLabel, periodLabelText);
            editor.SetIntervals(holiday.HDRecordScheduleItem);
          }
        }
      }
    }

    /// <summary>
    /// First text wins; a later, different text replaces it with the Multiple text, which then also
    /// differs from any further text and stays.
    /// </summary>
    void SetLabel(Label label, string labelText)
    {
      if (label == null)
        return;

      if (String.IsNullOrEmpty(label.Text))
      {
        label.Text = labelText;
      }
      else
      {
        if (label.Text != labelText)
          label.Text = Britetec.VidosLite.ConfigManager.DynLayout.Translations.Multiple;
      }
    }

    /// <summary>
    /// Same day mapping and DayCount - 1 bound as Set(HDTimeTable), but the intervals are loaded as
    /// locked.
    /// </summary>
    public void SetLocked(HDTimeTable tt)
    {
      for (int day = 0; day < tt.DayCount - 1; day++)
      {
        DayRow dayRow;
        if (m_days.TryGetValue(day, out dayRow))
          dayRow.DayTimeEdit.SetLockedIntervals(tt, HDRecordSchedule.DayMapRcpp[day]);
      }
    }

    /// <summary>
    /// The Day value is the row key; with no such row nothing happens.
    /// </summary>
    public void SetInterval(Day day, int startSeconds, int stopSeconds, bool state)
    {
      DayRow dayRow;
      if (!m_days.TryGetValue((int)day, out dayRow))
        return;
      dayRow.DayTimeEdit.SetInterval(startSeconds, stopSeconds, state);
    }

    public void SetAllIntervals(bool state)
    {
      SetAllIntervals(state, false);
    }

    /// <summary>
    /// Each row leaves Multiple mode first, is cleared when asked, and then has every interval set
    /// to state.
    /// </summary>
    public void SetAllIntervals(bool state, bool clear)
    {
      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
      {
        if (dayTimeEdit.Multiple)
          dayTimeEdit.Multiple = false;
        if (clear)
          dayTimeEdit.Clear();
        dayTimeEdit.SetAllIntervals(state);
      }
    }

    /// <summary>
    /// The color id becomes each editor's current unit value, which GetBrushById turns into a
    /// colour.
    /// </summary>
    public void SetCurrentUnitColorId(int colorId)
    {
      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
        dayTimeEdit.CurrentUnitValue = colorId;
    }

    /// <summary>
    /// Returns null for a missing row, whereas GetIntervalsCount returns 0.
    /// </summary>
    public System.Collections.ArrayList GetIntervals(Day day)
    {
      DayRow dayRow;
      if (!m_days.TryGetValue((int)day, out dayRow))
        return null;
      return dayRow.DayTimeEdit.GetIntervals();
    }

    public int GetIntervalsCount(Day day)
    {
      DayRow dayRow;
      if (!m_days.TryGetValue((int)day, out dayRow))
        return 0;
      return dayRow.DayTimeEdit.GetIntervalsCount();
    }

    /// <summary>
    /// Rows in Multiple mode are written as multiple rather than as intervals; days with no row
    /// keep the new table's defaults.
    /// </summary>
    public HDTimeTable GetHDTimeTable()
    {
      HDTimeTable tt = new HDTimeTable();

      for (int i = 0; i < tt.DayCount - 1; i++)
      {
        DayRow dayRow;
        if (m_days.TryGetValue(i, out dayRow))
        {
          if (dayRow.DayTimeEdit.Multiple)
            tt.SetMultiple(HDRecordSchedule.DayMapRcpp[i], true);
          else
            tt.Set(HDRecordSchedule.DayMapRcpp[i], dayRow.DayTimeEdit.GetIntervals());
        }
      }
      return tt;
    }

    /// <summary>
    /// One entry per row, in ascending key order.
    /// </summary>
    public DayTimeUnits[] GetDayTimeUnits()
    {
      return m_days.Values.Select(day => day.DayTimeEdit.DayTimeUnits).ToArray();
    }

    /// <summary>
    /// Returns 0 when there are no rows.
    /// </summary>
    private int GetLastDayTimeEditBottom()
    {
      // row with highest Bottom value
      return m_days.Values.Select(day => day.DayTimeEdit.Bottom).DefaultIfEmpty(0).Max();
    }

    /// <summary>
    /// Setting the header box runs its CheckedChanged handler, which unchecks every row and marks
    /// it RemoveByUser.
    /// </summary>
    internal void UncheckAll()
    {
      if (!m_toggleEnabledAllowed)
        return;

      if (m_dayTimeHead.EnableCheckBox != null)
        m_dayTimeHead.EnableCheckBox.Checked = false;
    }

    /// <summary>
    /// Passes this control's size, mode and toggle settings to the new row.
    /// </summary>
    DayRow CreateDay(int id, string text, HolidaysPeriod period, int requestedValues = -1, int top = -1)
    {
      return new DayRow(this, id, period, m_editorSize, m_datesWidth,
                        m_toggleEnabledAllowed, m_multipleMode, m_maxIntervals,
                        m_labelFontSize, text, requestedValues, top
                      );
    }

    /// <summary>
    /// An existing id returns its editor unchanged, keeping its label and period. New rows are
    /// appended at the end of the flow panel and wired to the label and editor events that
    /// RemoveDay detaches.
    /// </summary>
    public DayTimeEdit AddDay(int id, string text, HolidaysPeriod period, int requestedValues = -1)
    {
      int lastDayTimeEditBottom = m_days.Values.Select(d => d.m_dayPanel.Bottom).DefaultIfEmpty(0).Max();

      if (m_days.ContainsKey(id))
        return m_days[id].DayTimeEdit;

      DayRow addedDay = CreateDay(id, text, period, requestedValues, lastDayTimeEditBottom);

      m_days.Add(id, addedDay);

      m_flowPanel.Controls.Add(addedDay.m_dayPanel);

      addedDay.DayTimeLabel.Click += new EventHandler(DayTimeLabel_Click);
      addedDay.DayTimeLabel.MouseEnter += new EventHandler(DayTimeLabel_MouseEnter);
      addedDay.DayTimeLabel.MouseLeave += new EventHandler(DayTimeLabel_MouseLeave);
      addedDay.DayTimeEdit.valueChanged += new DayTimeEdit.ValueChangedEvent(OnValueChanged);
      addedDay.DayTimeEdit.cursorTimeChanged += new DayTimeEdit.CursorTimeChangedEvent(OnCursorTimeChanged);
      addedDay.DayTimeEdit.cursorTimeSpanChanged += new DayTimeEdit.CursorTimeSpanChangedEvent(OnCursorTimeSpanChanged);

      return addedDay.DayTimeEdit;
    }

    /// <summary>
    /// The header takes the check state shared by all rows, otherwise Indeterminate, e.g. five
    /// checked rows and one unchecked. With no rows the distinct count is 0, so it is
    /// Indeterminate. m_localChange keeps the header handler from pushing the result back into the
    /// rows.
    /// </summary>
    internal void UpdateGlobalEnableCB()
    {
      if (!m_toggleEnabledAllowed)
        return;

      m_localChange = true;

      // foreach DayTimeEdit.Status changed, eg. by SetCheckBoxState()
      // all dayCheckbox need to be in correct CheckState
      var checkState = CheckState.Indeterminate;
      if (m_days.Values.Select(day => day.DayTimeEdit.EnableCheckBox.CheckState).Distinct().Count() == 1)
        checkState = m_days.Values.First().DayTimeEdit.EnableCheckBox.CheckState;

      if (m_dayTimeHead.EnableCheckBox.CheckState != checkState)
        m_dayTimeHead.EnableCheckBox.CheckState = checkState;

      m_localChange = false;
    }

    /// <summary>
    /// The keys are copied first because RemoveDay modifies m_days.
    /// </summary>
    public void RemoveAllDays()
    {
      RemoveDays(new List<int>(m_days.Keys));
    }

    /// <summary>
    /// Layout is suspended so removing several row panels triggers one layout pass.
    /// </summary>
    public void RemoveDays(IEnumerable<int> days)
    {
      this.SuspendLayout();
      foreach (var day in days)
        RemoveDay(day);
      this.ResumeLayout();
    }

    /// <summary>
    /// Unsubscribing works with new delegate instances because delegates compare by target and
    /// method; removing any row makes adding possible again on the inline add button.
    /// </summary>
    private void RemoveDay(int id)
    {
      DayRow dayRow = null;
      if (!m_days.TryGetValue(id, out dayRow))
        return;

      dayRow.DayTimeEdit.valueChanged -= new DayTimeEdit.ValueChangedEvent(OnValueChanged);
      dayRow.DayTimeEdit.cursorTimeChanged -= new DayTimeEdit.CursorTimeChangedEvent(OnCursorTimeChanged);
      dayRow.DayTimeEdit.cursorTimeSpanChanged -= new DayTimeEdit.CursorTimeSpanChangedEvent(OnCursorTimeSpanChanged);

      dayRow.DayTimeLabel.Click -= new EventHandler(DayTimeLabel_Click);
      dayRow.DayTimeLabel.MouseEnter -= new EventHandler(DayTimeLabel_MouseEnter);
      dayRow.DayTimeLabel.MouseLeave -= new EventHandler(DayTimeLabel_MouseLeave);

      m_flowPanel.Controls.Remove(dayRow.m_dayPanel);
      m_days.Remove(id);

      if (m_addRow != null)
        m_addRow.AddPossible = true;
    }

    #region Navigate & Brushes

    public void RefreshControl()
    {
      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit))
        dayTimeEdit.Refresh();
    }

    /// <summary>
    /// Renumbers rows from 0 and re-keys m_days with the new ids, e.g. three rows keyed 3, 7 and 12
    /// end up keyed 0, 1 and 2.
    /// </summary>
    public void AlignDayControls()
    {
      int idx = 0;
      var newSortedDict = new Dictionary<int, DayRow>(m_days);
      m_days.Clear();
      foreach (var day in newSortedDict.Values)
      {
        day.DayTimeEdit.ID = idx++;
        m_days.Add(day.DayTimeEdit.ID, day);
      }
    }

    /// <summary>
    /// Does nothing when toggling is allowed. Otherwise each editor whose ValueCount differs from
    /// m_valuesCount gets a fresh item with a 48-byte Entry and is stamped with the current count.
    /// </summary>
    public void CheckMultiple()
    {
      if (m_toggleEnabledAllowed)
        return;

      HDRecordScheduleItem hdItem = new HDRecordScheduleItem();
      hdItem.Entry = new byte[48];

      foreach (var dayTimeEdit in m_days.Values.Select(day => day.DayTimeEdit).Where(dte => dte != null))
      {
        if (dayTimeEdit.ValueCount != m_valuesCount)
        {
          dayTimeEdit.SetIntervals(hdItem);
          dayTimeEdit.ValueCount = m_valuesCount;
        }
        // never set multiple here
      }
    }

    /// <summary>
    /// Shared by all instances; the brushes below are built from these colours.
    /// </summary>
    internal static Color colorBackground = Color.White;
    internal static Color unitColorAdd = Color.LightGreen;
    internal static Color unitColorRemove = Color.Red;
    internal static Color unitColorMultiple = Color.LightGray;
    internal static Color unitColorLocked = Color.LightSteelBlue;
    internal static Color colorBackgroundDisabled = Color.LightGray;
    /// <summary>
    /// The multiple colour at alpha 50.
    /// </summary>
    internal static Color unitColorMultipleDisabled = Color.FromArgb(50, unitColorMultiple);

    internal static SolidBrush solidBrushGray = new SolidBrush(Color.Gray);
    internal static SolidBrush solidBrushWhite = new SolidBrush(Color.White);
    internal static SolidBrush solidBrushGray2 = new SolidBrush(IxdalinColors.IxdalinGray50);
    internal static SolidBrush solidBrushBlack = new SolidBrush(Color.Black);

    internal static SolidBrush brushMultiple = new SolidBrush(unitColorMultiple);
    internal static Pen penHover = new Pen(unitColorAdd, DayTimeEdit.SplitterWidth * 2);
    internal static Pen penGray = new Pen(Color.Gray, 1.0f);
    internal static SolidBrush bHeadText = new SolidBrush(Color.Black);
    internal static SolidBrush multipleBrush = new SolidBrush(unitColorMultiple);
    internal static SolidBrush backgroundBrush = new SolidBrush(colorBackground);
    internal static SolidBrush backgroundBrushDisabled = new SolidBrush(colorBackgroundDisabled);
    internal static SolidBrush addBrush = new SolidBrush(unitColorAdd);
    internal static SolidBrush removeBrush = new SolidBrush(unitColorRemove);
    internal static SolidBrush lockedBrush = new SolidBrush(unitColorLocked);

    /// <summary>
    /// Brushes for colour ids from m_colorsDelegate, cached per id and released by DisposeBrushes.
    /// </summary>
    Dictionary<int, SolidBrush> m_brushesByID = new Dictionary<int, SolidBrush>();

    private void DisposeBrushes()
    {
      foreach (var entry in m_brushesByID)
        entry.Value.Dispose();
      m_brushesByID.Clear();
    }

    /// <summary>
    /// UnsetValue maps to the background brush, or its disabled variant when the control is
    /// disabled, and MultipleValue to the shared grey. Other ids ask m_colorsDelegate each time and
    /// swap in a new brush when the colour changes, e.g. id 3 returning red and later blue.
    /// </summary>
    internal SolidBrush GetBrushById(int id)
    {
      if (id == DayTimeEdit.UnsetValue)
      {
        if (!this.Enabled)
          return backgroundBrushDisabled;

        return backgroundBrush;
      }

      if (id == DayTimeEdit.MultipleValue)
        return multipleBrush;

      var color = m_colorsDelegate(id);

      if (m_brushesByID.ContainsKey(id))
      {
        if (m_brushesByID[id].Color != color)
          m_brushesByID[id] = new SolidBrush(color);
      }
      else
      {
        m_brushesByID.Add(id, new SolidBrush(color));
      }

      return m_brushesByID[id];
    }
    #endregion

    /// <summary>
    /// While the thumb is dragged, the row refresh is posted with BeginInvoke so it runs after the
    /// current scroll message; other scroll types only invalidate the container.
    /// </summary>
    void OnScroll(object sender, ScrollEventArgs e)
    {
      if (e.Type == ScrollEventType.ThumbTrack)
      {
        this.BeginInvoke(
          new Action(() =>
          {
            foreach (var dayTimeEditEntry in m_days)
              dayTimeEditEntry.Value.DayTimeEdit.Refresh();
          }
          ));
      }
      else
      {
        m_flowContainer.Invalidate();
      }
    }

    /// <summary>
    /// Raised by the row editors, the checkbox handlers and label clicks.
    /// </summary>
    void OnValueChanged()
    {
      if (valueChanged != null)
        valueChanged();
    }

    #region Language
    /// <summary>
    /// Any exception from Translator falls back to the untranslated text; it runs in a field
    /// initializer, so failures must not escape.
    /// </summary>
    static string tr(string text)
    {
      try
      {
        return Translator.Translate("WeekTimeEdit", text);
      }
      catch (Exception)
      {
        return text;
      }
    }
    #endregion

    #region Events

    /// <summary>
    /// Clicking a label sets every interval in its row; valueChanged is raised only when the row's
    /// UnitIDs actually changed, so clicking a fully set row raises nothing.
    /// </summary>
    void DayTimeLabel_Click(object sender, EventArgs e)
    {
      foreach (DayRow dayRow in m_days.Values)
      {
        if (dayRow.DayTimeLabel == sender)
        {
          var preIds = dayRow.DayTimeEdit.UnitIDs;
          dayRow.DayTimeEdit.SetAllIntervals(true);
          var postIds = dayRow.DayTimeEdit.UnitIDs;
          if (!preIds.SequenceEqual(postIds))
            OnValueChanged();
        }
      }
    }

    /// <summary>
    /// Ends the whole-row highlight shown while the pointer is over the label.
    /// </summary>
    void DayTimeLabel_MouseLeave(object sender, EventArgs e)
    {
      foreach (DayRow dayRow in m_days.Values)
      {
        if (dayRow.DayTimeLabel == sender)
        {
          dayRow.DayTimeEdit.SelectAll = false;
          dayRow.DayTimeEdit.Invalidate();
        }
      }
    }

    /// <summary>
    /// Highlights the whole row while the pointer is over its label, hinting at what a click will
    /// set.
    /// </summary>
    void DayTimeLabel_MouseEnter(object sender, EventArgs e)
    {
      foreach (DayRow dayRow in m_days.Values)
      {
        if (dayRow.DayTimeLabel == sender)
        {
          dayRow.DayTimeEdit.SelectAll = true;
          dayRow.DayTimeEdit.Invalidate();
        }
      }
    }

    /// <summary>
    /// The editors report the cursor position in seconds, shown as hours, minutes and seconds.
    /// </summary>
    void OnCursorTimeChanged(int seconds)
    {
      m_labelCurrentTime.Text = tr("Current time:") + " " +  Utility.DateTimeTools.ToStringHMS(seconds);
    }

    /// <summary>
    /// Shows the span under the cursor with both ends formatted like the current time.
    /// </summary>
    void OnCursorTimeSpanChanged(int from, int to)
    {
      m_labelCursorTimeSpan.Text = tr("Selected time:") + " " + Utility.DateTimeTools.ToStringHMS(from) + " - " + Utility.DateTimeTools.ToStringHMS(to);
    }

    #endregion
  }
}
