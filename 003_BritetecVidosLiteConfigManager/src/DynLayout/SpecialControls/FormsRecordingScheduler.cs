using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Forms view of the recording scheduler: the weekday and holiday schedule pages, the start/stop
    /// recording button and the messages of the shared settings.
    /// </summary>
    public class FormsRecordingScheduler : UserControl, ISchedulerControl
    {
        public event Action valueChanged;
        public event Action toggleRecording;

        private IDynControl m_parent;
        private SharedSettingsRS m_settings;

        private FlatTabControl.FlatTabControl m_tabControl;
        private TabPageRecScheduler m_weekdays;
        private TabPageRecScheduler m_holidays;
        private Design.IxdalinStyle2018.Button m_recordButton;
        private System.Windows.Forms.Label m_messageLabel;

        static string tr(string text) => Translator.Translate("RecordingScheduler2", text);

        public FormsRecordingScheduler(IDynControl parent)
        {
            m_parent = parent;
            InitializeComponent();

            // Each page saves with the VCA profiles used by both pages.
            m_weekdays.GetVCAProfilesWeekday = m_holidays.GetVCAProfilesWeekday = m_weekdays.VcaProfilesUsed;
            m_weekdays.GetVCAProfilesHolidays = m_holidays.GetVCAProfilesHolidays = m_holidays.VcaProfilesUsed;

            m_weekdays.valueChanged += OnValueChanged;
            m_holidays.valueChanged += OnValueChanged;
            // The pages grow and shrink with their profile rows; the tab control follows the taller one.
            m_weekdays.SizeChanged += OnSheetSizeChanged;
            m_holidays.SizeChanged += OnSheetSizeChanged;
            m_recordButton.Click += (s, e) => toggleRecording?.Invoke();
        }

        private void InitializeComponent()
        {
            m_recordButton = new Design.IxdalinStyle2018.Button();
            m_messageLabel = new System.Windows.Forms.Label();
            m_tabControl = new FlatTabControl.FlatTabControl();
            m_weekdays = new TabPageRecScheduler(SheetModeEnum.Weekdays);
            m_holidays = new TabPageRecScheduler(SheetModeEnum.Holidays);
            SuspendLayout();
            // 
            // m_recordButton
            // 
            m_recordButton.Name = "m_recordButton";
            m_recordButton.AutoSize = true;
            m_recordButton.Text = tr("Start Recording");
            m_recordButton.Location = new Point(0, 0);
            // 
            // m_messageLabel
            // 
            m_messageLabel.Name = "m_messageLabel";
            m_messageLabel.AutoSize = true;
            m_messageLabel.MaximumSize = new Size(m_weekdays.MinWidth, 0);
            m_messageLabel.ForeColor = Color.Firebrick;
            m_messageLabel.Location = new Point(0, m_recordButton.Bottom + WinUtil.REM_0_5);
            m_messageLabel.Text = string.Empty;
            m_messageLabel.Visible = false;
            // 
            // m_tabControl
            // 
            foreach (var page in new[] { m_weekdays, m_holidays })
            {
                var tabPage = new TabPage(page.SheetMode == SheetModeEnum.Weekdays ? tr("Weekdays") : tr("Holidays"));
                page.Dock = DockStyle.Fill;
                tabPage.Controls.Add(page);
                m_tabControl.TabPages.Add(tabPage);
            }
            m_tabControl.Name = "m_tabControl";
            m_tabControl.Size = new Size(m_weekdays.MinWidth + WinUtil.REM_2, Math.Max(m_weekdays.Height, m_holidays.Height) + WinUtil.REM_4);
            // 
            // FormsRecordingScheduler
            // 
            Controls.Add(m_recordButton);
            Controls.Add(m_messageLabel);
            Controls.Add(m_tabControl);
            Name = "FormsRecordingScheduler";
            Width = m_tabControl.Width;
            UpdateLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Puts the pages below the button, or below the messages when there are any.
        /// </summary>
        private void UpdateLayout()
        {
            m_tabControl.Top = (m_messageLabel.Visible ? m_messageLabel.Bottom : m_recordButton.Bottom) + WinUtil.REM_0_5;
            Height = m_tabControl.Bottom;
        }

        private void OnSheetSizeChanged(object sender, EventArgs e)
        {
            m_tabControl.Height = Math.Max(m_weekdays.MinimumSize.Height, m_holidays.MinimumSize.Height) + WinUtil.REM_4;
            UpdateLayout();
        }

        private void OnValueChanged()
        {
            valueChanged?.Invoke();
        }

        /// <summary>
        /// Shows the messages of the settings in this control; a settings object is attached once.
        /// </summary>
        private void Attach(SharedSettingsRS settings)
        {
            if (m_settings == settings)
                return;

            if (m_settings != null)
                m_settings.showMessage -= ErrorMessage;
            m_settings = settings;
            m_settings.showMessage += ErrorMessage;
        }

        public void Initialize(SharedSettingsRS settings)
        {
            Attach(settings);
        }

        /// <summary>
        /// Fills both pages. Returns true when the pages changed while loading (problems that
        /// were resolved), so the caller saves them; a page that could not be read disables the
        /// control.
        /// </summary>
        public bool SetSchedulerValues(SharedSettingsRS settings)
        {
            Attach(settings);
            var ok = m_weekdays.SetValues(settings);
            ok = m_holidays.SetValues(settings) && ok;
            if (!ok)
                Enable(settings, false);
            return ok && (m_weekdays.Changed || m_holidays.Changed);
        }

        public void GetForwarderValues(SharedSettingsRS settings)
        {
            m_weekdays.Save(m_parent, settings);
            m_holidays.Save(m_parent, settings);
        }

        public void Freeze(bool on)
        {
            Enabled = !on;
        }

        /// <summary>
        /// The schedule is read only while recording runs or the control is disabled. The
        /// recording button shows what a click does; it stays off during a save.
        /// </summary>
        public void Enable(SharedSettingsRS settings, bool enabled = true, bool isSave = false)
        {
            Attach(settings);
            m_weekdays.ReadOnly = m_holidays.ReadOnly = !enabled || settings.RecordingRunning[0];
            m_recordButton.Text = settings.IsRecordingsRunning ? tr("Stop Recording") : tr("Start Recording");
            m_recordButton.Enabled = enabled && !isSave;
        }

        public void Reset()
        {
            m_weekdays.Reset();
            m_holidays.Reset();
            m_messageLabel.Text = string.Empty;
            m_messageLabel.Visible = false;
            UpdateLayout();
        }

        /// <summary>
        /// Recording managed by two VRMs is toggled only when the user confirms.
        /// </summary>
        public bool CanToggleRecordingDualVRM()
        {
            var result = TopMostMessageBox.Show(tr("Recording is managed by two VRMs. Do you really want to stop recording?"),
                tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return result == DialogResult.Yes;
        }

        public bool IsValidData(SharedSettingsRS settings)
        {
            return m_weekdays.IsValidData(settings, m_parent);
        }

        /// <summary>
        /// Adds a line to the messages above the pages.
        /// </summary>
        public void ErrorMessage(String error)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(ErrorMessage), error);
                return;
            }

            m_messageLabel.Text = string.IsNullOrEmpty(m_messageLabel.Text) ? error : m_messageLabel.Text + Environment.NewLine + error;
            m_messageLabel.Visible = true;
            UpdateLayout();
        }

        public void EnableStartRecording(bool enabled)
        {
            m_recordButton.Enabled = enabled;
        }
    }
}
