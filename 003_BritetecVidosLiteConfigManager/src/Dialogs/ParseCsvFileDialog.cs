/*
 * Lets the user map the columns of a CSV file to device properties before the devices are
 * imported. When the dialog is shown, LoadFile runs ParseFile, which fills the header and data
 * rows and reports the separator it used. LoadFile then builds a grid with one drop-down per
 * column above the first rows of data. After that, CheckSetHeaders greys unmapped columns, enables
 * or disables the fallback user and password inputs, flags duplicate mappings and calls
 * EnableButtonOK, which needs a connection-string column whose first value is a valid URL. Two
 * lock flags stop the change handlers from re-entering while LoadFile rebuilds the grid. After OK,
 * the caller reads CsvHeader, CsvItems and DeviceProtocol.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Britetec;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Modal dialog built on IxdalinDialog; its result is set only by the OK and Cancel handlers.
    /// </summary>
    public class ParseCsvFileDialog : IxdalinDialog
    {
        #region Fields

        /// <summary>
        /// Path given to the constructor; it is read again on every LoadFile, so a separator change
        /// re-reads the file from disk.
        /// </summary>
        private string m_file;
        /// <summary>
        /// Reset to null at the start of each LoadFile and set through ParseFile's ref parameter.
        /// Column types chosen by the user are copied into it only when the CsvHeader property is
        /// read.
        /// </summary>
        private CsvHeader m_csvHeader;
        /// <summary>
        /// Cleared and refilled in place, never replaced, so the list returned by CsvItems stays
        /// the same instance across reloads.
        /// </summary>
        private List<CsvItem> m_csvItems = new List<CsvItem>();
        /// <summary>
        /// Position i matches column i of the header and of each CsvItem; CheckConnectionStringURL
        /// and the highlight loop rely on that index.
        /// </summary>
        private List<DropDownList> m_comboBoxHeaders = new List<DropDownList>(); // to store header controls
        /// <summary>
        /// Starts true so that setting SelectedIndex = 0 in the constructor cannot start a load
        /// before the dialog is shown. LoadFile sets it true while it selects the detected
        /// separator and false afterwards.
        /// </summary>
        private bool m_lockComboBoxSeparator = true;
        /// <summary>
        /// Blocks CheckSetHeaders while LoadFile assigns each drop-down's initial selection;
        /// CheckSetHeaders is then called once at the end.
        /// </summary>
        private bool m_lockCBHeaderChangedEvent = true;

        private System.ComponentModel.IContainer components;
        private Label m_labelSeparator;
        private DropDownList m_comboBoxSeparator;
        private TableLayoutPanel m_tableLayoutPanel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private Label m_labelInfo;
        private Label m_labelHelp;
        private Label m_labelProtocol;
        private DropDownList m_comboBoxProtocol;
        private Label m_labelUser;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_textBoxUser;
        private Label m_labelPassword;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_textBoxPassword;
        private Label m_labelProtocolInfo;
        private Label m_labelUserInfo;
        private Label m_labelPasswordInfo;

        #endregion Fields

        #region Properties

        public CsvHeader CsvHeader
        {
            // Writes each drop-down's selected type into the header item at the same index before
            // returning. Columns with no selection keep their parsed type. When no drop-downs
            // exist, m_csvHeader is returned unchanged and may be null.
            get
            {
                // update csv header items by user selection

                for (int i = 0; i < m_comboBoxHeaders.Count; i++)
                {
                    var w = m_comboBoxHeaders[i];
                    if (w.SelectedItem != null && m_csvHeader.HeaderItems.Count > i)
                    {
                        var type = (CsvHeaderItem.CsvHeaderItemTypeEn)(((ComboBoxItem)w.SelectedItem).Tag);
                        m_csvHeader.HeaderItems[i].Type = type;
                    }
                }

                return m_csvHeader;
            }
        }

        public List<CsvItem> CsvItems
        {
            get
            {
                return m_csvItems;
            }
        }

        public string DeviceProtocol
        {
            get
            {
                if (m_comboBoxProtocol.SelectedItem == null) return null;

                // Yields "https" or "http"; returns null when no item is selected, for example
                // when CMSecurity.DefaultProtocol matched neither tag.
                return ((ComboBoxItem)m_comboBoxProtocol.SelectedItem).Tag.ToString();
            }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// Does not read the file; loading waits for the Shown event. OK stays disabled until a
        /// valid mapping is found.
        /// </summary>
        public ParseCsvFileDialog(string file)
        {
            // Required designer support

            InitializeComponent();

            m_file = file;

            Title = tr("Parse CSV File");
            m_labelSeparator.Text = tr("Separator");
            m_labelProtocol.Text = tr("Protocol");
            m_labelProtocolInfo.Text = tr("If the connection string does not contain a protocol, the selected protocol will be used.");
            m_labelUser.Text = tr("User");
            m_labelUserInfo.Text = tr("If a user column is not mapped, the user specified here will be used for all devices.");
            m_labelPassword.Text = tr("Password");
            m_labelPasswordInfo.Text = tr("If a password column is not mapped, the password specified here will be used for all devices.");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            m_labelHelp.Text = tr("Please map the CSV columns to the corresponding device properties." +
                "\nMandatory: Connection string" +
                "\nOptional: User, password");

            // add separtor types
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Auto"), "auto"));
            // Each tag is the literal separator string, so LoadFile can select the entry matching
            // the separator ParseFile found; the "auto" tag tells ParseFile to detect it.
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Comma ','"), ","));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Dot '.'"), "."));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Semicolon ';'"), ";"));
            m_comboBoxSeparator.Items.Add(new ComboBoxItem(tr("Tab"), "\t"));
            // Raises SelectedIndexChanged, but m_lockComboBoxSeparator is still true, so no load
            // happens here.
            m_comboBoxSeparator.SelectedIndex = 0;

            // add protocol types
            m_comboBoxProtocol.Items.Add(new ComboBoxItem("HTTPS", "https"));
            m_comboBoxProtocol.Items.Add(new ComboBoxItem("HTTP", "http"));
            // SelectedItem becomes null if neither tag equals the default protocol.
            m_comboBoxProtocol.SelectedItem = m_comboBoxProtocol.Items.Cast<ComboBoxItem>()
                .FirstOrDefault(x => x.Tag.ToString() == CMSecurity.DefaultProtocol);

            // Hides the typed password.
            m_textBoxPassword.PasswordChar = '●';

            m_buttonOK.Enabled = false;
        }

        #endregion

        #region Private Methods

        private string tr(string text)
        {
            // Looks up the text under the "ParseCsvFileDialog" context.
            return Translator.Translate("ParseCsvFileDialog", text);
        }

        /// <summary>
        /// Rebuilds all state and the grid from scratch on each call. It parses with the separator
        /// currently selected, reports any failure in the info label and, on success, fills the
        /// table and re-checks the mapping.
        /// </summary>
        private void LoadFile()
        {
            m_csvHeader = null;
            m_csvItems.Clear();

            m_comboBoxHeaders.Clear();
            m_tableLayoutPanel.Controls.Clear();
            m_tableLayoutPanel.ColumnStyles.Clear();
            m_tableLayoutPanel.ColumnCount = 1;

            m_tableLayoutPanel.RowStyles.Clear();
            m_tableLayoutPanel.RowCount = 1;

            // Either "auto" or a concrete separator; passed by ref, so ParseFile replaces it with
            // the character it actually used.
            var separator = ((ComboBoxItem)m_comboBoxSeparator.SelectedItem).Tag.ToString();

            var result = ParseFile(m_file, ref separator, ref m_csvHeader, m_csvItems, out string errorMsg);
            if (!result)
            {
                // Unlocks the separator drop-down so the user can pick another separator and retry
                // after the error.
                m_lockComboBoxSeparator = false;
                EnableButtonOK(errorMsg);
                return;
            }
            else if (result && m_csvItems.Count > 0)
            {
                // ParseFile returns true only when at least one data row exists, so this branch
                // runs on every success.
                SuspendLayout();

                // Prevents the separator selection below and the header preselection from
                // re-entering LoadFile or CheckSetHeaders.
                m_lockComboBoxSeparator = true;
                m_lockCBHeaderChangedEvent = true;

                // set combo box separator by found separator of file
                m_comboBoxSeparator.SelectedItem = m_comboBoxSeparator.Items.Cast<ComboBoxItem>()
                    .FirstOrDefault(x => x.Tag.ToString() == separator);

                // ParseFile rejects rows whose field count differs from the header's, so itemCount
                // equals the header count on success. For example, a four-field header gives four
                // auto-sized columns.
                var itemCount = m_csvItems.Count > 0 ? m_csvItems[0].Items.Count : 0;

                var columnCount = Math.Max(m_csvHeader.HeaderItems.Count, itemCount);
                m_tableLayoutPanel.ColumnCount = columnCount;

                for (int i = 0; i < columnCount; i++)
                {
                    m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                }

                // Row 0 holds the drop-downs and rows 1 to 10 hold data. Row 10 shows "..." in
                // every column instead of values. With 25 data rows, rows 1 to 9 show data and row
                // 10 shows "..."; with 5 rows, all 5 appear and no "..." row does.
                var rowCount = 11;

                m_tableLayoutPanel.RowCount = rowCount;

                for (int i = 0; i < rowCount; i++)
                {
                    m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                // add ui combo box controls as header 
                int columnIndex = 0;
                foreach (var headerItem in m_csvHeader.HeaderItems)
                {
                    var comboBox = CreateDropDownListHeader(headerItem);

                    // Preselects the entry whose tag equals the parsed type. If that type has no
                    // entry in the list, SelectedItem stays null and every check skips the column.
                    comboBox.SelectedItem = comboBox.Items.Cast<ComboBoxItem>()
                        .FirstOrDefault(x => (CsvHeaderItem.CsvHeaderItemTypeEn)x.Tag == headerItem.Type);

                    m_tableLayoutPanel.Controls.Add(comboBox, columnIndex, 0);

                    columnIndex++;
                    if (columnIndex >= columnCount) break;
                }

                // add labels for file contents
                int rowIndex = 1;
                foreach (var item in m_csvItems)
                {
                    if (rowIndex >= m_tableLayoutPanel.RowCount) break;

                    columnIndex = 0;
                    foreach (var csvItem in item.Items)
                    {
                        if (columnIndex >= columnCount) break;

                        var label = new Label();
                        if (rowIndex + 1 == rowCount)
                        {
                            label.Text = "...";
                        }
                        else
                        {
                            label.Text = csvItem;
                        }
                        label.AutoSize = true;
                        label.Anchor = AnchorStyles.Left;

                        m_tableLayoutPanel.Controls.Add(label, columnIndex, rowIndex);
                        columnIndex++;
                    }

                    rowIndex++;
                }

                ResumeLayout();

                m_lockComboBoxSeparator = false;
                m_lockCBHeaderChangedEvent = false;

                CheckSetHeaders();
            }
        }

        /// <summary>
        /// Offers the fixed entries, plus one labelled with the column's own header text when it
        /// was parsed as UserDefined. Each drop-down is appended to m_comboBoxHeaders, so calls
        /// must come in column order.
        /// </summary>
        private DropDownList CreateDropDownListHeader(CsvHeaderItem headerItem)
        {
            DropDownList comboBox = new DropDownList();
            comboBox.Width = 200;
            comboBox.Anchor = AnchorStyles.Left;

            comboBox.Items.Add(new ComboBoxItem(tr("Connection string"), CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString));
            comboBox.Items.Add(new ComboBoxItem(tr("User"), CsvHeaderItem.CsvHeaderItemTypeEn.User));
            comboBox.Items.Add(new ComboBoxItem(tr("Password"), CsvHeaderItem.CsvHeaderItemTypeEn.Password));
            comboBox.Items.Add(new ComboBoxItem(tr("Unknown"), CsvHeaderItem.CsvHeaderItemTypeEn.Unknown));
            if (headerItem.Type == CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined)
            {
                comboBox.Items.Add(new ComboBoxItem(headerItem.Value, CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined));
            }

            comboBox.SelectedValueChanged += DropDownListHeader_SelectedValueChanged;

            m_comboBoxHeaders.Add(comboBox);

            return comboBox;
        }

        /// <summary>
        /// Returns the index of the first column mapped to Connection string, -2 if that column's
        /// first value is not a valid URL, or -1 if no column is mapped. Only the first match is
        /// tested. The URL check also updates the protocol controls.
        /// </summary>
        private int GetConnectionStringHeaderIndex()
        {
            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                DropDownList cb = m_comboBoxHeaders[i];
                if (cb.SelectedItem == null) continue;

                var type = (CsvHeaderItem.CsvHeaderItemTypeEn)((ComboBoxItem)cb.SelectedItem).Tag;
                if (type == CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString)
                {
                    if (!CheckConnectionStringURL(i))
                    {
                        return -2;
                    }
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Re-evaluates the whole mapping after a load or any drop-down change, then decides the OK
        /// button state and the info message.
        /// </summary>
        private void CheckSetHeaders()
        {
            // Column index mapped to whether its data is shown black (used property) or grey.
            Dictionary<int, bool> cols = new Dictionary<int, bool>();

            HashSet<CsvHeaderItem.CsvHeaderItemTypeEn> havecolumns = new HashSet<CsvHeaderItem.CsvHeaderItemTypeEn>();

            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var w = m_comboBoxHeaders[i];
                if (w.SelectedItem != null)
                {
                    bool b = false;
                    var tag = (CsvHeaderItem.CsvHeaderItemTypeEn)(((ComboBoxItem)w.SelectedItem).Tag);

                    havecolumns.Add(tag);

                    switch (tag)
                    {
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Site:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.User:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Password:
                            b = true;
                            break;

                        case CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined:
                            // sync webcrawler names
                            var txt = w.Text.ToLower();
                            // The header text is compared after ToLower, so "IP Address" also
                            // matches. The tag of this drop-down's own item is rewritten, so the
                            // column reads as ConnectionString from then on while its caption is
                            // unchanged. If another column already has that mapping, the duplicate
                            // check below flags both.
                            if (txt == "ip" || txt == "ip address" || txt == "ip-address" || txt == "ipaddress")
                            {
                                if (CheckConnectionStringURL(i))
                                {
                                    ((ComboBoxItem)w.SelectedItem).Tag = CsvHeaderItem.CsvHeaderItemTypeEn.ConnectionString;
                                    b = true;
                                }
                            }
                            break;
                    }

                    cols.Add(i, b);
                }
            }

            // highlight columns

            foreach (var c in cols)
            {
                // Starts at row 1 so only data labels are recoloured, not the drop-downs in row 0.
                for (int y = 1; y < m_tableLayoutPanel.RowCount; y++)
                {
                    Control ctrl = m_tableLayoutPanel.GetControlFromPosition(c.Key, y);
                    if (ctrl != null)
                    {
                        ctrl.ForeColor = c.Value ? Color.Black : Color.Gray;
                    }
                }
            }

            // check enable user and password controls
            {
                // The fallback user input and its info label are active only while no column is
                // mapped to User; the password controls follow the same rule.
                m_labelUserInfo.Visible = m_labelUser.Enabled =
                   m_textBoxUser.Enabled = !havecolumns.Contains(CsvHeaderItem.CsvHeaderItemTypeEn.User);

                m_labelPasswordInfo.Visible = m_labelPassword.Enabled =
                    m_textBoxPassword.Enabled = !havecolumns.Contains(CsvHeaderItem.CsvHeaderItemTypeEn.Password);
            }

            string errorMsg;

            // A duplicate message takes precedence in EnableButtonOK; an empty message lets the
            // connection-string check decide.
            CheckHeaderSelectedDuplicate(out errorMsg);

            EnableButtonOK(errorMsg);
        }

        /// <summary>
        /// Works in two passes: first it counts each mapped type, ignoring Unknown and UserDefined;
        /// then it marks every drop-down whose type occurs more than once. For example, mappings
        /// User, User, ConnectionString mark the first two as errors and return false.
        /// </summary>
        private bool CheckHeaderSelectedDuplicate(out string errorMsg)
        {
            errorMsg = string.Empty;

            Dictionary<CsvHeaderItem.CsvHeaderItemTypeEn, int> hitsHeader = new Dictionary<CsvHeaderItem.CsvHeaderItemTypeEn, int>();

            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var ddlw = m_comboBoxHeaders[i];
                if (ddlw.SelectedItem != null)
                {
                    var tag = (CsvHeaderItem.CsvHeaderItemTypeEn)(((ComboBoxItem)ddlw.SelectedItem).Tag);

                    switch (tag)
                    {
                        case CsvHeaderItem.CsvHeaderItemTypeEn.Unknown:
                        case CsvHeaderItem.CsvHeaderItemTypeEn.UserDefined:
                            break;

                        default:
                            if (hitsHeader.ContainsKey(tag))
                            {
                                hitsHeader[tag]++;
                            }
                            else
                            {
                                hitsHeader.Add(tag, 1);
                            }
                            break;
                    }
                }
            }

            for (int i = 0; i < m_comboBoxHeaders.Count; i++)
            {
                var ddlw = m_comboBoxHeaders[i];
                if (ddlw.SelectedItem != null)
                {
                    var tag = (CsvHeaderItem.CsvHeaderItemTypeEn)(((ComboBoxItem)ddlw.SelectedItem).Tag);

                    if (hitsHeader.ContainsKey(tag) && hitsHeader[tag] > 1)
                    {
                        ddlw.Status = ControlStatus.Error;
                        errorMsg = tr("Duplicate header selections detected.");
                    }
                    else
                    {
                        ddlw.Status = ControlStatus.Default;
                    }
                }
            }

            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Tests only the first data row's value in the given column. It returns false when there
        /// are no rows or that row is too short.
        /// </summary>
        private bool CheckConnectionStringURL(int column)
        {
            CsvItem ci = m_csvItems.FirstOrDefault();
            if (ci == null) return false;

            if (ci.Items.Count <= column) return false;

            var text = ci.Items[column];

            var b = NetUtil.IsValidURL(text);

            // if  the connection string starts with http or https, set and disable combobox protocol, otherwise enable combobox protocol
            if (b)
            {
                if (text.StartsWith("https") || text.StartsWith("http"))
                {
                    var t = m_comboBoxProtocol.Items.Cast<ComboBoxItem>().FirstOrDefault(x => text.StartsWith(x.Tag.ToString() + "://"));
                    m_labelProtocol.Enabled = m_comboBoxProtocol.Enabled = false;
                    m_comboBoxProtocol.SelectedItem = t;
                    m_labelProtocolInfo.Visible = false;
                }
                else
                {
                    m_labelProtocol.Enabled = m_comboBoxProtocol.Enabled = true;
                    m_labelProtocolInfo.Visible = true;
                }
            }

            return b;
        }

        /// <summary>
        /// A non-empty message always disables OK and is shown in red. Otherwise OK is enabled only
        /// for a non-negative connection-string index, and the message is cleared.
        /// </summary>
        private void EnableButtonOK(string errorMsg = null)
        {
            if (!string.IsNullOrEmpty(errorMsg))
            {
                m_buttonOK.Enabled = false;
                m_labelInfo.Text = errorMsg;
                m_labelInfo.ForeColor = Color.Red;
                return;
            }

            var check = GetConnectionStringHeaderIndex();

            m_buttonOK.Enabled = check >= 0;

            switch (check)
            {
                case -1:
                    m_labelInfo.Text = tr("Please map one column to 'Connection string' to enable importing.");
                    m_labelInfo.ForeColor = Color.Red;
                    break;

                case -2:
                    m_labelInfo.Text = tr("The selected 'Connection string' column does not contain valid URLs. Please select another column.");
                    m_labelInfo.ForeColor = Color.Red;
                    break;

                default:
                    m_labelInfo.Text = "";
                    m_labelInfo.ForeColor = Color.Black;
                    break;
            }
        }

        /// <summary>
        /// Reads line by line, skipping blank or whitespace-only lines while still counting them,
        /// so error messages give physical line numbers. The first non-blank line is taken as the
        /// header and fixes the separator. Every later line must split into exactly the header's
        /// field count. Any exception, such as an unreadable file, yields a generic error.
        /// </summary>
        private bool ParseFile(string file, ref string separator, ref CsvHeader csvHeader, List<CsvItem> deviceItems, out string errorMsg)
        {
            errorMsg = string.Empty;

            try
            {
                using (StreamReader sr = File.OpenText(file))
                {
                    int l = 0;
                    char[] SEPARATORS = { ',', '.', ';', '\t' };
                    char me = ';';

                    while (sr.Peek() >= 0)
                    {
                        var sline = sr.ReadLine();
                        l++;

                        if (sline == null) continue;
                        if (sline.Length == 0) continue;

                        sline = sline.Trim();
                        if (sline.Length == 0) continue;

                        if (csvHeader == null)
                        {
                            if (string.IsNullOrEmpty(separator) || separator == "auto")
                            {
                                // find separator with max count of separator tag in file
                                int countMax = 0;
                                foreach (char sep in SEPARATORS)
                                {
                                    int count = sline.Split(sep).Length;
                                    if (count > countMax)
                                    {
                                        countMax = count;
                                        me = sep;
                                    }
                                }
                            }
                            else
                            {
                                // get first tag
                                me = separator[0];
                            }

                            // Written back through the ref parameter so LoadFile can show the
                            // concrete separator.
                            separator = me.ToString();

                            // assuming first line is the header of the file
                            csvHeader = CsvHeader.Parse(sline, me);
                        }
                        else
                        {
                            // Splits on every occurrence of the separator character.
                            var items = sline.Split(me);

                            if (items != null)
                            {
                                if (items.Length != csvHeader.HeaderItems.Count)
                                {
                                    errorMsg = string.Format(tr("Error at line {0}: Invalid number of items or invalid delimiter."), l);
                                    return false;
                                }

                                List<string> testedsubitems = new List<string>();
                                foreach (var subitem in items)
                                {
                                    testedsubitems.Add(subitem);
                                }

                                // The stored line number is the physical line within the file.
                                deviceItems.Add(new CsvItem(l, testedsubitems));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                errorMsg = tr("An error occurred parsing the file.");
                return false;
            }

            // Fails when the file held only blank lines or a header with no data rows.
            if (csvHeader == null || deviceItems.Count == 0)
            {
                errorMsg = tr("The CSV file does not contain valid data");
                return false;
            }

            return true;
        }

        private void Dialog_Shown(object sender, EventArgs e)
        {
            // The first load happens only once the dialog is visible, so parse errors appear in
            // its info label.
            LoadFile();
        }

        private void ComboBoxSeparator_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while locked; otherwise the whole file is parsed again with the new
            // separator.
            if (m_lockComboBoxSeparator == true) return;

            LoadFile();
        }

        private void DropDownListHeader_SelectedValueChanged(object sender, EventArgs e)
        {
            // Ignored while LoadFile is assigning initial selections.
            if (m_lockCBHeaderChangedEvent == true) return;

            CheckSetHeaders();
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        #endregion

        #region Designer

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls and wires the Shown, separator, OK and Cancel
        /// handlers; LoadFile replaces the table panel's designer rows and columns.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelSeparator = new System.Windows.Forms.Label();
            this.m_comboBoxSeparator = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_labelInfo = new System.Windows.Forms.Label();
            this.m_labelHelp = new System.Windows.Forms.Label();
            this.m_labelProtocol = new System.Windows.Forms.Label();
            this.m_comboBoxProtocol = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.DropDownList();
            this.m_labelUser = new System.Windows.Forms.Label();
            this.m_textBoxUser = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_textBoxPassword = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox();
            this.m_labelProtocolInfo = new System.Windows.Forms.Label();
            this.m_labelUserInfo = new System.Windows.Forms.Label();
            this.m_labelPasswordInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_labelSeparator
            // 
            this.m_labelSeparator.AutoSize = true;
            this.m_labelSeparator.Location = new System.Drawing.Point(13, 58);
            this.m_labelSeparator.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_labelSeparator.Name = "m_labelSeparator";
            this.m_labelSeparator.Size = new System.Drawing.Size(61, 15);
            this.m_labelSeparator.TabIndex = 3;
            this.m_labelSeparator.Text = "Separator";
            // 
            // m_comboBoxSeparator
            // 
            this.m_comboBoxSeparator.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_comboBoxSeparator.CueText = null;
            this.m_comboBoxSeparator.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.m_comboBoxSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxSeparator.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_comboBoxSeparator.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.m_comboBoxSeparator.FormattingEnabled = true;
            this.m_comboBoxSeparator.Icon = "\ue147";
            this.m_comboBoxSeparator.ItemHeight = 30;
            this.m_comboBoxSeparator.Label = null;
            this.m_comboBoxSeparator.Location = new System.Drawing.Point(118, 46);
            this.m_comboBoxSeparator.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_comboBoxSeparator.Name = "m_comboBoxSeparator";
            this.m_comboBoxSeparator.ReadOnly = false;
            this.m_comboBoxSeparator.SendEventSelectedIndexChangedEnabled = true;
            this.m_comboBoxSeparator.Size = new System.Drawing.Size(139, 36);
            this.m_comboBoxSeparator.Status = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus.Default;
            this.m_comboBoxSeparator.StatusMessage = null;
            this.m_comboBoxSeparator.TabIndex = 4;
            this.m_comboBoxSeparator.SelectedIndexChanged += new System.EventHandler(this.ComboBoxSeparator_SelectedIndexChanged);
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanel.AutoScroll = true;
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.ColumnCount = 1;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(16, 250);
            this.m_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 1;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 338F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(895, 338);
            this.m_tableLayoutPanel.TabIndex = 9;
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.AdjustSize = false;
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_buttonOK.DefaultChars = -1;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonOK.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonOK.ForeColor = System.Drawing.Color.FromArgb(0, 86, 145);
            this.m_buttonOK.Label = "OK";
            this.m_buttonOK.Location = new System.Drawing.Point(737, 606);
            this.m_buttonOK.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.ReadOnly = false;
            this.m_buttonOK.Size = new System.Drawing.Size(88, 27);
            this.m_buttonOK.TabIndex = 4;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = false;
            this.m_buttonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.AdjustSize = false;
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_buttonCancel.DefaultChars = -1;
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonCancel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_buttonCancel.ForeColor = System.Drawing.Color.FromArgb(0, 86, 145);
            this.m_buttonCancel.Label = "Cancel";
            this.m_buttonCancel.Location = new System.Drawing.Point(832, 606);
            this.m_buttonCancel.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.ReadOnly = false;
            this.m_buttonCancel.Size = new System.Drawing.Size(88, 27);
            this.m_buttonCancel.TabIndex = 5;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = false;
            this.m_buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // m_labelInfo
            // 
            this.m_labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelInfo.AutoSize = true;
            this.m_labelInfo.Location = new System.Drawing.Point(13, 612);
            this.m_labelInfo.Name = "m_labelInfo";
            this.m_labelInfo.Size = new System.Drawing.Size(0, 15);
            this.m_labelInfo.TabIndex = 10;
            // 
            // m_labelHelp
            // 
            this.m_labelHelp.AutoSize = true;
            this.m_labelHelp.Location = new System.Drawing.Point(294, 49);
            this.m_labelHelp.Name = "m_labelHelp";
            this.m_labelHelp.Size = new System.Drawing.Size(0, 15);
            this.m_labelHelp.TabIndex = 11;
            // 
            // m_labelProtocol
            // 
            this.m_labelProtocol.AutoSize = true;
            this.m_labelProtocol.Location = new System.Drawing.Point(13, 111);
            this.m_labelProtocol.Name = "m_labelProtocol";
            this.m_labelProtocol.Size = new System.Drawing.Size(52, 15);
            this.m_labelProtocol.TabIndex = 12;
            this.m_labelProtocol.Text = "Protocol";
            // 
            // m_comboBoxProtocol
            // 
            this.m_comboBoxProtocol.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_comboBoxProtocol.CueText = null;
            this.m_comboBoxProtocol.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.m_comboBoxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxProtocol.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_comboBoxProtocol.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.m_comboBoxProtocol.FormattingEnabled = true;
            this.m_comboBoxProtocol.Icon = "\ue147";
            this.m_comboBoxProtocol.ItemHeight = 30;
            this.m_comboBoxProtocol.Label = null;
            this.m_comboBoxProtocol.Location = new System.Drawing.Point(118, 99);
            this.m_comboBoxProtocol.Name = "m_comboBoxProtocol";
            this.m_comboBoxProtocol.ReadOnly = false;
            this.m_comboBoxProtocol.SendEventSelectedIndexChangedEnabled = true;
            this.m_comboBoxProtocol.Size = new System.Drawing.Size(139, 36);
            this.m_comboBoxProtocol.Status = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus.Default;
            this.m_comboBoxProtocol.StatusMessage = null;
            this.m_comboBoxProtocol.TabIndex = 13;
            // 
            // m_labelUser
            // 
            this.m_labelUser.AutoSize = true;
            this.m_labelUser.Location = new System.Drawing.Point(13, 170);
            this.m_labelUser.Name = "m_labelUser";
            this.m_labelUser.Size = new System.Drawing.Size(34, 15);
            this.m_labelUser.TabIndex = 14;
            this.m_labelUser.Text = "User";
            // 
            // m_textBoxUser
            // 
            this.m_textBoxUser.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_textBoxUser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBoxUser.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_textBoxUser.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.m_textBoxUser.Label = null;
            this.m_textBoxUser.Location = new System.Drawing.Point(118, 155);
            this.m_textBoxUser.MinLength = 0;
            this.m_textBoxUser.Name = "m_textBoxUser";
            this.m_textBoxUser.Size = new System.Drawing.Size(139, 30);
            this.m_textBoxUser.TabIndex = 15;
            this.m_textBoxUser.Trim = false;
            this.m_textBoxUser.Watermark = null;
            this.m_textBoxUser.WordWrap = false;
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(13, 214);
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_labelPassword.Size = new System.Drawing.Size(63, 15);
            this.m_labelPassword.TabIndex = 16;
            this.m_labelPassword.Text = "Password";
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_textBoxPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBoxPassword.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_textBoxPassword.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.m_textBoxPassword.Label = null;
            this.m_textBoxPassword.Location = new System.Drawing.Point(118, 199);
            this.m_textBoxPassword.MinLength = 0;
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.Size = new System.Drawing.Size(139, 30);
            this.m_textBoxPassword.TabIndex = 17;
            this.m_textBoxPassword.Trim = false;
            this.m_textBoxPassword.Watermark = null;
            this.m_textBoxPassword.WordWrap = false;
            // 
            // m_labelProtocolInfo
            // 
            this.m_labelProtocolInfo.AutoSize = true;
            this.m_labelProtocolInfo.Location = new System.Drawing.Point(294, 111);
            this.m_labelProtocolInfo.Name = "m_labelProtocolInfo";
            this.m_labelProtocolInfo.Size = new System.Drawing.Size(75, 15);
            this.m_labelProtocolInfo.TabIndex = 18;
            this.m_labelProtocolInfo.Text = "Protocol info";
            // 
            // m_labelUserInfo
            // 
            this.m_labelUserInfo.AutoSize = true;
            this.m_labelUserInfo.Location = new System.Drawing.Point(294, 170);
            this.m_labelUserInfo.Name = "m_labelUserInfo";
            this.m_labelUserInfo.Size = new System.Drawing.Size(57, 15);
            this.m_labelUserInfo.TabIndex = 19;
            this.m_labelUserInfo.Text = "User info";
            // 
            // m_labelPasswordInfo
            // 
            this.m_labelPasswordInfo.AutoSize = true;
            this.m_labelPasswordInfo.Location = new System.Drawing.Point(294, 214);
            this.m_labelPasswordInfo.Name = "m_labelPasswordInfo";
            this.m_labelPasswordInfo.Size = new System.Drawing.Size(86, 15);
            this.m_labelPasswordInfo.TabIndex = 20;
            this.m_labelPasswordInfo.Text = "Password info";
            // 
            // ParseCsvFileDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(933, 646);
            this.Controls.Add(this.m_labelPasswordInfo);
            this.Controls.Add(this.m_labelUserInfo);
            this.Controls.Add(this.m_labelProtocolInfo);
            this.Controls.Add(this.m_textBoxPassword);
            this.Controls.Add(this.m_labelPassword);
            this.Controls.Add(this.m_textBoxUser);
            this.Controls.Add(this.m_labelUser);
            this.Controls.Add(this.m_comboBoxProtocol);
            this.Controls.Add(this.m_labelProtocol);
            this.Controls.Add(this.m_labelHelp);
            this.Controls.Add(this.m_labelInfo);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Controls.Add(this.m_comboBoxSeparator);
            this.Controls.Add(this.m_labelSeparator);
            this.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.Name = "ParseCsvFileDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Open CSV File";
            this.Shown += new System.EventHandler(this.Dialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion       
    }
}
