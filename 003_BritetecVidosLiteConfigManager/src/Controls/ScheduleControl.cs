/*
 * Schedule editor that pairs the base week time editor with a list of named time periods, placed
 * either below the editor or to its right. Names are edited in the list; each text change is
 * written back and reported as a value change. SetTimePeriodsNames can rebuild the list or rename
 * its items in one call, and Reset keeps the items but blanks their names.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class ScheduleControl : ScheduleControlBase<ValueListEditor>
    {
        protected Position m_timePeriodsControlPosition;
        private string tr(string text) { return Translator.Translate("ScheduleControl", text); }
        public ValueListEditor TimePeriods { get { return m_profilesList; } }
        public ScheduleControl()
        {
            SetProfileControlLocation();
        }
        public ScheduleControl(SheetModeEnum sheetMode, WeekTimeEdit.EditorSize size, int timePeriodsCount, bool moveAllowed, bool removeAllowed, bool supportsEnabling, Position timePeriodsControlPosition) :
        base(7, sheetMode, (int)size, timePeriodsCount, moveAllowed, removeAllowed, supportsEnabling)
        {
            m_button1.Text = tr("Add...");
            m_button2.Text = tr("Delete...");
            m_button3.Text = tr("Select All");
            m_button4.Text = tr("Clear All");
            m_profilesList.textChanged += OnTextChanged;

            // The list is placed again on every resize because its size depends on where the
            // buttons panel and week editor currently sit.
            this.SizeChanged += (s, a) =>
            {
                SetProfileControlLocation();
            };
            m_timePeriodsControlPosition = timePeriodsControlPosition;

            SetProfileControlLocation();
        }
        private void SetProfileControlLocation()
        {
            // Height is the distance from the list's top, measured before it moves, down to the
            // buttons panel, clamped at zero.
            int height = m_buttonsPanel.Top - m_profilesList.Top;
            switch (m_timePeriodsControlPosition)
            {
                case Position.Bottom:
                    // Bottom uses fixed coordinates; Right aligns the list's top with the week
                    // editor and sets it 10 pixels to the editor's right.
                    m_profilesList.Top = 246;
                    m_profilesList.Left = 5;
                    m_profilesList.Width = 260;
                    break;
                case Position.Right:
                    m_profilesList.Top = m_weekTimeEdit.Top;
                    m_profilesList.Left = m_weekTimeEdit.Right + 10;
                    m_profilesList.Width = 165;
                    break;
            }
            m_profilesList.Height = height > 0 ? height : 0;
        }

        protected override void InitTimePeriods(int timePeriodsCount)
        {
            int con_TimePeriodCount = timePeriodsCount;
            // The count is clamped to the range 0 to 10; for example, 12 gives periods 1 to 10,
            // each with empty text.
            if (con_TimePeriodCount < 0)
                con_TimePeriodCount = 0;
            if (con_TimePeriodCount > 10)
                con_TimePeriodCount = 10;

            m_profilesList.TabIndex = 1;
            m_profilesList.ColumnHeaderText = tr("Time periods");
            m_profilesList.LabelEdit = true;
            for (int i = 1; i <= con_TimePeriodCount; ++i)
            {
                m_profilesList.Add(i, "");
            }
        }
        public void OnTextChanged(int id, string text)
        {
            m_profilesList.SetText(id, text);
            OnValueChanged();
        }
        public void SetTimePeriodsNames(Dictionary<int, string> names, bool reset = false)
        {
            // With reset, the list is rebuilt from the dictionary, turning null or empty names
            // into empty text, and a null dictionary leaves it empty; without reset, only the text
            // of existing ids is updated.
            if (reset) m_profilesList.Clear();
            if (names == null) return;
            foreach (KeyValuePair<int, string> entry in names)
            {
                string text = string.IsNullOrEmpty(entry.Value) ? string.Empty : entry.Value;
                if (reset) m_profilesList.Add(entry.Key, text);
            }
            if (!reset) m_profilesList.SetText(names);
        }
        public override void Reset()
        {
            base.Reset();
            // Keeps the period items but blanks their names.
            m_profilesList.ClearItemsText();
        }
    }
}
