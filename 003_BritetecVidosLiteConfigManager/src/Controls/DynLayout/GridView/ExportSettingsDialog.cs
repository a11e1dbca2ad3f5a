/*
 * Collects the settings for a CSV export or import: file path, character encoding, column
 * delimiter and decimal separator. The constructor fills the three drop-downs from the static
 * option arrays and selects the first entry of each, and the public properties read those
 * selections back, falling back to fixed defaults when no usable item is selected.
 * OnDelimiterChanged keeps the action button disabled while both delimiters are equal and, in
 * import mode, while the path does not name an existing file. When a file is picked for import,
 * its byte order mark is probed to add a detected encoding, and its first lines are scanned to
 * preselect the most frequent column delimiter.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView
{
    public partial class ExportSettingsDialog : IxdalinForm
    {
        private string m_defaultfFileName;
        private string m_defaultDirectory;
        /// <summary>
        /// Set once by the constructor; chooses between the open and save file dialogs and adds the
        /// file-exists check to the button validation.
        /// </summary>
        private bool m_import = false;
        private class EncodingVal
        {
            public Encoding Encoding;
            public string NameUI;

            /// <summary>
            /// The drop-downs show ToString, so the UI name is what the user sees while the
            /// Encoding value is what the caller gets.
            /// </summary>
            public override string ToString()
            {
                return NameUI;
            }

            public EncodingVal(string name, Encoding enc)
            {
                NameUI = name;
                Encoding = enc;
            }

            /// <summary>
            /// Returned by the Encoding property when no EncodingVal is selected.
            /// </summary>
            public static Encoding Default = Encoding.UTF8;
        }

        private class DelimiterVal
        {
            public string Delimiter;
            public string NameUI;

            public override string ToString()
            {
                return NameUI;
            }

            public DelimiterVal(string name, string del)
            {
                NameUI = name;
                Delimiter = del;
            }

            /// <summary>
            /// Fallbacks returned by ColumnDelimiter and DecimalPointDelimiter when their drop-down
            /// has no DelimiterVal selected.
            /// </summary>
            public static string defValueDelimiter = ",";

            public static string defDecPointDelimiter = ".";
        }

        /// <summary>
        /// Index 0 is the system default encoding, which the constructor selects initially.
        /// </summary>
        private static EncodingVal[] encodings = new EncodingVal[]
        {
            new EncodingVal(Encoding.Default.EncodingName, Encoding.Default),
            new EncodingVal("UTF-8", Encoding.UTF8),
            new EncodingVal("ASCII", Encoding.ASCII),
            new EncodingVal("Unicode", Encoding.Unicode)
        };

        /// <summary>
        /// The first entry takes the current culture's decimal separator, so it can carry the same
        /// value as the Comma or Dot entry.
        /// </summary>
        private static DelimiterVal[] decimalPointDelimiters = new DelimiterVal[]
        {
            new DelimiterVal(string.Format(ExportSettingsDialog.tr("Default") + " (\"{0}\")", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator),
            new DelimiterVal(ExportSettingsDialog.tr("Comma") + " (\",\")", ","),
            new DelimiterVal(ExportSettingsDialog.tr("Dot") + " (\".\")", ".")
        };

        /// <summary>
        /// GetDelimiterIndex returns an index into this array, which the constructor adds to
        /// m_delimiter in the same order, so the order must match. Only the first character of each
        /// delimiter is used there; when the culture's list separator starts with ',' or ';', the
        /// default entry at index 0 is matched first and receives those counts.
        /// </summary>
        private static DelimiterVal[] columnsDelimiters = new DelimiterVal[]
        {
            new DelimiterVal(string.Format(ExportSettingsDialog.tr("Default") + " (\"{0}\")", CultureInfo.CurrentCulture.TextInfo.ListSeparator), CultureInfo.CurrentCulture.TextInfo.ListSeparator),
            new DelimiterVal(ExportSettingsDialog.tr("Comma") + " (\",\")", ","),
            new DelimiterVal(ExportSettingsDialog.tr("Semicolon") + " (\";\")", ";"),
            new DelimiterVal(ExportSettingsDialog.tr("Tab") + " (\"    \")", "\t"),
        };
        private static string tr(string text) => Translator.Translate(nameof(ExportSettingsDialog), text);

        public string FileName {
            get {
                return m_path.Text;
            }
        }
        public string ColumnDelimiter
        {
            get {
                return m_delimiter.SelectedItem == null || !(m_delimiter.SelectedItem is DelimiterVal && (m_delimiter.SelectedItem as DelimiterVal) != null) ? ExportSettingsDialog.DelimiterVal.defValueDelimiter : (m_delimiter.SelectedItem as DelimiterVal).Delimiter;
            }
        }

        public string DecimalPointDelimiter
        {
            get {
                return m_delimiterDec.SelectedItem == null || !(m_delimiterDec.SelectedItem is DelimiterVal && (m_delimiterDec.SelectedItem as DelimiterVal) != null) ? ExportSettingsDialog.DelimiterVal.defDecPointDelimiter : (m_delimiterDec.SelectedItem as DelimiterVal).Delimiter;
            }
        }

        public Encoding Encoding
        {
            get {
                return m_encoding.SelectedItem == null || !(m_encoding.SelectedItem is EncodingVal && (m_encoding.SelectedItem as EncodingVal) != null) ? ExportSettingsDialog.EncodingVal.Default : (m_encoding.SelectedItem as EncodingVal).Encoding;
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates every control used below and sets
        /// ClientSize, which MinimumSize and the button positions rely on.
        /// </summary>
        public ExportSettingsDialog(string targetName, string defaultLocation, bool import = false)
        {
            m_import = import;
            InitializeComponent();
            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;
            TopMost = true;
            MinimumSize = this.Size;
            Text = import ? tr("CSV Import settings") : tr("CSV Export settings");
            m_buttonCreate.Text = import ? tr("Import") : tr("Export");
            // Cancel is placed one REM from the right edge and half a REM from the bottom; Create
            // sits one REM to its left on the same baseline.
            m_buttonCancel.Location = new Point(ClientSize.Width - (m_buttonCancel.Width + WinUtil.REM_1), ClientSize.Height - (m_buttonCancel.Height + WinUtil.REM_0_5));
            m_buttonCreate.Location = new Point(m_buttonCancel.Left - (m_buttonCreate.Width + WinUtil.REM_1), ClientSize.Height - (m_buttonCreate.Height + WinUtil.REM_0_5));
            Controls.Add(m_buttonCreate);
            Controls.Add(m_buttonCancel);
            m_defaultfFileName = targetName;
            m_defaultDirectory = defaultLocation;
            m_buttonCancel.BringToFront();
            m_buttonCreate.BringToFront();
            m_path.openClicked += M_path_openClicked;
            m_encoding.Margin = new Padding(0, WinUtil.REM_1, 0, 0);
            // The handlers are attached before the initial selections are made, so setting
            // SelectedIndex below already runs the validation. At the decimal separator selection
            // m_delimiter has no item yet and the handler returns early; the column delimiter
            // selection then runs the first full check.
            m_delimiter.SelectedIndexChanged += OnDelimiterChanged;
            m_delimiterDec.SelectedIndexChanged += OnDelimiterChanged;

            foreach (EncodingVal e in encodings)
                m_encoding.Items.Add(e);
            m_encoding.SelectedIndex = 0;

            foreach (DelimiterVal dp in decimalPointDelimiters)
                m_delimiterDec.Items.Add(dp);
            m_delimiterDec.SelectedIndex = 0;

            foreach (DelimiterVal c in columnsDelimiters)
                m_delimiter.Items.Add(c);
            m_delimiter.SelectedIndex = 0;
            if (import)
            {
                // An import starts without a file, so the button stays off until a file is picked.
                m_buttonCreate.Enabled = false;
            }
            else
            {
                // Export preselects the target name as a .csv file in the default location, joined
                // with a backslash.
                m_path.Text = defaultLocation + "\\" + m_defaultfFileName + ".csv";
            }
        }

        private void OnDelimiterChanged(object sender, EventArgs e)
        {
            // Either drop-down can still be empty while the constructor fills them.
            if (m_delimiter.SelectedItem == null || m_delimiterDec.SelectedItem == null)
                return;

            // Compares the delimiter values, not the entries; for example column "Comma" and
            // decimal "Default" under a culture whose decimal separator is "," conflict, and both
            // boxes show the error.
            bool enable = (m_delimiter.SelectedItem as DelimiterVal).Delimiter != (m_delimiterDec.SelectedItem as DelimiterVal).Delimiter;
            m_delimiter.StatusMessage = m_delimiterDec.StatusMessage = enable ? null : tr("Delimiter conflict");
            m_delimiter.Status = m_delimiterDec.Status = enable ? ControlStatus.None : ControlStatus.Error;
            if (m_import)
            {
                enable &= !string.IsNullOrEmpty(m_path.Text) && File.Exists(m_path.Text);
            }
            m_buttonCreate.Enabled = enable;
        }
        
        /// <summary>
        /// Counts unquoted occurrences of each column delimiter's first character in the file, read
        /// with the currently selected encoding, and returns the index of the largest count. Ties
        /// keep the lower index, and a file with no hits gives 0. Any read error is swallowed and
        /// the counts gathered so far decide.
        /// </summary>
        private int GetDelimiterIndex()
        {
            // wordCount grows on each newline outside quotes, so scanning stops after 99 such line
            // breaks.
            const int maxwordcount = 100;
            int[] wordCounter = new int[columnsDelimiters.Length];
            int read = -1;
            // wordIsNotEmpty is true at the start, after an unquoted newline and after a
            // delimiter; only then does a quote open a quoted field, so a quote inside plain text
            // is treated as an ordinary character.
            bool readingString = false, wordIsNotEmpty = true;
            try
            {
                using (FileStream stream = new FileStream(m_path.Text, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader streamReader = new StreamReader(stream, this.Encoding, true))
                    {
                        int wordCount = 1;
                        while (!streamReader.EndOfStream && wordCount < maxwordcount)
                        {
                            read = streamReader.Read();
                            if (read == -1)
                                break;

                            switch (read)
                            {
                                case '\n':
                                    if (!readingString)
                                    {
                                        wordCount++;
                                        wordIsNotEmpty = true;
                                    }
                                    break;
                                case '"':
                                    if (readingString)
                                    {
                                        // A doubled quote inside a quoted field is an escaped
                                        // quote, so the second quote is consumed and the string
                                        // continues. Any other character ends the field, and that
                                        // character is left for the loop to read and count.
                                        if (streamReader.Peek() == '"')
                                            streamReader.Read();
                                        else
                                            readingString = false;
                                    }
                                    else if (wordIsNotEmpty)
                                    {
                                        readingString = true;
                                    }
                                    wordIsNotEmpty = false;
                                    break;
                                default:
                                    if (!readingString)
                                    {
                                        // Example: for the line a;"x;y";b the two semicolons
                                        // outside quotes add 2 to the Semicolon counter, and the
                                        // one inside the quoted field is skipped.
                                        var delimiter = columnsDelimiters.FirstOrDefault(x => x.Delimiter[0] == (ushort)read);
                                        if (delimiter != null)
                                        {
                                            wordCounter[Array.IndexOf(columnsDelimiters, delimiter)]++;
                                            wordIsNotEmpty = true;
                                            // Skips the reset below so the character after a
                                            // delimiter may open a quoted field.
                                            continue;
                                        }
                                    }
                                    wordIsNotEmpty = false;
                                    break;                                    
                            }
                        }
                    }
                }
            }
            catch
            { }
            int maxIndex = 0;
            for (int i = 0; i < wordCounter.Length; i++)
            {
                if (wordCounter[i] > wordCounter[maxIndex])
                    maxIndex = i;
            }
            return maxIndex;
        }

        /// <summary>
        /// Import picks an existing file and derives encoding and delimiter from it; export only
        /// picks a target path.
        /// </summary>
        private void M_path_openClicked(object sender, EventArgs e)
        {
            if(m_import)
            {
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "CSV (*.csv)|*.csv";
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.CheckFileExists = false;
                    openFileDialog.InitialDirectory = m_defaultDirectory;
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        m_path.Text = openFileDialog.FileName;
                    }
                    // Setting Enabled directly skips the delimiter conflict check; it is rechecked
                    // when the SelectedIndex assignment below changes the delimiter and raises
                    // OnDelimiterChanged.
                    m_buttonCreate.Enabled = File.Exists(openFileDialog.FileName);
                    if (m_buttonCreate.Enabled) {
                        try {
                            // The reader detects byte order marks. Without one it keeps the
                            // instance passed in, so nothing is added; with one it reports another
                            // encoding, which is added as a new entry and selected.
                            Encoding enc = (Encoding)Encoding.UTF8.Clone();
                            using (StreamReader sr = new StreamReader(openFileDialog.FileName, enc, true)) {
                                // Peek forces the first read, and only after that does
                                // CurrentEncoding reflect a detected byte order mark.
                                sr.Peek();
                                Encoding check = sr.CurrentEncoding;
                                if (check != enc) {
                                    m_encoding.Items.Add(new EncodingVal(check.EncodingName, check));
                                    m_encoding.SelectedIndex = m_encoding.Items.Count - 1;
                                }
                            }
                        } catch { }

                        // Runs after the encoding choice because GetDelimiterIndex reads the file
                        // with the selected encoding.
                        m_delimiter.SelectedIndex = GetDelimiterIndex();                     
                    }
                }
            }
            else
            {
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    // The save dialog is prefilled with the target name; the path field changes
                    // only when the user confirms.
                    saveFileDialog.FileName = m_defaultfFileName + ".csv";
                    saveFileDialog.Filter = "CSV (*.csv)|*.csv";
                    saveFileDialog.FilterIndex = 1;
                    saveFileDialog.CheckFileExists = false;
                    saveFileDialog.InitialDirectory = m_defaultDirectory;
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        m_path.Text = saveFileDialog.FileName;
                    }
                }
            }
        }
    }
}
