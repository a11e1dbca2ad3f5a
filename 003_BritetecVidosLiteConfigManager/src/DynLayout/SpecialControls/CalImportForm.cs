/*
 * Lets the user choose an iCalendar source (an entry from the static s_urls list, a local file or
 * a typed URL) and a date range, then loads the calendars and expands each event's occurrences in
 * that range into HolidaysPeriod entries. OnImportClicked creates a fresh CancellationTokenSource,
 * disables the input panels and starts Import, whose continuation returns to the UI thread through
 * BeginInvoke to publish the result in the public Holidays field. Cancelling, including by closing
 * the form, signals the shared token that Import and GetHolidays poll. The caller's existing
 * holiday count only shapes the message about a limit of 25.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DDay.iCal;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public partial class CalImportForm : IxdalinForm
    {
        /// <summary>
        /// Copied from m_tokenSource in OnImportClicked and read by Import, GetHolidays and the
        /// continuation; before the first import it is the default token, which never reports
        /// cancellation.
        /// </summary>
        private CancellationToken m_ct;
        /// <summary>
        /// Entries the caller already has; the completion message treats 25 minus this as the
        /// remaining room, so 20 existing leaves 5.
        /// </summary>
        private int m_currentHolidays;
        public CalImportForm(int currentHolidays)
        {
            InitializeComponent();

            this.BackColor = ColorScheme.DialogBackgroundColor;

            m_currentHolidays = currentHolidays;

            m_import.Text = s_import;
            m_cancel.Text = s_cancel;
            m_location.Text = s_calSource;
            m_browse.Text = s_browse;
            m_dateFrom.Text = s_from;
            m_dateToLabel.Text = s_to;
            Text = s_title;

            // Item order is fixed: ImportSourceChangeged and Import's switch hard-wire index 0 to
            // the list, 1 to a local file and 2 to a URL. The handler is attached before
            // SelectedIndex is set so it runs once and sets the initial panel visibility.
            m_importSource.Items.AddRange(new object[] { @"https://mozorg.cdn.mozilla.net", s_fs, s_url });
            m_importSource.SelectedIndexChanged += ImportSourceChangeged;
            m_importSource.SelectedIndex = 0;

            m_mozillaSource.DisplayMember = "Name";
            m_mozillaSource.ValueMember = "Url";
            // HolidayEntry.ToString returns the URL, which Import reads through
            // SelectedItem.ToString().
            m_mozillaSource.Items.AddRange(s_urls.Cast<object>().ToArray());

            if (m_mozillaSource.Items.Count > 0)
            {
                // s_lastSelectedIndex is static, so the list position carries over between
                // dialogs; -1 (nothing imported yet) or an out-of-range value falls back to 0.
                m_mozillaSource.SelectedIndex = s_lastSelectedIndex > -1 && s_lastSelectedIndex < m_mozillaSource.Items.Count ? s_lastSelectedIndex : 0;
            }

            m_browse.Click += m_browse_Click;
            m_import.Click += OnImportClicked;
            m_fromDate.ValueChanged += m_fromDate_ValueChanged;
            m_dateTo.ValueChanged += m_toDate_ValueChanged;

            // The date handlers are attached first, so setting the end to 31 December of the next
            // year also pulls the start date back if it were later.
            m_dateTo.Value = new DateTime(((DateTime.Now.Year + 1)), 12, 31);
            m_url.TextChanged += m_url_TextChanged;
            FormClosing += CalImportForm_FormClosing;

            m_errorProvider = new ErrorProvider();
            m_errorProvider.SetIconAlignment(m_urlPanel, ErrorIconAlignment.MiddleRight);
            m_errorProvider.SetIconPadding(m_urlPanel, 2);

            m_errorProvider.BlinkRate = 1000;
            m_errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
        }

        /// <summary>
        /// Acts only while the button shows the cancel text. After a successful import it reads
        /// "Finish", so this returns at once and the button's DialogResult.OK closes the form.
        /// Otherwise it signals the token, re-enables the input panels and makes the button close
        /// with Cancel.
        /// </summary>
        private void m_cancel_Click(object sender, EventArgs e)
        {
            if (m_cancel.Text != s_cancel)
                return;

            try
            {
                m_tokenSource.Cancel();
                m_status.Text = s_canceled;
                foreach (Control ctrl in flowLayoutPanel1.Controls)
                {
                    if (ctrl != m_statusPanel && ctrl != m_buttonsPanel)
                        ctrl.Enabled = true;
                }

                m_import.Enabled = true;
                m_cancel.DialogResult = DialogResult.Cancel;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Import is enabled only for an absolute URI with file, ftp, http or https scheme; a
        /// relative text such as "holidays.ics" fails. An empty error string clears the icon.
        /// </summary>
        private void m_url_TextChanged(object sender, EventArgs e)
        {
            Uri result = null;
            bool isHostValid = Uri.TryCreate(m_url.Text, UriKind.Absolute, out result) 
                && (result.IsFile 
                    || result.Scheme == Uri.UriSchemeFtp 
                    || result.Scheme == Uri.UriSchemeHttp 
                    || result.Scheme == Uri.UriSchemeHttps);
            m_import.Enabled = isHostValid;
            m_errorProvider.SetError(m_url, isHostValid ? string.Empty : tr("Invalid URL"));
        }

        /// <summary>
        /// Closing the form cancels a running import through m_cancel_Click; after a finished
        /// import its text check makes this a no-op.
        /// </summary>
        private void CalImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_cancel_Click(sender, null);
        }

        /// <summary>
        /// Together with m_fromDate_ValueChanged this keeps from &lt;= to by moving the other
        /// picker. The resulting ValueChanged finds the range consistent and stops, so the two
        /// handlers do not loop.
        /// </summary>
        private void m_toDate_ValueChanged(object sender, EventArgs e)
        {
            if (m_dateTo.Value < m_fromDate.Value)
                m_fromDate.Value = m_dateTo.Value;
        }

        private void m_fromDate_ValueChanged(object sender, EventArgs e)
        {
            if (m_fromDate.Value > m_dateTo.Value)
                m_dateTo.Value = m_fromDate.Value;
        }

        /// <summary>
        /// Shows the panel that matches the chosen source. For a file or URL it re-checks the
        /// current text with the same rule as m_url_TextChanged, so an empty field keeps Import
        /// disabled until a file is picked or a URL typed.
        /// </summary>
        private void ImportSourceChangeged(object sender, EventArgs e)
        {
            bool isApache = m_importSource.SelectedIndex == 0;
            m_mozillaSourcePanel.Visible = isApache;
            m_urlPanel.Visible = m_importSource.SelectedIndex == 2;
            m_localFilePanel.Visible = m_importSource.SelectedIndex == 1;

            if (isApache)
            {
                m_import.Enabled = true;
                return;
            }
            m_import.Enabled = true;
            string location = m_importSource.SelectedIndex == 1 ? m_filePath.Text : m_url.Text;

            Uri result = null;
            m_import.Enabled = Uri.TryCreate(location, UriKind.Absolute, out result)
                && (result.IsFile
                    || result.Scheme == Uri.UriSchemeFtp
                    || result.Scheme == Uri.UriSchemeHttp
                    || result.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// The path is copied only when the dialog returns OK and the file exists. Import is then
        /// enabled whenever a path is present, so a path picked earlier survives a cancelled
        /// dialog.
        /// </summary>
        private void m_browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDlg.RestoreDirectory = true;
            openFileDlg.Filter = @"iCalendar (*.ics,*.iCal)|*.ics;*.iCal";

            DialogResult result = openFileDlg.ShowDialog();

            if (result == DialogResult.OK && File.Exists(openFileDlg.FileName))
            {
                m_filePath.Text = openFileDlg.FileName;
            }
            openFileDlg.Dispose();

            m_import.Enabled = !string.IsNullOrEmpty(m_filePath.Text);
        }

        /// <summary>
        /// Any load error yields null, which GetHolidays turns into an empty list, so a failed load
        /// ends as "No events found".
        /// </summary>
        private IICalendarCollection LoadFromFile(string location, System.Text.Encoding encoding)
        {
            IICalendarCollection calendarCollection = null;
            try
            {
                calendarCollection = iCalendar.LoadFromFile(location, encoding);
            }
            catch (Exception)
            {
            }
            return calendarCollection;
        }

        /// <summary>
        /// Same contract as LoadFromFile: failures become null rather than exceptions.
        /// </summary>
        private IICalendarCollection LoadFromUri(Uri uri)
        {
            IICalendarCollection calendarCollection = null;
            try
            {
                calendarCollection = iCalendar.LoadFromUri(uri);
            }
            catch (Exception)
            {

            }
            return calendarCollection;
        }

        /// <summary>
        /// Runs after Import's awaits and reads the pickers directly. Each event's occurrences
        /// between the two dates become one HolidaysPeriod with summary, description, start and
        /// duration.
        /// </summary>
        private List<HolidaysPeriod> GetHolidays(IICalendarCollection calendarCollection)
        {
            List<HolidaysPeriod> calentries = new List<HolidaysPeriod>();
            if (calendarCollection == null)
                return calentries;

            iCalDateTime start = new iCalDateTime(m_fromDate.Value);
            iCalDateTime end = new iCalDateTime(m_dateTo.Value);

            foreach (IICalendar rawcal in calendarCollection)
            {
                iCalendar cal = (iCalendar)rawcal;

                // The token is checked at every nesting level so a cancel stops the expansion
                // quickly.
                if (m_ct.IsCancellationRequested)
                    break;

                foreach (IEvent evt in cal.Events)
                {
                    if (m_ct.IsCancellationRequested)
                        break;

                    var occurrences = evt.GetOccurrences(start, end);
                    foreach (Occurrence o in occurrences)
                    {
                        if (m_ct.IsCancellationRequested)
                            break;

                        calentries.Add(new HolidaysPeriod(evt.Summary, evt.Description, o.Period.StartTime.Value, o.Period.Duration));
                    }
                }
            }
            // Partial results are discarded before throwing, so a cancelled run never hands back a
            // truncated list.
            if (m_ct.IsCancellationRequested)
            {
                calentries.Clear();
                calendarCollection.Clear();
                m_ct.ThrowIfCancellationRequested();
            }

            // OrderBy is stable, so entries with equal start times keep their calendar order.
            calentries = calentries.OrderBy(holiday => holiday.StartDate).ToList();

            return calentries;
        }

        /// <summary>
        /// The index is remembered only when the list is used. A well-formed absolute URI goes to
        /// LoadFromFile if it is a file URI, or to LoadFromUri for ftp, http or https. A path with
        /// spaces is not a well-formed URI string, so it takes the File.Exists branch. Any other
        /// text leaves the collection null and gives an empty result.
        /// </summary>
        private async Task<List<HolidaysPeriod>> Import()
        {
            IICalendarCollection calendarCollection = null;
            string location = null;
            switch (m_importSource.SelectedIndex)
            {
                case 0:
                    s_lastSelectedIndex = m_mozillaSource.SelectedIndex;
                    location = m_mozillaSource.SelectedItem.ToString();
                    break;
                case 1:
                    location = m_filePath.Text;
                    break;
                case 2:
                    location = m_url.Text;
                    break;
            }

            if (Uri.IsWellFormedUriString(location, UriKind.Absolute))
            {
                Uri result = null;
                if (Uri.TryCreate(location, UriKind.Absolute, out result))
                {
                    if (result.IsFile)
                    {
                        // Passing m_ct means a token cancelled before the task starts cancels the
                        // task, and the await then throws.
                        calendarCollection =
                            await Task.Factory.StartNew(() => LoadFromFile(result.LocalPath, System.Text.Encoding.UTF8), m_ct);
                    }

                    if (result.Scheme == Uri.UriSchemeFtp || result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps)
                    {
                        calendarCollection =
                            await Task.Factory.StartNew(() => LoadFromUri(result), m_ct);
                    }
                }
            }
            else if (File.Exists(location))
            {
                calendarCollection =
                    await Task.Factory.StartNew(() => LoadFromFile(location, System.Text.Encoding.UTF8), m_ct);
            }

            if (m_ct.IsCancellationRequested)
            {
                calendarCollection?.Clear();
                m_ct.ThrowIfCancellationRequested();
            }

            return GetHolidays(calendarCollection);
        }

        private void OnImportClicked(object sender, EventArgs e)
        {
            // A new source for each run, so an earlier cancel does not affect this import.
            m_tokenSource = new CancellationTokenSource();
            m_ct = m_tokenSource.Token;

            m_cancel.Text = s_cancel;
            m_cancel.DialogResult = DialogResult.None;
            foreach (Control ctrl in flowLayoutPanel1.Controls)
            {
                if (ctrl != m_statusPanel && ctrl != m_buttonsPanel)
                    ctrl.Enabled = false;
            }

            m_import.Enabled = false;
            // Reset first, so a cancelled or empty run leaves the caller with an empty list.
            Holidays = new List<HolidaysPeriod>();

            m_status.Text = tr("Import operation is in progress.");
            m_statusPanel.Visible = true;
            try
            {
                // The continuation is tied to m_ct and is skipped once cancelled. The try block
                // covers only starting the work, not failures inside the task.
                Import().ContinueWith((task) =>
                {
                    if (m_ct.IsCancellationRequested)
                        return;

                    if (!this.IsHandleCreated)
                        return;

                    this.BeginInvoke((Action)(() =>
                    {
                        // This enables every top-level control; the loop below then re-enables the
                        // input panels.
                        foreach (Control ctrl in Controls)
                            ctrl.Enabled = true;
                        m_status.Text = string.Empty;
                        if (task.Result.Count == 0)
                        {
                            m_status.Text = tr("No events found.");
                        }
                        else
                        {
                            Holidays = task.Result;
                            m_status.Text = string.Format(tr("{0} events entries found in specified time range."),
                                Holidays.Count);
                            // With 20 existing and 8 found, room is 5 and the message adds "only
                            // 5". With 3 found, room becomes 3 and nothing is added. Holidays
                            // still holds every entry; here the cap only appears in the message.
                            int remainingEntries = 25 - m_currentHolidays;
                            if (Holidays.Count <= remainingEntries)
                                remainingEntries = Holidays.Count;

                            if (remainingEntries != Holidays.Count)
                                m_status.Text += " " + string.Format(tr("But only {0} first events entries will be imported."), remainingEntries);

                        }

                        foreach (Control ctrl in flowLayoutPanel1.Controls)
                        {
                            if (ctrl != m_statusPanel && ctrl != m_buttonsPanel)
                                ctrl.Enabled = true;
                        }

                        m_import.Enabled = true;
                        // The new text turns m_cancel_Click into a no-op, so the button closes the
                        // dialog with OK.
                        m_cancel.Text = tr("Finish");
                        m_cancel.DialogResult = DialogResult.OK;
                    }));
                }, m_ct);
            }
            catch (Exception)
            {
                m_status.Text = "Operations canceled...";
            }
        }

        public List<HolidaysPeriod> Holidays = new List<HolidaysPeriod>();

        /// <summary>
        /// Translates under the "Scheduler:CalendarImport" context; the static field initializers
        /// of this class call it too.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("Scheduler:CalendarImport", text);
        }

        /// <summary>
        /// Gives m_cancel_Click a source to cancel if the form closes before any import;
        /// OnImportClicked replaces it.
        /// </summary>
        private CancellationTokenSource m_tokenSource = new CancellationTokenSource();
    }
}
