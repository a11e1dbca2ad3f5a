/*
 * Stacks a week time editor, a profile list of type T and a row of buttons top to bottom, and
 * keeps its own size equal to their combined height. The profile list supplies the colors the
 * editor paints, and choosing a profile makes its color the one the editor applies next. Changes
 * from either child set the changed flag, raise valueChanged and tell the list its active profile
 * was used. In holiday mode the add and delete buttons manage holiday days through a month
 * calendar and a list dialog, and helper methods turn edited day units into holiday schedule
 * records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public partial class ScheduleControlBase<T> : FlowLayoutPanel
               where T : Control, IProfileEditor, new()
    {
        #region members
        protected T m_profilesList;

        /// <summary>
        /// Chooses between the fixed weekday sheet and the holiday sheet whose days are added and
        /// removed by the user; it also decides which buttons CheckButtons shows.
        /// </summary>
        public SheetModeEnum SheetMode;

        protected WeekTimeEdit m_weekTimeEdit;

        protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button4;
        protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button3;
        protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button1;
        protected Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button2;
        protected FlowLayoutPanel m_buttonsPanel;

        private bool m_changed = false;
        /// <summary>
        /// Only cleared here, in Reset; being protected, derived classes can set it.
        /// </summary>
        protected bool m_profilesChanged = false;

        private System.ComponentModel.Container components;
        #endregion members


        public event Action valueChanged;

        /// <summary>
        /// Looks up the text under the "ScheduleControl" translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("ScheduleControl", text);
        }

        public bool ProfilesChanged
        {
            get { return m_profilesChanged; }
        }

        public T ProfileList
        {
            get { return m_profilesList; }
        }
        public bool Changed
        {
            get { return m_changed; }
            set { m_changed = value; }
        }
        public WeekTimeEdit WeekTimeEditor
        {
            get { return m_weekTimeEdit; }
        }

        public bool ShowSelectClearAll
        {
            // CheckButtons makes both buttons visible again whenever it runs, so hiding them lasts
            // only until its next call.
            set
            {
                m_button3.Visible = value;
                m_button4.Visible = value;
            }
        }

        public int MinWidth
        {
            // The week editor's width is also the width OnChildSizeChanged gives the whole
            // control.
            get { return m_weekTimeEdit.Width; }
        }

        /// <summary>
        /// Called from the constructor once the week editor exists, before any events are wired; an
        /// override runs before a derived class's constructor body, so it cannot rely on fields set
        /// there.
        /// </summary>
        protected virtual void InitTimePeriods(int timePeriodsCount)
        {
        }

        /// <summary>
        /// Defaults to a weekday sheet with 7 rows before scrolling, size 385 and 3 time periods,
        /// removal allowed, and no moving, enabling or inline add.
        /// </summary>
        public ScheduleControlBase()
            : this(7, SheetModeEnum.Weekdays, 385, 3, false, true, false, false)
        {
        }

        /// <summary>
        /// Builds the week editor with the profile list below it and the button row. A weekday
        /// sheet gets its seven fixed rows; addInline puts an add row into a sheet without them.
        /// </summary>
        public ScheduleControlBase(int maxRowsWithoutScroll, SheetModeEnum sheetMode, int size, int timePeriodsCount, bool moveAllowed, bool removeAllowed, bool supportsEnabling, bool addInline = false)
        {
            // Must run first because it creates the button panel that OnChildSizeChanged measures
            // at the end of this constructor.
            InitializeComponent();
            SheetMode = sheetMode;
            // The list has to exist before the editor, since its GetColor method is handed to the
            // editor as the color lookup.
            m_profilesList = new T();
            m_weekTimeEdit = new WeekTimeEdit(maxRowsWithoutScroll, size, sheetMode == SheetModeEnum.Weekdays, true,
                m_profilesList.GetColor, moveAllowed, removeAllowed, supportsEnabling, addInline);
            InitTimePeriods(timePeriodsCount);

            m_weekTimeEdit.valueChanged += new WeekTimeEdit.ValueChangedEvent(OnValueChanged);
            m_weekTimeEdit.SizeChanged += new EventHandler(OnChildSizeChanged);
            m_profilesList.SizeChanged += new EventHandler(OnChildSizeChanged);
            m_profilesList.selectionChanged += new Action<int>(ProfileSelectionChanged);
            m_profilesList.valueChanged += new Action(OnValueChanged);

            Controls.Add(m_weekTimeEdit);
            Controls.Add(m_profilesList);
            Controls.Add(m_buttonsPanel);
            // Sizes the control once up front, before any child has raised SizeChanged.
            OnChildSizeChanged(this, EventArgs.Empty);
        }

        protected void OnChildSizeChanged(object sender, EventArgs e)
        {
            // Width follows the week editor; height is each child's height plus its vertical
            // margin, e.g. editor 300 + 6, list 100 + 6 and button panel 30 + 0 give 442.
            var newSize = new Size(m_weekTimeEdit.Width,
                m_weekTimeEdit.Height + m_weekTimeEdit.Margin.Vertical +
                m_profilesList.Height + m_profilesList.Margin.Vertical +
                m_buttonsPanel.Height + m_buttonsPanel.Margin.Vertical
                );

            // Setting MinimumSize as well keeps the parent layout from shrinking the control below
            // the stacked height of its children.
            MinimumSize = newSize;
            Size = newSize;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Detaches the handlers wired in the constructor so the children stop calling back
            // into this control.
            if (m_weekTimeEdit != null)
            {
                m_weekTimeEdit.valueChanged -= new WeekTimeEdit.ValueChangedEvent(OnValueChanged);
                m_weekTimeEdit.SizeChanged -= new EventHandler(OnChildSizeChanged);
                m_profilesList.SizeChanged -= new EventHandler(OnChildSizeChanged);
            }
            if (m_profilesList != null)
            {
                m_profilesList.selectionChanged -= new Action<int>(ProfileSelectionChanged);
                m_profilesList.valueChanged -= new Action(OnValueChanged);
            }

            base.Dispose(disposing);
        }


        #region component designer generated code

        private void InitializeComponent()
        {
            m_button4 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_button3 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_button1 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_button2 = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonsPanel = new FlowLayoutPanel();
            m_buttonsPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_buttonClear
            // 
            m_button4.Name = "m_buttonClear";
            m_button4.AutoSize = true;
            m_button4.TabIndex = 5;
            m_button4.Text = "Clear All";
            m_button4.Visible = false;
            m_button4.Click += new EventHandler(OnButton4Click);
            // 
            // m_buttonSelectAll
            // 
            m_button3.Name = "m_buttonSelectAll";
            m_button3.AutoSize = true;
            m_button3.TabIndex = 4;
            m_button3.Text = "Select All";
            m_button3.Visible = false;
            m_button3.Click += new EventHandler(OnButton3Click);
            // 
            // m_buttonAdd
            // 
            m_button1.Enabled = false;
            m_button1.Name = "m_buttonAdd";
            m_button1.AutoSize = true;
            m_button1.TabIndex = 2;
            m_button1.Text = "Add...";
            m_button1.Visible = false;
            m_button1.Click += new EventHandler(Onbutton1Click);
            // 
            // m_buttonDelete
            // 
            m_button2.Enabled = false;
            m_button2.Name = "m_buttonDelete";
            m_button2.AutoSize = true;
            m_button2.TabIndex = 3;
            m_button2.Text = "Delete...";
            m_button2.Visible = false;
            m_button2.Click += new EventHandler(OnButton2Click);
            // 
            // m_buttonsPanel
            // 
            m_buttonsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_buttonsPanel.Controls.Add(m_button4);
            m_buttonsPanel.Controls.Add(m_button3);
            m_buttonsPanel.Controls.Add(m_button2);
            m_buttonsPanel.Controls.Add(m_button1);
            m_buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            m_buttonsPanel.Margin = new Padding(0);
            m_buttonsPanel.Name = "m_buttonsPanel";
            m_buttonsPanel.Height = 30;
            m_buttonsPanel.TabIndex = 0;
            // 
            // ScheduleControl
            // 
            FlowDirection = FlowDirection.TopDown;
            Name = "ScheduleControl";
            m_buttonsPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion component designer generated code

        protected override void OnSizeChanged(EventArgs e)
        {
            // Reading Handle forces the window handle to exist, which BeginInvoke needs; the base
            // handling and the width sync are then posted to run after the current resize
            // finishes.
            var handle = Handle;
            BeginInvoke(new MethodInvoker(() =>
            {
                base.OnSizeChanged(e);
                // The button row and profile list stretch to the control's width; the week editor
                // keeps its own width.
                m_buttonsPanel.Width = Width;
                m_profilesList.Width = Width;
                }
            ));
        }


        public void UpdateGUI()
        {
            // Selects profile 1 and makes color id 1 the editor's current value, so the sheet
            // opens with the first profile active.
            m_profilesList.SetSelected(1, true);
            m_weekTimeEdit.SetCurrentUnitColorId(1);
            if (SheetMode == SheetModeEnum.Holidays)
                m_weekTimeEdit.CheckMultiple();
            m_weekTimeEdit.RefreshControl();
            CheckButtons();
        }


        #region protected members

        /// <summary>
        /// Builds a record with one entry per unit; if the new record's Count differs from the unit
        /// count it comes back unfilled. Units flagged multiple are left at the record's default
        /// entry, and every other unit copies its color id.
        /// </summary>
        protected HDRecordScheduleItem GetHDRecordScheduleItem(DayTimeUnits dtu)
        {
            var hdri = new HDRecordScheduleItem(dtu.Count);

            if (hdri.Count != dtu.Count)
                return hdri;

            for (int k = 0; k < hdri.Count; k++)
            {
                if (!dtu.IsMultiple(k))
                    hdri.SetEntry(k, dtu.UnitColorId[k]);
            }

            return hdri;
        }

        /// <summary>
        /// Like the single-argument overload, except a unit flagged multiple keeps the entry stored
        /// at the same index in rsi; e.g. if unit 2 is multiple and rsi holds 3 there, the result
        /// holds 3 at index 2.
        /// </summary>
        protected HDRecordScheduleItem GetHDRecordScheduleItem(HDRecordScheduleItem rsi, DayTimeUnits dtu)
        {
            var hdri = new HDRecordScheduleItem(dtu.Count);

            if (hdri.Count != dtu.Count)
                return hdri;

            for (int k = 0; k < hdri.Count; k++)
            {
                if (dtu.IsMultiple(k))
                    hdri.SetEntry(k, rsi.GetEntry(k));
                else
                    hdri.SetEntry(k, dtu.UnitColorId[k]);
            }

            return hdri;
        }

        /// <summary>
        /// Copies the holiday's date and day count unchanged and rebuilds only its schedule from
        /// the edited units.
        /// </summary>
        protected HDRecordHoliday GetHDRecordHoliday(HDRecordHoliday rh, DayTimeUnits dtu)
        {
            var rhs = new HDRecordHoliday();
            rhs.Day = rh.Day;
            rhs.Month = rh.Month;
            rhs.Year = rh.Year;
            rhs.NumberOfDays = rh.NumberOfDays;
            rhs.HDRecordScheduleItem = GetHDRecordScheduleItem(rh.HDRecordScheduleItem, dtu);

            return rhs;
        }

        protected bool ShowMonthCalendar(out DateTime dateFrom, out DateTime dateTo)
        {
            // The out values start at the current time so they are set even when the method
            // returns false.
            dateFrom = DateTime.Now;
            dateTo = DateTime.Now;
            MonthCalendarDialog dlg = new MonthCalendarDialog();
            dlg.Text = tr("Add Holiday");
            // Allows one selection of up to 31 consecutive days, starting no earlier than 1
            // January 2000.
            dlg.MonthCalendar.MaxSelectionCount = 31;
            dlg.MonthCalendar.MinDate = new DateTime(2000, 1, 1);
            var rslt = dlg.ShowDialog();
            if (rslt != DialogResult.OK)
            {
                dlg.Dispose();
                return false;
            }

            try
            {
                dateFrom = dlg.MonthCalendar.SelectionStart;
                dateTo = dlg.MonthCalendar.SelectionEnd;

                // The end is the midnight after the last selected day, so the period counts every
                // picked day (a single day is one day long).
                dateTo = dateTo.AddDays(1);
            }
            catch
            {
                dlg.Dispose();
                return false;
            }
            dlg.Dispose();
            return true;
        }

        protected virtual void AddDay()
        {
            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            if (!ShowMonthCalendar(out dateFrom, out dateTo))
                return;
            // The period's length is the span between the two dates; picking the 3rd to the 5th
            // gives an end of the 6th and a length of 3 days.
            var dp = new HolidaysPeriod(dateFrom, dateTo - dateFrom);
            string label = DateTimeTools.ToStringDMY(dateFrom, dateTo.AddSeconds(-1), true); // the last day, not the day after
            // Appends the new day after the existing ones, at index DaysCount.
            var dte = m_weekTimeEdit.AddDay(m_weekTimeEdit.DaysCount, label, dp, -1);
            if (dte != null)
            {
                // A created day is marked changed and given the selected profile, so it starts
                // painted with the active profile's color.
                dte.Changed = true;
                dte.CurrentUnitValue = m_profilesList.SelectedItem;
            }
            // Button states and the change notification run even when no day control came back.
            CheckButtons();
            OnValueChanged();
        }

        protected List<int> SelectDaysToRemove()
        {
            var keysToRemove = new List<int>();

            // With no days to list the dialog is never shown and an empty list is returned.
            Dictionary<int, string> days = m_weekTimeEdit.DaysLabels;
            if (days.Count == 0)
                return keysToRemove;

            ListDialog dlg = new ListDialog();
            dlg.Text = tr("Delete Holiday");
            dlg.LabelText = tr("Select a date");
            dlg.SelectionMode = SelectionMode.MultiExtended;

            foreach (var pair in days)
            {
                dlg.Add(pair.Key, pair.Value);
            }
            DialogResult rslt = dlg.ShowDialog();
            if (rslt == DialogResult.OK)
            {
                // Keys are returned only when the dialog closes with OK; any other result gives an
                // empty list.
                keysToRemove.AddRange(dlg.SelectedItems.Keys.Cast<int>());
            }
            dlg.Dispose();
            return keysToRemove;
        }

        protected virtual void RemoveDays()
        {
            var keysToRemove = SelectDaysToRemove();
            if (keysToRemove.Count > 0)
            {
                // After removal the remaining day controls are realigned, and a change is reported
                // only when at least one day was removed.
                m_weekTimeEdit.RemoveDays(keysToRemove);
                m_weekTimeEdit.AlignDayControls();
                OnValueChanged();
            }
            CheckButtons();
        }
        #endregion protected members

        protected virtual void CheckButtons()
        {
            // Add and Delete are shown only on a holiday sheet; Select All and Clear All are shown
            // in every mode.
            if (SheetMode == SheetModeEnum.Holidays)
            {
                if (!m_button1.Visible)
                    m_button1.Visible = true;
                if (!m_button2.Visible)
                    m_button2.Visible = true;
            }
            if (!m_button3.Visible)
                m_button3.Visible = true;
            if (!m_button4.Visible)
                m_button4.Visible = true;

            // Enabled states change only on a holiday sheet; on a weekday sheet they are left as
            // they are.
            if (SheetMode == SheetModeEnum.Holidays)
            {
                // Select All, Clear All and Delete need at least one holiday day to act on.
                if (m_weekTimeEdit.DaysCount == 0)
                {
                    m_button3.Enabled = false;
                    m_button4.Enabled = false;
                    m_button2.Enabled = false;
                }
                else
                {
                    m_button3.Enabled = true;
                    m_button4.Enabled = true;
                    m_button2.Enabled = true;
                }
                // Add stays enabled while fewer than 25 days exist: at 24 days it is enabled, at
                // 25 it is disabled.
                if (m_weekTimeEdit.DaysCount < 25)
                {
                    m_button1.Enabled = true;
                }
                else
                {
                    m_button1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Empties the editor, and on a holiday sheet removes every day as well, then clears both
        /// change flags without raising valueChanged.
        /// </summary>
        public virtual void Reset()
        {
            m_weekTimeEdit.Clear();
            if (SheetMode == SheetModeEnum.Holidays)
            {
                m_weekTimeEdit.RemoveAllDays();
            }
            m_profilesChanged = false;
            m_changed = false;
        }

        #region event handlers

        private void ProfileSelectionChanged(int colorIndex)
        {
            m_weekTimeEdit.SetCurrentUnitColorId(colorIndex);
        }

        /// <summary>
        /// Subscribers to valueChanged are notified before the profile list is told its active
        /// profile was used.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            m_changed = true;
            if (valueChanged != null)
                valueChanged();
            m_profilesList.ActiveProfileUsed();
        }

        protected virtual void Onbutton1Click(object sender, EventArgs e)
        {
            AddDay();
        }

        protected virtual void OnButton2Click(object sender, EventArgs e)
        {
            RemoveDays();
        }

        protected virtual void OnButton3Click(object sender, EventArgs e)
        {
            // Sets every interval on the sheet and reports the edit like any other change.
            m_weekTimeEdit.SetAllIntervals(true);
            OnValueChanged();
        }

        protected virtual void OnButton4Click(object sender, EventArgs e)
        {
            m_weekTimeEdit.SetAllIntervals(false);
            OnValueChanged();
        }
        #endregion event handlers
    }
}
