/*
 * Shows translation entries in two grids: recently translated elements and the whole translation
 * database. The user can filter, edit and save them back to the database file. Data is first
 * loaded through the device manager's synchronizing object. New translations then arrive through
 * the Translator event into a locked queue, which a one-second timer drains into the recent list.
 * Edited entries collect in the changed list until OnSaveClicked merges them into the XML file and
 * reloads the Translator database. A static reflection walker, SearchForText, gathers string
 * values from an object graph.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Timers;

namespace Britetec.VidosLite.ConfigManager.VDN_Files.Util
{
    /// <summary>
    /// The static Instnace field points at the most recently constructed dialog and is set back to
    /// null when a dialog closes.
    /// </summary>
    public class TrHelperDialog : System.Windows.Forms.Form
    {
        public TrHelperDialog()
        {
            InitializeComponent();
            TopMost = true;
           

            m_save.Image = VdnAppearance.Appearance.GetImage("Save_dark.png");
            m_clear.Image = VdnAppearance.Appearance.GetImage("polygonRemove15x15.png");
            // m_active starts as true, so the button first shows the stop image and the timer
            // applies incoming translations straight away.
            m_select.Image = VdnAppearance.Appearance.GetImage(m_active == false ? "StartHS.png" : "StopHS.png");

            // Without this, binding a BindingList<TrInfo> would add a column for every public
            // TrInfo property; with it, only the designer columns appear, matched by
            // DataPropertyName.
            gridRecent.AutoGenerateColumns = false;
            gridDB.AutoGenerateColumns = false;

            FormClosing += new FormClosingEventHandler(TrHelperDialog_FormClosing);
            m_search.TextChanged += new EventHandler(OnTextChanged);

            Instnace = this;
            // The load is queued with BeginInvoke rather than run here, so it happens after the
            // constructor returns and the grids and handlers above are in place.
            DeviceManager.SynchronizingObject.BeginInvoke(new Action(()=> { LoadData(); }), null);

            Shown += new EventHandler(TrHelperDialog_Shown);

            // A System.Timers.Timer raises Elapsed on a thread-pool thread unless
            // SynchronizingObject is set. Setting it marshals OnUpdateTimer through that object,
            // which is the same one LoadData is queued on.
            m_updateTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_updateTimer.Elapsed += new ElapsedEventHandler(OnUpdateTimer);
            m_updateTimer.Start();

            // Both grids share one set of handlers; DoUpdate detaches and reattaches the
            // row-added, row-removed and cell-enter ones around bulk changes.
            AddEvents(gridDB);
            AddEvents(gridRecent);

            // Removed again in TrHelperDialog_FormClosing so a closed dialog no longer receives
            // queued elements.
            Translator.LastTranslatedChanged += Translator_LastTranslatedChanged;
        }

        /// <summary>
        /// CellClick goes to the same handler as SelectionChanged so that clicking a cell that is
        /// already selected still repeats the highlight.
        /// </summary>
        private void AddEvents(DataGridView grid)
        {
            grid.DataSourceChanged += new EventHandler(OnDataSourceChanged);
            grid.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);

            grid.SelectionChanged += new EventHandler(GridRecent_SelectionChanged);
            grid.CellClick += new DataGridViewCellEventHandler(GridRecent_SelectionChanged);

            grid.RowsAdded += new DataGridViewRowsAddedEventHandler(Grid_RowsAdded);
            grid.RowsRemoved += new DataGridViewRowsRemovedEventHandler(Grid_RowsRemoved);

            grid.CellEnter += new DataGridViewCellEventHandler(Grid_CellEnter);
        }

        /// <summary>
        /// Only acts when the current cell is editable and its editing control is a ComboBox, which
        /// is the translation status column. It opens the drop-down at once and moves the KeyUp and
        /// SelectedIndexChanged handlers from the previous editing control to this one.
        /// </summary>
        private void Grid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            if (grid.CurrentCell == null || grid.CurrentCell.ReadOnly)
                return;

            ComboBox box = grid.EditingControl as ComboBox;
            if (box == null)
                return;

            box.DroppedDown = true;

            if (m_edit != null)
            {
                m_edit.KeyUp -= new KeyEventHandler(Control_KeyUp);

                ComboBox old = m_edit as ComboBox;
                if (old != null)
                {
                    old.SelectedIndexChanged -= new EventHandler(OldComboBox_SelectedIndexChanged);
                }
            }

            m_edit = box;

            // The grid can hand back the same editing control on a later cell entry, so removing
            // before adding keeps exactly one subscription of each handler.
            m_edit.KeyUp -= new KeyEventHandler(Control_KeyUp);
            m_edit.KeyUp += new KeyEventHandler(Control_KeyUp);

            box.SelectedIndexChanged -= new EventHandler(OldComboBox_SelectedIndexChanged);
            box.SelectedIndexChanged += new EventHandler(OldComboBox_SelectedIndexChanged);
        }

        /// <summary>
        /// Restyles every row of the grid; during DoUpdate this handler is detached, so bulk
        /// rebinding does not run it once per row.
        /// </summary>
        private void Grid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            UpdateStyle(sender, new EventArgs());
        }

        private void Grid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            UpdateStyle(sender, new EventArgs());
        }

        /// <summary>
        /// Gathers each row touched by the selection, from whole selected rows and from single
        /// selected cells, without duplicates. It then maps the ID in column 0 of each row to CIDs
        /// through Translator.LookupCIDs and highlights those in the forms configuration view. Rows
        /// with no cells or an empty ID add nothing, so the highlight call can receive an empty
        /// list.
        /// </summary>
        private void GridRecent_SelectionChanged(object sender, EventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            IFormsResourceView resourceView = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
            List<string> cids = new List<string>();

            List<DataGridViewRow> rows = new List<DataGridViewRow>();

            foreach (DataGridViewRow row in grid.SelectedRows)
            {
                if (rows.Contains(row) == false)
                    rows.Add(row);
            }

            foreach (DataGridViewCell cell in grid.SelectedCells)
            {
                if (rows.Contains(cell.OwningRow) == false)
                    rows.Add(cell.OwningRow);
            }

            foreach (DataGridViewRow row in rows)
            {
                if (row == null || row.Cells == null || row.Cells.Count == 0)
                    continue;

                if (row.Cells[0] == null || row.Cells[0].Value == null)
                    continue;

                // Column 0 is the ID column by the designer's column order.
                string[] tcids = Translator.LookupCIDs(row.Cells[0].Value.ToString());

                if (tcids != null)
                    cids.AddRange(tcids);
            }

            // When the main view has no forms configuration view, nothing is highlighted.
            resourceView.FormsConfigView?.Highlight(HighlightMode.Translations, cids);
        }

        /// <summary>
        /// Copies the row collection into a list so the same styling code serves whole grids and
        /// the row sets captured by the timer.
        /// </summary>
        private void UpdateStyle(object sender, EventArgs e)
        {
            DataGridView dataGrid = sender as DataGridView;
            if (dataGrid == null)
                return;

            List<DataGridViewRow> rows = new List<DataGridViewRow>();

            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                rows.Add(row);
            }

            UpdateStyle(rows);
        }

        /// <summary>
        /// Filter entry that matches every translation status other than Approved and NoTranslate
        /// (see ApprovedTypes).
        /// </summary>
        private const string NotApproved = "Not approved";

        /// <summary>
        /// Applies one of three styles per row, using column 0 (ID) and column 1 (translation
        /// status combo). A row with an empty ID is white, read-only and shows no combo button. A
        /// row with status Approved or NoTranslate is light grey and read-only; its status cell's
        /// ReadOnly is then set to true for NoTranslate and false for Approved. Any other row is
        /// white and editable.
        /// </summary>
        private void UpdateStyle(IEnumerable<DataGridViewRow> rows)
        {
            foreach (DataGridViewRow row in rows)
            {
                // Rows with fewer than two cells have no status column to read and are left
                // unstyled.
                if (row.Cells == null || row.Cells.Count < 2)
                    continue;

                DataGridViewComboBoxCell box = row.Cells[1] as DataGridViewComboBoxCell;

                if (row.Cells[0] == null || row.Cells[0].Value == null || string.IsNullOrEmpty(row.Cells[0].Value.ToString()))
                {
                    row.DefaultCellStyle.BackColor = System.Drawing.Color.White;
                    row.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
                    row.ReadOnly = true;

                    box.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                    box.FlatStyle = FlatStyle.Flat;

                    continue;
                }

                if (row.Cells[1] != null && row.Cells[1].Value != null && (row.Cells[1].Value.ToString() == Translator.Trans.Approved.ToString() || row.Cells[1].Value.ToString() == Translator.Trans.NoTranslate.ToString()))
                {
                    row.DefaultCellStyle.BackColor = IxdalinColors2.IxdalinLightGrayW75;
                    row.DefaultCellStyle.ForeColor = IxdalinColors2.IxdalinBlack;
                    row.ReadOnly = true;
                    row.Cells[1].ReadOnly = row.Cells[1].Value.ToString() == Translator.Trans.NoTranslate.ToString();

                    box.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
                    box.FlatStyle = FlatStyle.Flat;

                    continue;
                }

                row.DefaultCellStyle.BackColor = System.Drawing.Color.White;
                row.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
                row.ReadOnly = false;

                box.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
                box.FlatStyle = FlatStyle.Flat;
            }
        }

        private void TrHelperDialog_Shown(object sender, EventArgs e)
        {
            // Runs on Shown, when the search box's handle exists, and sends it a window message
            // carrying the search placeholder text.
            Design.IxdalinStyle2018.TextBox.SendMessage(m_search.Handle, 0x1501, 0, search);
        }

        /// <summary>
        /// The lock matches the one in Update, which drains the same queue.
        /// </summary>
        private void Translator_LastTranslatedChanged(System.Xml.XmlElement element)
        {
            lock (trUpdates)
            {
                trUpdates.Enqueue(element);
            }
        }

        /// <summary>
        /// While m_active is false, Update returns early, so queued elements wait in trUpdates
        /// until collection is switched back on.
        /// </summary>
        private void OnStartStop(Object sender, EventArgs e)
        {
            m_active = !m_active;
            m_select.Image = VdnAppearance.Appearance.GetImage(m_active == false ? "StartHS.png" : "StopHS.png");
        }

        /// <summary>
        /// Interval of 1000 ms; each tick applies whatever translations arrived since the last one.
        /// </summary>
        private System.Timers.Timer m_updateTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// GridRecent_RowsAdded is attached only for the length of Update, so rowsAdded ends up
        /// holding exactly the rows this tick inserted. DoUpdate meanwhile keeps the whole-grid
        /// restyle handlers off, and only the captured rows are styled afterwards instead of the
        /// full grid every second.
        /// </summary>
        private void OnUpdateTimer(Object sender, ElapsedEventArgs e)
        {
            rowsAdded.Clear();
            
            gridRecent.RowsAdded += new DataGridViewRowsAddedEventHandler(GridRecent_RowsAdded);
            DoUpdate(()=> { Update(); });
            gridRecent.RowsAdded -= new DataGridViewRowsAddedEventHandler(GridRecent_RowsAdded);

            UpdateStyle(rowsAdded);
        }

        /// <summary>
        /// Valid only within a single timer tick; cleared at the start of each OnUpdateTimer.
        /// </summary>
        private List<DataGridViewRow> rowsAdded = new List<DataGridViewRow>();

        /// <summary>
        /// Records the grid row at the index reported by the event; it is only subscribed during
        /// OnUpdateTimer.
        /// </summary>
        private void GridRecent_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null || grid.Rows.Count < e.RowIndex)
                return;

            rowsAdded.Add(grid.Rows[e.RowIndex]);
        }

        /// <summary>
        /// Filled by Translator_LastTranslatedChanged and drained by Update, both under a lock on
        /// this queue.
        /// </summary>
        Queue<System.Xml.XmlElement> trUpdates = new Queue<System.Xml.XmlElement>();
        private bool m_active = true;

        /// <summary>
        /// Moves queued elements to the top of the recent list. Repeated elements from one batch
        /// are applied once. An ID already within the first 30 entries is left in place. For
        /// example, an ID at index 12 is skipped, while one at index 45 is removed and reinserted
        /// at 0. dataSourceDB here holds gridRecent's bound list, which is either DataSourceRecent
        /// itself or a filtered copy made by Filter.
        /// </summary>
        private void Update()
        {
            if (DataSourceRecent == null || m_active == false)
                return;

            BindingList<TrInfo> dataSourceDB = gridRecent.DataSource as BindingList<TrInfo>;

            lock (trUpdates)
            {
                List<System.Xml.XmlElement> trs = new List<XmlElement>();

                while (trUpdates.Count > 0)
                {
                    XmlElement tr = trUpdates.Dequeue();

                    if (trs.Contains(tr) == false)
                        trs.Add(tr);
                }

                bool dataChanged = false;

                foreach (System.Xml.XmlElement e in trs)
                {
                    TrInfo info = new TrInfo(e);

                    // TrInfo instances differ per call, so an existing entry is found by ID rather
                    // than by reference.
                    TrInfo tr = DataSourceRecent.FirstOrDefault(x => info.ID == x.ID);
                    if (tr != null)
                    {
                        int index = DataSourceRecent.IndexOf(tr);
                        if (index < 30)
                            continue;

                        DataSourceRecent.Remove(tr);
                    }

                    DataSourceRecent.Insert(0, info);

                    if (dataSourceDB != null)
                    {
                        // When the grid is bound to DataSourceRecent itself, this lookup finds the
                        // entry just inserted at index 0 and continues. The grid is then updated
                        // by the BindingList's own change notification rather than by rebinding.
                        TrInfo tr2 = dataSourceDB.FirstOrDefault(x => info.ID == x.ID);
                        if (tr2 != null)
                        {
                            int index = dataSourceDB.IndexOf(tr2);
                            if (index < 30)
                                continue;

                            dataSourceDB.Remove(tr2);
                        }
                    }

                    dataChanged = true;

                    // A null list, or one that is DataSourceRecent itself, is replaced by a
                    // filtered copy of DataSourceRecent. Otherwise the new entry is prepended to
                    // the existing filtered copy only if it passes FilterItem.
                    if (dataSourceDB == null || dataSourceDB == DataSourceRecent)
                        dataSourceDB = new BindingList<TrInfo>(DataSourceRecent.Where(item => FilterItem(item)).ToList());
                    else
                    {
                        if (FilterItem(info))
                            dataSourceDB.Insert(0, info);
                    }
                }

                // Rebinds only when a new list was built, because assigning DataSource fires
                // OnDataSourceChanged and re-creates the rows.
                if (dataChanged && dataSourceDB != gridRecent.DataSource)
                    gridRecent.DataSource = dataSourceDB;
            }
        }

        /// <summary>
        /// TrInfo objects edited since the last load or save; OnSaveClicked writes them to the
        /// database file.
        /// </summary>
        private List<TrInfo> changed = new List<TrInfo>();
        /// <summary>
        /// The ComboBox editing control most recently entered through Grid_CellEnter.
        /// </summary>
        private System.Windows.Forms.Control m_edit;

        /// <summary>
        /// Copies the chosen status into the current cell and restyles that row at once, so picking
        /// Approved greys and locks the row before the edit is committed. The editing control sits
        /// inside the grid's editing panel, so its grandparent is the grid.
        /// </summary>
        private void OldComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox box = sender as ComboBox;
            if (box == null)
                return; 

            DataGridViewCell cell = (m_edit.Parent.Parent as DataGridView).CurrentCell;
            cell.Value = box.SelectedItem.ToString();

            UpdateStyle(new DataGridViewRow[] { cell.OwningRow });
        }

        /// <summary>
        /// Copies the typed text into the current cell on every key release, so the cell value
        /// follows the editing control.
        /// </summary>
        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_edit == null)
            {
                return;
            }
            (m_edit.Parent.Parent as DataGridView).CurrentCell.Value = m_edit.Text;
        }

        /// <summary>
        /// Records the edited row's TrInfo in changed and spreads value-map edits to related rows.
        /// An ID containing a dot is a map item whose parent map has the ID before the first dot;
        /// for example, "7.2" has parent "7". An ID without a dot whose Text contains '=' is a map
        /// itself, and its items have IDs starting with "ID.". Every related row is added to
        /// changed and its cell in the edited column is painted Bisque.
        /// </summary>
        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null)
                return;

            BindingList<TrInfo> list = grid.DataSource as BindingList<TrInfo>;
            // Row indexes match list positions because the grid is bound directly to this
            // BindingList.
            if (list == null || list.Count < e.RowIndex)
                return;

            TrInfo info = list[e.RowIndex];
            if (info == null)
                return;

            if (changed.Contains(info) == false)
                changed.Add(info);

            int index = info.ID.IndexOf('.');
            bool valueMap = false;
            bool emptyValueMap = false;
            string valueMapID = string.Empty;

            if (index != -1)
            {
                valueMap = true;
                valueMapID = info.ID.Substring(0, index);
            }
            else if (info.Text.Contains('='))
            {
                emptyValueMap = true;
                valueMapID = info.ID;
            }

            BindingList<TrInfo> filtered = grid.DataSource as BindingList<TrInfo>;

            for (int i = 0; i < filtered.Count; i++)
            {
                bool isInternal = false;

                if (filtered[i] == info)
                    isInternal = true;

                if (valueMap)
                {
                    // A parent is the row whose ID is the prefix, or an ID-less row whose text
                    // contains the item's text.
                    if (filtered[i].ID == valueMapID || (string.IsNullOrEmpty(filtered[i].ID) && filtered[i].Text.Contains(info.Text)))
                    {
                        // The parent's translated map is rebuilt from the original map. Keys
                        // missing from the translation take their original value. The key whose
                        // original value equals the edited item's Text gets the item's new
                        // translation. For example, with original pair 1 → "On" and an item
                        // translated to "Ein", the translated map gets 1 → "Ein".
                        Dictionary<string, string> valueMapOrg = ValueMapCreator.ParseValueMap(filtered[i].Text);
                        Dictionary<string, string> valueMapTrans = ValueMapCreator.ParseValueMap(filtered[i].Translation);

                        string key = string.Empty;

                        foreach (KeyValuePair<string, string> pair in valueMapOrg)
                        {
                            if (!valueMapTrans.ContainsKey(pair.Key))
                                valueMapTrans.Add(pair.Key, pair.Value);

                            if (pair.Value == info.Text)
                                key = pair.Key;
                        }

                        if (string.IsNullOrEmpty(key) == false)
                            valueMapTrans[key] = info.Translation;

                        ValueMapBuilder builder = new ValueMapBuilder();

                        foreach (KeyValuePair<string, string> pair in valueMapTrans)
                        {
                            builder.AddItem(pair.Key, pair.Value);
                        }

                        // Going through the Translation setter marks the parent as Manual when the
                        // rebuilt text differs.
                        filtered[i].Translation = builder.Value;

                        isInternal = true;
                    }
                }

                if(emptyValueMap)
                {
                    if(filtered[i].ID.StartsWith(valueMapID + "."))
                        isInternal = true;
                }

                if (isInternal == true)
                {
                    if (!changed.Contains(filtered[i]))
                        changed.Add(filtered[i]);
                    grid.Rows[i].Cells[e.ColumnIndex].Style.BackColor = Color.Bisque;
                    grid.Invalidate();
                }
            }

            // Any cell edit enables saving; OnDataSourceChanged and a successful save disable it
            // again.
            m_save.Enabled = true;
        }

        /// <summary>
        /// Returns false for an empty path or when any step throws. Otherwise it takes the
        /// directory of the path (for a file path such as C:\a\b.xml, that is C:\a), creates it if
        /// needed, and returns true once its access control can be read.
        /// </summary>
        private bool CanWriteToDir(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            try
            {
                string directoryPath = Path.GetDirectoryName(path);

                if (Directory.Exists(path) == false)
                    Directory.CreateDirectory(directoryPath);

                System.Security.AccessControl.DirectorySecurity ds = Directory.GetAccessControl(directoryPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Merges the changed entries into the translation database file and saves it through
        /// SaveXML. Nothing happens when there are no changes, the first entry is null, no database
        /// path is set, or the directory check fails.
        /// </summary>
        private void OnSaveClicked(object sender, EventArgs e)
        {
            if (changed.Count == 0 || changed[0] == null || string.IsNullOrEmpty(Translator.TranslationDatabasePath) || !CanWriteToDir(Translator.TranslationDatabasePath))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            if (File.Exists(Translator.TranslationDatabasePath))
            {
                try
                {
                    // An unreadable file stops the save, so its entries are kept and the changes
                    // stay pending.
                    doc.Load(Translator.TranslationDatabasePath);
                }
                catch
                {
                    return;
                }
            }

            // The root must be a TrDatabase element. A root with another name is replaced by
            // one with that name that keeps its children, and an empty document gets a new root.
            XmlElement db = doc.DocumentElement;
            if (db == null)
            {
                db = doc.CreateElement("TrDatabase");
                doc.AppendChild(db);
            }
            else if (db.Name != "TrDatabase")
            {
                XmlElement cloned = doc.CreateElement("TrDatabase");
                foreach (XmlNode cloneMe in db.ChildNodes.Cast<XmlNode>().ToList())
                {
                    cloned.AppendChild(cloneMe);
                }

                doc.ReplaceChild(cloned, db);
                db = cloned;
            }

            // A root without a lang attribute takes the language of the first changed entry.
            if(db.HasAttribute("lang") == false)
                db.SetAttribute("lang", changed[0].Lang);

            // Matched entries are removed from changed during the merge, so this copy lets a
            // failed write restore the full list.
            List<TrInfo> pending = new List<TrInfo>(changed);

            // Existing message elements are updated in place by id, taking the new trans status
            // and translation text. Each matched entry leaves changed, so only entries with no
            // element left get appended below. Entries with an empty ID never match and are always
            // appended.
            foreach (XmlNode node in db.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;

                string id = element.ID();

                if (element.Name == "message" && !string.IsNullOrEmpty(id))
                {
                    foreach (TrInfo info in changed.ToList())
                    {
                        if (!string.IsNullOrEmpty(info.ID) && info.ID == id)
                        {
                            element.SetAttribute("trans", info.TranslationStatus);
                            element.InnerText = info.Translation;

                            changed.Remove(info);
                        }
                    }
                }
            }

            // Appended messages carry id, context, param, state and trans attributes, with the
            // translation as their text.
            foreach (TrInfo info in changed)
            {
                XmlElement element = doc.CreateElement("message");
                element.SetAttribute("id", info.ID);
                element.SetAttribute("context", info.Context);
                element.SetAttribute("param", info.Param);
                element.SetAttribute("state", info.EntryStatus);
                element.SetAttribute("trans", info.TranslationStatus);
                element.InnerText = info.Translation;
                db.AppendChild(element);
            }

            try
            {
                SaveXML(doc, Translator.TranslationDatabasePath);
            }
            catch (Exception)
            {
                changed = pending;
                return;
            }

            // Reached only when writing succeeded; the pending changes are dropped.
            m_save.Enabled = false;
            changed.Clear();
            // Reloads the Translator's database from the file that was just written.
            Translator.LoadDatabase(true);

            // Saved statuses may change which rows are locked or greyed, so both grids are
            // restyled.
            UpdateStyle(gridDB, new EventArgs());
            UpdateStyle(gridRecent, new EventArgs());
        }

        /// <summary>
        /// Writes the document by hand instead of through XmlDocument.Save. The root is written
        /// with its lang attribute only, and each child element goes on one line with single-quoted
        /// attributes and its InnerText as content. Non-element children are left out. Attribute
        /// values are encoded and apostrophes become &amp;#39;, so a'b&amp;c becomes
        /// a&amp;#39;b&amp;amp;c. The file is overwritten in UTF-8.
        /// </summary>
        private void SaveXML(XmlDocument doc, string filepath)
        {
            XmlElement db = doc.DocumentElement;
            using (StreamWriter outputFile = new StreamWriter(filepath, false, Encoding.UTF8))
            {
                outputFile.WriteLine(string.Format("<TrDatabase lang='{0}'>", db.GetAttribute("lang")));
               
                foreach (XmlNode node in db.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                        continue;

                    outputFile.Write(string.Format("  <{0}", element.Name));
                    foreach (XmlAttribute attribute in element.Attributes)
                    {
                        outputFile.Write(string.Format(" {0}='{1}'", attribute.Name, XmlEncode(attribute.Value).Replace("'", "&#39;")));
                    }

                    outputFile.WriteLine(string.Format(">{0}</{1}>", XmlEncode(element.InnerText), element.Name));
                }

                outputFile.WriteLine("</TrDatabase>");
                outputFile.Close();
            }
        }

        /// <summary>
        /// Null becomes an empty string. Ampersands are replaced first so the entities added
        /// afterwards are not encoded again; for example, a&lt;b&amp;c becomes
        /// a&amp;lt;b&amp;amp;c. Quotes are left as they are.
        /// </summary>
        public static string XmlEncode(string text)
        {
            if (text == null)
                return "";

            return text.Replace("&", "&amp;")
                       .Replace("<", "&lt;")
                       .Replace(">", "&gt;");
        }

        /// <summary>
        /// Every rebinding disables Save, including those from Filter and the timer's Update; the
        /// changed list itself is kept.
        /// </summary>
        private void OnDataSourceChanged(object sender, EventArgs e)
        {
            m_save.Enabled = false;
        }

        /// <summary>
        /// Stops the timer and removes both subscriptions so no further ticks or translation events
        /// reach the closing form.
        /// </summary>
        private void TrHelperDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            Instnace = null;
            m_updateTimer.Stop();
            m_updateTimer.Elapsed -= new ElapsedEventHandler(OnUpdateTimer);
            Translator.LastTranslatedChanged -= Translator_LastTranslatedChanged;
        }
        private void OnTextChanged(object sender, EventArgs e)
        {
            Filter();
        }

        private void OnTypeSelected(object sender, EventArgs e)
        {
            Filter();
        }
        /// <summary>
        /// Detaches the row-added, row-removed and cell-enter handlers of both grids while the
        /// action runs, then attaches them again. Bulk rebinding therefore neither restyles the
        /// whole grid for each row nor opens combo drop-downs. Callers style the rows themselves
        /// afterwards.
        /// </summary>
        private void DoUpdate(Action action)
        {
            gridRecent.RowsAdded -= new DataGridViewRowsAddedEventHandler(Grid_RowsAdded);
            gridRecent.RowsRemoved -= new DataGridViewRowsRemovedEventHandler(Grid_RowsRemoved);
            gridRecent.CellEnter -= new DataGridViewCellEventHandler(Grid_CellEnter);

            gridDB.RowsAdded -= new DataGridViewRowsAddedEventHandler(Grid_RowsAdded);
            gridDB.RowsRemoved -= new DataGridViewRowsRemovedEventHandler(Grid_RowsRemoved);
            gridDB.CellEnter -= new DataGridViewCellEventHandler(Grid_CellEnter);

            action.Invoke();

            gridRecent.RowsAdded += new DataGridViewRowsAddedEventHandler(Grid_RowsAdded);
            gridRecent.RowsRemoved += new DataGridViewRowsRemovedEventHandler(Grid_RowsRemoved);
            gridRecent.CellEnter += new DataGridViewCellEventHandler(Grid_CellEnter);

            gridDB.RowsAdded += new DataGridViewRowsAddedEventHandler(Grid_RowsAdded);
            gridDB.RowsRemoved += new DataGridViewRowsRemovedEventHandler(Grid_RowsRemoved);
            gridDB.CellEnter += new DataGridViewCellEventHandler(Grid_CellEnter);
        }

        /// <summary>
        /// Binds each grid to a new filtered copy of its master list. DataSourceRecent and
        /// DataSourceDB stay complete, so clearing the filter shows every entry again.
        /// </summary>
        private void Filter()
        {
            DoUpdate(() =>
            {
                if (DataSourceRecent != null)
                {
                    gridRecent.DataSource = new BindingList<TrInfo>(DataSourceRecent.Where(item => FilterItem(item)).ToList());
                    UpdateStyle(gridRecent, new EventArgs());
                }

                if (DataSourceDB != null)
                {
                    gridDB.DataSource = new BindingList<TrInfo>(DataSourceDB.Where(item => FilterItem(item)).ToList());
                    UpdateStyle(gridDB, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Both conditions must hold. The text filter matches case-insensitively on ID, Path, Text
        /// or Translation. Filter index 0 is the "Filter..." entry and means no status filter.
        /// NotApproved passes any status other than Approved and NoTranslate. Any other choice
        /// needs an equal status, except that an empty status also counts as New. For example, an
        /// entry with no status passes when New is selected.
        /// </summary>
        private bool FilterItem(TrInfo item)
        {
            bool filterText = true;
            bool filterType = true;

            if (string.IsNullOrEmpty(m_search.Text) == false)
                filterText = ContainsText(item, m_search.Text);

            if (m_filter.SelectedIndex > 0)
            {
                string selected = m_filter.SelectedItem.ToString();

                if (selected == NotApproved)
                {
                    filterType = !ApprovedTypes.Contains(item.TranslationStatus);
                    return filterText && filterType;
                }

                filterType = item.TranslationStatus == selected || (string.IsNullOrEmpty(item.TranslationStatus) && selected == Translator.Trans.New.ToString());
            }

            return filterText && filterType;
        }
        private static string[] directoriesToTest = new string[]
            {
                Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory),
                Config.GetTrPathAppData()
            };

        /// <summary>
        /// Used as DataPropertyName for the status columns, so these values must equal the TrInfo
        /// property names.
        /// </summary>
        private const string TranslationStatus = "TranslationStatus";
        private const string EntryStatus = "EntryStatus";

        private static string[] ApprovedTypes = { Translator.Trans.Approved.ToString(), Translator.Trans.NoTranslate.ToString() };

        /// <summary>
        /// Text sent to the search box when the dialog is shown.
        /// </summary>
        private static string search = "Search...";

        /// <summary>
        /// Lower-cases both sides with the invariant culture. The TrInfo getters used here return
        /// string.Empty rather than null.
        /// </summary>
        private bool ContainsText(TrInfo info, string text)
        {
            string lower = text.ToLowerInvariant();

            return info.ID.ToLowerInvariant().Contains(lower)
                || info.Path.ToLowerInvariant().Contains(lower)
                || info.Text.ToLowerInvariant().Contains(lower)
                || info.Translation.ToLowerInvariant().Contains(lower);
        }

        /// <summary>
        /// True when any item equals the element's inner text or its translation, ignoring case by
        /// invariant lower-casing.
        /// </summary>
        private bool ContainsTranslation(XmlElement info, List<string> items, string contexts = null)
        {
            foreach (string text in items)
            {
                string lower = text.ToLowerInvariant();

                if (info.InnerText.ToLowerInvariant() == lower)
                    return true;

                if (info.Translation().ToLowerInvariant() == lower)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Drops pending changes and rebinds both grids to new master lists: recent elements newest
        /// first, and every database element.
        /// </summary>
        private void ReloadData()
        {
            changed.Clear();
            m_save.Enabled = false;

            List<TrInfo> recent = new List<TrInfo>(Translator.LastTranslated.Select(element => new TrInfo(element)));
            recent.Reverse();//Last First
            gridRecent.DataSource = DataSourceRecent = new BindingList<TrInfo>(recent);
            gridDB.DataSource = DataSourceDB = new BindingList<TrInfo>(Translator.TrElementByID.Values.Select(element => new TrInfo(element)).ToList());
        }
        /// <summary>
        /// Binds the data with the whole-grid handlers detached, then styles both grids once.
        /// </summary>
        public void LoadData()
        {
            DoUpdate(new Action(LoadDataInternal));

            UpdateStyle(gridRecent, new EventArgs());
            UpdateStyle(gridDB, new EventArgs());
        }
        /// <summary>
        /// Copies Translator.LastTranslated under a lock on that collection and reverses it so the
        /// latest element comes first. It then removes repeats and binds both grids directly to the
        /// new master lists. Activate brings the dialog to the front once the data is in place.
        /// </summary>
        public void LoadDataInternal()
        {
            changed.Clear();

            List<XmlElement> recent = null;

            lock (Translator.LastTranslated)
            {
                recent = new List<XmlElement>(Translator.LastTranslated);
            }

            recent.Reverse();
            recent.RemoveDuplicates();

            List<System.Xml.XmlElement> dbTranslations = Translator.TrElementByID.Values.ToList<System.Xml.XmlElement>();

            DataSourceDB = new BindingList<TrInfo>(dbTranslations.Select(x => new TrInfo(x)).ToList());

            DataSourceRecent = new BindingList<TrInfo>(recent.Select(x => new TrInfo(x)).ToList());

            gridDB.DataSource = DataSourceDB;
            gridRecent.DataSource = DataSourceRecent;
            Activate();
        }

        /// <summary>
        /// Complete lists behind the two grids; the grids may show filtered copies made by Filter
        /// or Update.
        /// </summary>
        private BindingList<TrInfo> DataSourceRecent;
        private BindingList<TrInfo> DataSourceDB;

        public static TrHelperDialog Instnace = null;

        /// <summary>
        /// One grid row, built from a translation XML element. The text properties return
        /// string.Empty instead of null.
        /// </summary>
        public class TrInfo
        {
            private string m_entryStatus;
            private string m_translationStatus;
            private string m_trID;
            private string m_param;
            private string m_context;
            private string m_text;
            private string m_translation;
            private string m_lang;
            private string m_path;
            private List<string> m_CIDs = new List<string>();

            public string ID
            {
                get
                {
                    if (string.IsNullOrEmpty(m_trID))
                        return string.Empty;
                    return m_trID;
                }
                set
                {
                    m_trID = value;
                }
            }

            public string Context
            {
                get
                {
                    if (string.IsNullOrEmpty(m_context))
                        return string.Empty;
                    return m_context;
                }
                set
                {
                    m_context = value;
                }
            }

            public string Text
            {
                get
                {
                    if (string.IsNullOrEmpty(m_text))
                        return string.Empty;
                    return m_text;
                }
                set
                {
                    m_text = value;
                }
            }

            /// <summary>
            /// Assigning a value different from the current one sets the translation status to
            /// Manual. For example, changing "Ein" to "An" marks the entry Manual, while assigning
            /// "Ein" again keeps its status.
            /// </summary>
            public string Translation
            {
                get
                {
                    if (string.IsNullOrEmpty(m_translation))
                        return string.Empty;
                    return m_translation;
                }
                set
                {
                    bool changed = false;
                    if (m_translation != value)
                        changed = true;

                    m_translation = value;

                    if (changed == true)
                        m_translationStatus = Translator.Trans.Manual.ToString();

                }
            }

            public string Lang
            {
                get
                {
                    if (string.IsNullOrEmpty(m_lang))
                        return string.Empty;
                    return m_lang;
                }
                set
                {
                    m_lang = value;
                }
            }

            public string Path
            {
                get
                {
                    if (string.IsNullOrEmpty(m_path))
                        return string.Empty;
                    return m_path;
                }
                set
                {
                    m_path = value;
                }
            }

            /// <summary>
            /// Stored as a list and shown joined by single spaces. The setter splits on spaces, so
            /// "a b" gives two entries, and null clears the list.
            /// </summary>
            public string CIDs
            {
                get
                {
                    if (m_CIDs.Count == 0)
                        return string.Empty;

                    return string.Join(" ", m_CIDs);
                }
                set
                {
                    if (value == null)
                    {
                        m_CIDs.Clear();
                        return;
                    }

                    m_CIDs = value.Split(" ".ToCharArray()).ToList();
                }
            }

            /// <summary>
            /// Unlike the text properties, this one and the two below return null when unset.
            /// </summary>
            public string TranslationStatus
            {
                get
                {
                    return m_translationStatus;
                }
                set
                {
                    m_translationStatus = value;
                }
            }

            public string EntryStatus
            {
                get
                {
                    return m_entryStatus;
                }
                set
                {
                    m_entryStatus = value;
                }
            }

            public string Param
            {
                get
                {
                    return m_param;
                }
                set
                {
                    m_param = value;
                }
            }

            /// <summary>
            /// Leaves ID, Translation and the statuses unset.
            /// </summary>
            public TrInfo(string context, string toTranslate, string lang)
            {
                Context = context;
                Text = toTranslate;
                Lang = lang;
            }

            /// <summary>
            /// Fields are set directly so that loading the translation does not go through the
            /// setter and mark the entry Manual. Lang comes from the Translator's current language,
            /// not from the element.
            /// </summary>
            public TrInfo(System.Xml.XmlElement element)
            {
                m_trID = element.ID();
                m_context = element.Context();
                m_text = element.InnerText;
                m_lang = Translator.Language;
                m_translation = element.Translation();
                m_path = element.Path();
                CIDs = element.CID();
                Param = element.Param();
                m_translationStatus = element.TranslationStatus();
                m_entryStatus = element.EntryStatus();
            }
        }

        /// <summary>
        /// Member names that FindStringValue does not read.
        /// </summary>
        private static string[] excluded = new string[] { "CompanyName", "OriginalFontName", "ProductName", "originalFontName", "Font", "ProductVersion" , "_propertiesWhichInvalidateCache"};
        
        /// <summary>
        /// SearchForText returns the stored list for any object found here without walking it
        /// again.
        /// </summary>
        private static Dictionary<object, List<string>> stringsCache = new Dictionary<object, List<string>>();

        /// <summary>
        /// Returns null for a null object. Otherwise it walks the object graph for strings and
        /// keeps those that pass IsValid.
        /// </summary>
        public static List<string> SearchForText(object obj)
        {
            List<string> texts = null;
            if (obj == null || stringsCache.TryGetValue(obj, out texts))
                return texts;

            texts = new List<string>();
            FindStringValue(obj, new List<object>(), texts, 0);

            texts = texts.Where(result => IsValid(result)).ToList();
            return texts;
        }

        /// <summary>
        /// Rejects strings starting with "m_" and strings that parse as an int. For example, "42"
        /// and "-7" are dropped, while "3.5" is kept because int.TryParse fails on it.
        /// </summary>
        private static bool IsValid(string toCheck)
        {
            if(toCheck.StartsWith("m_"))
                return false;

            int dbgInt = 0;
            if (int.TryParse(toCheck, out dbgInt))
                return false;

            return true;
        }

        /// <summary>
        /// Walks four levels, 0 through 3, and tracks visited objects by reference so cycles end.
        /// Strings are never marked visited, so equal text can still be found again. Non-empty
        /// strings and ValueMapItem display strings are added once each. For a collection, each
        /// element is walked one level deeper, and the Reverse values of its ValueMapItems are also
        /// joined with '|' into one extra string.
        /// </summary>
        private static void FindStringValue(object obj, IList<object> visitedObjects, List<string> texts, int level)
        {
            if (level > 3)
                return;

            if (obj != null && 
                !visitedObjects.Any(item => item == obj)) 
            {
                if (!(obj is string))
                    visitedObjects.Add(obj);

                Type objType = obj.GetType();

                if (objType == typeof(string))
                {
                    string addString = obj.ToString();
                    if (!string.IsNullOrEmpty(addString) && texts.Contains(addString) == false)
                        texts.Add(addString);

                    return;
                }

                ValueMapItem item = obj as ValueMapItem;
                if(item != null)
                {
                    if (texts.Contains(item.DisplayString) == false)
                        texts.Add(item.DisplayString);

                    return;
                }

                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(objType))
                {
                    System.Collections.IEnumerable originalList = obj as System.Collections.IEnumerable;

                    StringBuilder mapBuilder = new StringBuilder();

                    foreach (var mapElem in originalList)
                    {
                        item = mapElem as ValueMapItem;
                        if(item != null)
                        {
                            if(mapBuilder.Length > 0)
                                mapBuilder.Append('|');

                            mapBuilder.Append(item.Reverse);
                        }
                        FindStringValue(mapElem, visitedObjects, texts, level + 1);
                    }

                    string mapString = mapBuilder.ToString();
                    if (!string.IsNullOrEmpty(mapString) && texts.Contains(mapString) == false)
                        texts.Add(mapString);
                    return;
                }

                // Value types other than strings are not classes and add nothing.
                if (objType.IsClass)
                {
                    if (objType.Name == "DynControlInstanceInfo" || objType.Name == "ClassInfo")
                        return;

                    object propValue = null;

                    // Reads every field, public or not, static or instance, except the excluded
                    // names; fields that throw on read are skipped.
                    foreach (FieldInfo prop in objType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance).ToList())
                    {
                        if (excluded.Contains(prop.Name))
                            continue;

                        try
                        {
                            propValue = prop.GetValue(obj);
                        }
                        catch
                        {
                        }

                        if (propValue != null)
                            FindStringValue(propValue, visitedObjects, texts, level + 1);
                    }

                    PropertyInfo[] props = objType.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance);

                    foreach (PropertyInfo prop in props)
                    {
                        if (excluded.Contains(prop.Name))
                            continue;

                        // GetGetMethod without arguments returns only a public getter, so
                        // properties whose getter is not public are passed over as well.
                        MethodInfo getMethod = prop.GetGetMethod();
                        if (getMethod == null)
                            continue;//Perhaps it was WriteOnly, which results in a crash when trying to invoke

                        try
                        {
                            propValue = getMethod.Invoke(obj, null);
                        }
                        catch
                        {
                        }

                        if (propValue != null)
                            FindStringValue(propValue, visitedObjects, texts, level + 1);
                    }
                }
            }
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage recent;
        private System.Windows.Forms.TabPage db;
        private System.Windows.Forms.DataGridView gridRecent;
        private System.Windows.Forms.DataGridView gridDB;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_idColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_contextColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_textColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_translationColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_entryStatusColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn m_transStatusColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_idColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_contextColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_textColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_translationColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_entryStatusColumn2;
        private System.Windows.Forms.DataGridViewComboBoxColumn m_transStatusColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_pathColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_cidsColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_langColumn2;
        private System.Windows.Forms.TextBox m_search;
        private System.Windows.Forms.ComboBox m_filter;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_select;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_save;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_clear;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order matters: ID is column 0 and translation status is column 1 in both grids,
        /// which UpdateStyle and GridRecent_SelectionChanged read by index. The first m_filter
        /// item, "Filter...", is the no-filter entry that FilterItem recognises by index 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.tab = new System.Windows.Forms.TabControl();
            this.recent = new System.Windows.Forms.TabPage();
            this.gridRecent = new System.Windows.Forms.DataGridView();
            this.m_idColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_contextColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_textColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_translationColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_entryStatusColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_transStatusColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.db = new System.Windows.Forms.TabPage();
            this.gridDB = new System.Windows.Forms.DataGridView();
            this.m_idColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_contextColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_textColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_translationColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_transStatusColumn2 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.m_entryStatusColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_pathColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_cidsColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_langColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_search = new System.Windows.Forms.TextBox();
            this.m_filter = new System.Windows.Forms.ComboBox();
            this.m_select = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_save = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_clear = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.tab.SuspendLayout();
            this.recent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRecent)).BeginInit();
            this.db.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDB)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tab.Controls.Add(this.recent);
            this.tab.Controls.Add(this.db);
            this.tab.Location = new System.Drawing.Point(0, 31);
            this.tab.Name = "tabControl1";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(1008, 438);
            this.tab.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.recent.Controls.Add(this.gridRecent);
            this.recent.Location = new System.Drawing.Point(4, 22);
            this.recent.Name = "tabPage1";
            this.recent.Padding = new System.Windows.Forms.Padding(3);
            this.recent.Size = new System.Drawing.Size(1000, 412);
            this.recent.TabIndex = 0;
            this.recent.Text = "Recent";
            this.recent.UseVisualStyleBackColor = true;
            // 
            // gridRecent
            // 
            this.gridRecent.AllowUserToAddRows = false;
            this.gridRecent.AllowUserToDeleteRows = false;
            this.gridRecent.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridRecent.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_idColumn,
            this.m_transStatusColumn,
            this.m_contextColumn,
            this.m_textColumn,
            this.m_translationColumn,
            this.m_entryStatusColumn});
            this.gridRecent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRecent.Location = new System.Drawing.Point(3, 3);
            this.gridRecent.Name = "recentGridView";
            this.gridRecent.Size = new System.Drawing.Size(994, 406);
            this.gridRecent.TabIndex = 0;
            // 
            // m_idColumn
            // 
            this.m_idColumn.DataPropertyName = "ID";
            this.m_idColumn.FillWeight = 50F;
            this.m_idColumn.HeaderText = "ID";
            this.m_idColumn.MinimumWidth = 50;
            this.m_idColumn.Name = "m_idColumn";
            this.m_idColumn.Width = 50;
            this.m_idColumn.ReadOnly = true;
            // 
            // m_contextColumn
            // 
            this.m_contextColumn.DataPropertyName = "Context";
            this.m_contextColumn.HeaderText = "Context";
            this.m_contextColumn.Name = "m_contextColumn";
            this.m_contextColumn.ReadOnly = true;
            // 
            // m_textColumn
            // 
            this.m_textColumn.DataPropertyName = "Text";
            this.m_textColumn.FillWeight = 200F;
            this.m_textColumn.HeaderText = "Text";
            this.m_textColumn.MinimumWidth = 50;
            this.m_textColumn.Name = "m_textColumn";
            this.m_textColumn.Width = 200;
            this.m_textColumn.ReadOnly = true;
            // 
            // m_translationColumn
            // 
            this.m_translationColumn.DataPropertyName = "Translation";
            this.m_translationColumn.FillWeight = 200F;
            this.m_translationColumn.HeaderText = "Translation";
            this.m_translationColumn.MinimumWidth = 50;
            this.m_translationColumn.Name = "m_translationColumn";
            this.m_translationColumn.Width = 200;
            // 
            // m_entryStatusColumn
            // 
            this.m_entryStatusColumn.DataPropertyName = EntryStatus;
            this.m_entryStatusColumn.HeaderText = "Status";
            this.m_entryStatusColumn.Name = "m_statusColumn";
            this.m_entryStatusColumn.ReadOnly = true;
            this.m_entryStatusColumn.Width = 100;
            // 
            // m_statusColumn
            // 
            this.m_transStatusColumn.DataPropertyName = TranslationStatus;
            this.m_transStatusColumn.HeaderText = "Translation status";
            this.m_transStatusColumn.Name = "m_statusColumn";
            this.m_transStatusColumn.ReadOnly = false;
            this.m_transStatusColumn.DropDownWidth = 100;
            this.m_transStatusColumn.Width = 100;
            this.m_transStatusColumn.MaxDropDownItems = 5;
            this.m_transStatusColumn.Items.AddRange(new object[] {
            Translator.Trans.Approved.ToString(), 
            Translator.Trans.Cache.ToString(),
            Translator.Trans.Manual.ToString(),
            Translator.Trans.New.ToString(),
            Translator.Trans.NoTranslate.ToString()});
            // 
            // tabPage2
            // 
            this.db.Controls.Add(this.gridDB);
            this.db.Location = new System.Drawing.Point(4, 22);
            this.db.Name = "tabPage2";
            this.db.Padding = new System.Windows.Forms.Padding(3);
            this.db.Size = new System.Drawing.Size(1000, 412);
            this.db.TabIndex = 1;
            this.db.Text = "Database";
            this.db.UseVisualStyleBackColor = true;
            // 
            // gridDB
            // 
            this.gridDB.AllowUserToAddRows = false;
            this.gridDB.AllowUserToDeleteRows = false;
            this.gridDB.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridDB.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_idColumn2,
            this.m_transStatusColumn2,
            this.m_contextColumn2,
            this.m_textColumn2,
            this.m_translationColumn2,
            this.m_entryStatusColumn2,
            this.m_pathColumn2,
            this.m_cidsColumn2,
            this.m_langColumn2});
            this.gridDB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDB.Location = new System.Drawing.Point(3, 3);
            this.gridDB.Name = "dbGridView";
            this.gridDB.Size = new System.Drawing.Size(994, 406);
            this.gridDB.TabIndex = 0;
            // 
            // m_idColumn2
            // 
            this.m_idColumn2.DataPropertyName = "ID";
            this.m_idColumn2.FillWeight = 50F;
            this.m_idColumn2.HeaderText = "ID";
            this.m_idColumn2.MinimumWidth = 50;
            this.m_idColumn2.Name = "m_idColumn2";
            this.m_idColumn2.Width = 50;
            this.m_idColumn2.ReadOnly = true;
            // 
            // m_contextColumn2
            // 
            this.m_contextColumn2.DataPropertyName = "Context";
            this.m_contextColumn2.HeaderText = "Context";
            this.m_contextColumn2.Name = "m_contextColumn2";
            this.m_contextColumn2.ReadOnly = true;
            // 
            // m_textColumn2
            // 
            this.m_textColumn2.DataPropertyName = "Text";
            this.m_textColumn2.FillWeight = 200F;
            this.m_textColumn2.HeaderText = "Text";
            this.m_textColumn2.MinimumWidth = 50;
            this.m_textColumn2.Name = "m_textColumn2";
            this.m_textColumn2.Width = 200;
            this.m_textColumn2.ReadOnly = true;
            // 
            // m_translationColumn2
            // 
            this.m_translationColumn2.DataPropertyName = "Translation";
            this.m_translationColumn2.FillWeight = 200F;
            this.m_translationColumn2.HeaderText = "Translation";
            this.m_translationColumn2.MinimumWidth = 50;
            this.m_translationColumn2.Name = "m_translationColumn2";
            this.m_translationColumn2.Width = 200;
            // 
            // m_entryStatusColumn2
            // 
            this.m_entryStatusColumn2.DataPropertyName = EntryStatus;
            this.m_entryStatusColumn2.HeaderText = "Status";
            this.m_entryStatusColumn.Name = "m_statusColumn2";
            this.m_entryStatusColumn2.ReadOnly = true;
            this.m_entryStatusColumn2.Width = 100;
            // 
            // m_statusColumn2
            // 
            this.m_transStatusColumn2.DataPropertyName = TranslationStatus;
            this.m_transStatusColumn2.HeaderText = "Translation status";
            this.m_transStatusColumn2.Name = "m_statusColumn2";
            this.m_transStatusColumn2.ReadOnly = false;
            this.m_transStatusColumn2.DropDownWidth = 100;
            this.m_transStatusColumn2.Width = 100;
            this.m_transStatusColumn2.MaxDropDownItems = 5;
            this.m_transStatusColumn2.Items.AddRange(new object[] {
            Translator.Trans.Approved.ToString(), 
            Translator.Trans.Cache.ToString(),
            Translator.Trans.Manual.ToString(),
            Translator.Trans.New.ToString(),
            Translator.Trans.NoTranslate.ToString()});
            // 
            // m_pathColumn2
            // 
            this.m_pathColumn2.DataPropertyName = "Path";
            this.m_pathColumn2.HeaderText = "Path";
            this.m_pathColumn2.Name = "m_pathColumn2";
            this.m_pathColumn2.ReadOnly = true;
            // 
            // m_cidsColumn2
            // 
            this.m_cidsColumn2.DataPropertyName = "CIDs";
            this.m_cidsColumn2.HeaderText = "CIDs";
            this.m_cidsColumn2.Name = "m_cidsColumn2";
            this.m_cidsColumn2.ReadOnly = true;
            // 
            // m_langColumn2
            // 
            this.m_langColumn2.DataPropertyName = "Lang";
            this.m_langColumn2.FillWeight = 10F;
            this.m_langColumn2.HeaderText = "Lang";
            this.m_langColumn2.MinimumWidth = 10;
            this.m_langColumn2.Name = "m_langColumn2";
            this.m_langColumn2.ReadOnly = true;
            // 
            // m_search
            // 
            this.m_search.Location = new System.Drawing.Point(98, 5);
            this.m_search.Name = "m_search";
            this.m_search.Size = new System.Drawing.Size(167, 25);
            this.m_search.TabIndex = 1;
            // 
            // m_filter
            // 
            this.m_filter.Location = new System.Drawing.Point(271, 5);
            this.m_filter.Name = "m_search";
            this.m_filter.Size = new System.Drawing.Size(167, 25);
            this.m_filter.TabIndex = 2;
            this.m_filter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_filter.Items.AddRange(new object[] {
            "Filter...",
            Translator.Trans.Approved.ToString(),
            Translator.Trans.Cache.ToString(),
            Translator.Trans.Manual.ToString(),
            Translator.Trans.New.ToString(),
            Translator.Trans.NoTranslate.ToString(),
            NotApproved});
            this.m_filter.SelectedIndexChanged += new EventHandler(OnTypeSelected);
            // 
            // m_select
            // 
            this.m_select.Location = new System.Drawing.Point(36, 5);
            this.m_select.Name = "m_select";
            this.m_select.Size = new System.Drawing.Size(25, 25);
            this.m_select.TabIndex = 4;
            this.m_select.UseVisualStyleBackColor = true;
            this.m_select.Click += new System.EventHandler(this.OnStartStop);
            // 
            // m_save
            // 
            this.m_save.Location = new System.Drawing.Point(5, 5);
            this.m_save.Name = "m_save";
            this.m_save.Size = new System.Drawing.Size(25, 25);
            this.m_save.TabIndex = 6;
            this.m_save.UseVisualStyleBackColor = true;
            this.m_save.Enabled = false;
            this.m_save.Click += new EventHandler(this.OnSaveClicked);
            // 
            // m_clear
            // 
            this.m_clear.Location = new System.Drawing.Point(67, 5);
            this.m_clear.Name = "m_clear";
            this.m_clear.Size = new System.Drawing.Size(25, 25);
            this.m_clear.TabIndex = 6;
            this.m_clear.UseVisualStyleBackColor = true;
            this.m_clear.Enabled = true;
            this.m_clear.Click += new System.EventHandler(this.OnClear);
            // 
            // TrHelperDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 469);
            this.Controls.Add(this.m_save);
            this.Controls.Add(this.m_select);
            this.Controls.Add(this.m_clear);
            this.Controls.Add(this.m_search);
            this.Controls.Add(this.m_filter);
            this.Controls.Add(this.tab);
            this.Name = "TrHelperDialog";
            this.Text = "TR Database";
            this.tab.ResumeLayout(false);
            this.recent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridRecent)).EndInit();
            this.db.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridDB)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        #region Instance structure
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(
            int idHook,
            HookProc lpfn,
            IntPtr hInstance,
            int threadId
        );
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
        #endregion

        /// <summary>
        /// Empties the Translator's shared LastTranslated collection, not only this view, then
        /// rebuilds both grids and drops pending changes.
        /// </summary>
        private void OnClear(object sender, EventArgs e)
        {
            Translator.LastTranslated.Clear();
            DoUpdate(new Action(ReloadData));
        }
    }
}
