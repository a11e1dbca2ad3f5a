/*
 * Writes the rows of a GridViewTree to a CSV file and reads such a file back into the rows'
 * controls. Both directions map header texts to positions in each Line's Columns through Labels,
 * handle separators and quotes with Quote and Split, and move text through each IDynControl's
 * CsvValue. Import flags the changed controls and calls m_tree.Save once at the end. Rows and
 * values it cannot place are listed in ImportMessages instead of thrown. The token is checked once
 * per row, so a cancel throws OperationCanceledException between rows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// Export and import of the grid view's current page as CSV: a header line with "Device" and
    /// the column labels, then one line per device (its address) with the values as shown.
    /// </summary>
    public class GridViewCSV
    {
        /// <summary>
        /// One per skipped row or value, naming the device as written in the file's first field.
        /// </summary>
        public class ImportMessage
        {
            public string Device;
            public string Message;
        }

        /// <summary>
        /// Decimal separator of numbers shown in the grid and written to CSV; the culture's one
        /// unless an export or import chose another.
        /// </summary>
        public static string NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        public static string Errors => DynLayoutTools.tr("GridViewCSV", "Some values were not imported:");

        private readonly GridViewTree m_tree;
        private readonly CancellationToken m_token;
        private readonly Encoding m_encoding;
        private readonly string m_separator;

        public List<ImportMessage> ImportMessages { get; } = new List<ImportMessage>();

        /// <summary>
        /// A non-empty separatorDecimal overwrites the static NumberDecimalSeparator, so it stays
        /// in force for every later grid and export, not only this one. Empty arguments fall back
        /// to UTF-8 and ";".
        /// </summary>
        public GridViewCSV(GridView grid, IFormsResourceView resourceView, CancellationToken token, Encoding encoding, string separatorColumn, string separatorDecimal)
        {
            m_tree = grid.m_treeView;
            m_token = token;
            m_encoding = encoding ?? Encoding.UTF8;
            m_separator = string.IsNullOrEmpty(separatorColumn) ? ";" : separatorColumn;
            if (!string.IsNullOrEmpty(separatorDecimal))
            {
                NumberDecimalSeparator = separatorDecimal;
            }
        }

        private List<string> Labels()
        {
            // Takes the last N column headers, where N is the column count of the first line, so
            // leading tree columns are left out: with 5 headers and 3 columns per line, headers 3
            // to 5 remain. With no lines, N is 0 and the list is empty.
            return m_tree.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().Skip(m_tree.Tree.Columns.Count - (m_tree.Lines.FirstOrDefault()?.Columns.Length ?? 0)).Select(c => c.Text).ToList();
        }

        public void ExportData(string file)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(m_separator, new[] { "Device" }.Concat(Labels()).Select(Quote)));
            foreach (Line line in m_tree.Lines)
            {
                m_token.ThrowIfCancellationRequested();
                // A missing control writes an empty field, so the later fields stay under their
                // headers.
                sb.AppendLine(string.Join(m_separator, new[] { line.Device.URL.ID }.Concat(line.Columns.Select(c => c?.CsvValue ?? string.Empty)).Select(Quote)));
            }
            File.WriteAllText(file, sb.ToString(), m_encoding);
        }

        /// <summary>
        /// Sets the values of the file's devices and columns and saves them; true when every
        /// line and value was taken.
        /// </summary>
        public Task<bool> ImportDataAsync(string file)
        {
            ImportMessages.Clear();
            string[] lines = File.ReadAllLines(file, m_encoding);
            // An empty file returns false with no message and saves nothing.
            if (lines.Length == 0)
            {
                return Task.FromResult(false);
            }
            List<string> header = Split(lines[0]);
            List<string> labels = Labels();
            foreach (string text in lines.Skip(1).Where(l => l.Trim().Length > 0))
            {
                m_token.ThrowIfCancellationRequested();
                List<string> fields = Split(text);
                // Split always returns at least one field, so fields[0] exists; it is matched
                // against each line's device ID.
                Line line = m_tree.Lines.FirstOrDefault(l => l.Device.URL.ID == fields[0]);
                if (line == null)
                {
                    ImportMessages.Add(new ImportMessage { Device = fields[0], Message = DynLayoutTools.tr("GridViewCSV", "The device is not in the view.") });
                    continue;
                }
                // Stops at the shorter of the row and the header, so extra fields are ignored.
                // Columns are found by label text, not by position, so the file's column order may
                // differ; with a repeated label, the first one wins.
                for (int i = 1; i < fields.Count && i < header.Count; i++)
                {
                    int column = labels.IndexOf(header[i]);
                    IDynControl control = column >= 0 ? line.Columns[column] : null;
                    if (control == null)
                    {
                        ImportMessages.Add(new ImportMessage { Device = fields[0], Message = string.Format(DynLayoutTools.tr("GridViewCSV", "No setting \"{0}\"."), header[i]) });
                        continue;
                    }
                    // Only differing values are set and flagged, so Save writes just those.
                    if (control.CsvValue != fields[i])
                    {
                        control.CsvValue = fields[i];
                        control.IsValueChanged = true;
                    }
                }
            }
            // Saves even when messages were collected; the result only tells whether everything
            // was taken. All the work is done before the task is returned.
            m_tree.Save();
            return Task.FromResult(ImportMessages.Count == 0);
        }

        private string Quote(string value)
        {
            value = value ?? string.Empty;
            // With ";" as the separator, a;b"c becomes "a;b""c": the value is wrapped in quotes
            // and its own quotes are doubled.
            return value.Contains(m_separator) || value.Contains("\"") || value.Contains("\n")
                ? "\"" + value.Replace("\"", "\"\"") + "\""
                : value;
        }

        /// <summary>
        /// Reverses Quote: "a;b""c";d gives a;b"c and d. A trailing separator yields a last empty
        /// field.
        /// </summary>
        private List<string> Split(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (string.CompareOrdinal(line, i, m_separator, 0, m_separator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    // Skips the rest of a separator longer than one character.
                    i += m_separator.Length - 1;
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
