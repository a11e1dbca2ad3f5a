using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Logging
{
    /// <summary>
    /// The logging dialog (one instance): a switch per log category (errors are always logged), taken over by CmLog and stored
    /// in AppConfig under /config/ConfigManager/Logging/&lt;category&gt; on OK, and a button that
    /// opens the program's log file.
    /// </summary>
    public class LogViewer : Form
    {
        private const string LoggingPath = "/config/ConfigManager/Logging/";

        private static LogViewer s_instance;

        private readonly CheckedListBox m_list = new CheckedListBox();

        public static LogViewer Instance
        {
            get
            {
                if (s_instance == null || s_instance.IsDisposed)
                    s_instance = new LogViewer();
                return s_instance;
            }
        }

        private static string tr(string text)
        {
            return Translator.Translate("LogViewer", text);
        }

        private LogViewer()
        {
            Text = tr("Logging");
            BackColor = ColorScheme.DialogBackgroundColor;
            ClientSize = new System.Drawing.Size(360, 480);
            StartPosition = FormStartPosition.CenterParent;

            m_list.Dock = DockStyle.Fill;
            m_list.CheckOnClick = true;
            // Mono writes a flag with a zero-valued alias as "NONE, System"; the names are taken one by one.
            m_list.FormattingEnabled = true;
            m_list.Format += (s, e) => e.Value = Enum.GetName(typeof(LoggingCategory), e.ListItem);
            foreach (LoggingCategory category in Enum.GetValues(typeof(LoggingCategory)))
            {
                // Errors are always logged; PrintTimeStamp only marks a message.
                if (category != LoggingCategory.None && category != LoggingCategory.Error && category != LoggingCategory.PrintTimeStamp)
                    m_list.Items.Add(category);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = tr("Cancel"), DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = tr("OK") };
            var viewLog = new Button { Text = tr("View Log File..."), AutoSize = true };
            ok.Click += (s, e) => { Apply(); Hide(); };
            cancel.Click += (s, e) => Hide();
            viewLog.Click += (s, e) => new TextViewer(Config.GetLogPath(Config.App.ConfigManager) + "\\ConfigManager.log", 3, true, false).Show(this);
            buttons.Controls.AddRange(new Control[] { cancel, ok, viewLog });
            CancelButton = cancel;

            Controls.Add(m_list);
            Controls.Add(buttons);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible)
                return;
            LoggingCategory active = CmLog.Active;
            for (int i = 0; i < m_list.Items.Count; i++)
                m_list.SetItemChecked(i, (active & (LoggingCategory)m_list.Items[i]) != 0);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing by the user only hides the one instance.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private void Apply()
        {
            LoggingCategory active = LoggingCategory.Error;
            for (int i = 0; i < m_list.Items.Count; i++)
            {
                var category = (LoggingCategory)m_list.Items[i];
                bool on = m_list.GetItemChecked(i);
                if (on)
                    active |= category;
                Config.SetBoolValue(Config.ConfigFile.AppConfig, LoggingPath + Enum.GetName(typeof(LoggingCategory), category), on);
            }
            // The RCP+ log also has its switch from before the categories.
            Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/logging/rcppLogging", (active & LoggingCategory.Rcpp) != 0);
            CmLog.Active = active;
            Britetec.RcpPlus.RcpSystem.setLoggingDirectory((active & LoggingCategory.Rcpp) != 0 ? Config.GetLogRcppPath(Config.App.ConfigManager) : string.Empty);
        }
    }
}
