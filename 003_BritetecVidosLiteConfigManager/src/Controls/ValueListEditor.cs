/*
 * Shows a single-column list of numbered entries, each tagged with a ValueListEditorItem and a
 * color swatch chosen by its id, and lets the user rename entries in place. Callers fill it
 * through Add and the SetText overloads and read it back through ValueListEditorItems and
 * SelectedItem. Every programmatic change sets the shared m_init flag, so the selection and
 * label-edit handlers ignore events raised while it is set and only react to the user. A renamed
 * label longer than LabelLength is cut short in the tag, and a one-shot timer later copies that
 * shorter text back onto the visible row. User edits are reported through textChanged and
 * valueChanged, and selection changes through selectionChanged, where id 0 means nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons; 
#pragma warning disable 1591

namespace Britetec.VidosLite.ConfigManager.Controls
    {
    /// <summary>
    /// Summary description for ValueListEditor.
    /// </summary>
    public class ValueListEditor : UserControl, IProfileEditor
        {
        private Britetec.VidosLite.ConfigManager.DBControls.DBListView m_listView;
        private ColumnHeader m_columnHeader;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// True while this control changes items itself; OnSelectionChanged and
        /// m_listView_AfterLabelEdit return at once while it is set, and every method that sets it
        /// clears it again on each exit path.
        /// </summary>
        private bool m_init = false;

        /// <summary>
        /// Built once on the first read of Colors and then shared by every instance.
        /// </summary>
        private static Color[] s_colors = null;

        internal static Color[] Colors
            {
            get
                {
                if (s_colors == null)
                    s_colors = new Color[]
                    {
                    Color.FromArgb(249, 203, 109),
                    Color.FromArgb( 36,  71, 127),
                    Color.FromArgb( 61, 175,  61),
                    Color.FromArgb(222, 113, 218),
                    Color.FromArgb(104, 224, 222),
                    Color.FromArgb(211, 108,  91),
                    Color.FromArgb(127, 103, 187),
                    Color.FromArgb(194, 241,  15),
                    Color.FromArgb( 46, 137, 230),
                    Color.FromArgb(188, 207, 188)
                    };

                return s_colors;
                }
            }

        /// <summary>
        /// Maps a 1-based id to its color: value 3 gives Colors[2], while 0, negative values and
        /// anything above the array length (10) give White.
        /// </summary>
        public Color GetColor(int value)
            {
            if (value > Colors.Length || value <= 0)
                return Color.White;

            return Colors[value - 1];
            }

        public string ColumnHeaderText
            {
            set
                {
                m_columnHeader.Text = value;
                }
            }

        public bool LabelEdit
            {
            set
                {
                m_listView.LabelEdit = value;
                }
            }

        /// <summary>
        /// Returns null rather than an empty array when the list has no items; otherwise returns
        /// the item tags themselves, in list order, so changing one changes the entry held by the
        /// list.
        /// </summary>
        public ValueListEditorItem[] ValueListEditorItems
            {
            get
                {
                if (m_listView.Items.Count == 0)
                    return null;

                ValueListEditorItem[] items = new ValueListEditorItem[m_listView.Items.Count];

                int index = 0;

                System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

                while (myEnumerator.MoveNext())
                    {
                    ListViewItem item = (ListViewItem)myEnumerator.Current;

                    if (item != null)
                        {
                        ValueListEditorItem tag = (ValueListEditorItem)item.Tag;

                        items[index] = tag;

                        index++;
                        }
                    }

                return items;
                }
            }

        /// <summary>
        /// Returns the ID of the first selected row, or 0 when no row is selected.
        /// </summary>
        public int SelectedItem
            {
            get
                {
                foreach (ListViewItem it in m_listView.Items.Cast<ListViewItem>())
                    {
                    if (it.Selected)
                        {
                        return (it.Tag as ValueListEditorItem).ID;
                        }
                    }

                return 0;
                }
            }

        /// <summary>
        /// Maximum number of characters kept when the user renames an entry; longer labels are cut
        /// in m_listView_AfterLabelEdit.
        /// </summary>
        private int m_labelLength = 32;

        public int LabelLength
            {
            get
                {
                return m_labelLength;
                }
            set
                {
                m_labelLength = value;
                }
            }

        public int ItemsCount => m_listView.Items.Count;

        /// <summary>
        /// One swatch per id, at index id - 1; its image count sets the highest id that Add
        /// accepts.
        /// </summary>
        ImageList m_imageList = new ImageList();

        #region Events
        public event Action valueChanged;
        public event Action<int, string> textChanged;
        public event Action<int> selectionChanged;

        #endregion

        public ValueListEditor()
            {
            InitializeComponent();

            try
                {
                // If building the swatches throws, the error is swallowed and the image list may
                // stay empty, in which case Add drops every id because each one exceeds the image
                // count.
                m_imageList.Images.AddRange(new Image[] {
                    IconManager.GetSolidImage(Color.FromArgb("#f9cb6d".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#24477f".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#3daf3d".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#de71da".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#68e0de".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#d36c5b".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#7f67bb".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#c2f10f".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#2e89e6".ToIntFromHex()), WinUtil.REM_1),
                    IconManager.GetSolidImage(Color.FromArgb("#bccfbc".ToIntFromHex()), WinUtil.REM_1)});
                }
            catch
                {
                }

            m_listView.SmallImageList = m_imageList;

            m_listView.selectionChanged += OnSelectionChanged;

            // One-shot timer used after a too-long label edit; it stops itself in its tick
            // handler.
            m_afterLabelEditTimer = new Timer();
            m_afterLabelEditTimer.Interval = 500;
            m_afterLabelEditTimer.Tick += new EventHandler(AfterLabelEditTimerEventProcessor);
            }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (disposing)
                {
                if (components != null)
                    {
                    components.Dispose();
                    }
                }
            base.Dispose(disposing);
            }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
            {
            m_listView = new DBListView();
            m_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeader});
            this.m_listView.FullRowSelect = true;
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(0, 0);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(192, 216);
            this.m_listView.TabIndex = 0;
            this.m_listView.View = System.Windows.Forms.View.Details;
            this.m_listView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.m_listView_AfterLabelEdit);
            // 
            // m_columnHeader
            // 
            this.m_columnHeader.Text = "";
            this.m_columnHeader.Width = 159;
            // 
            // ValueListEditor
            // 
            this.Controls.Add(this.m_listView);
            this.Name = "ValueListEditor";
            this.Size = new System.Drawing.Size(192, 216);
            this.Resize += new System.EventHandler(this.ValueListEditor_Resize);
            this.ResumeLayout(false);
            }
        #endregion

        /// <summary>
        /// Drops id 0, which the rest of the control uses to mean no selection, and ids above the
        /// swatch count; id 1 gets swatch index 0.
        /// </summary>
        public void Add(int id, string text)
            {
            if (id == 0)
                return;

            if (id > m_imageList.Images.Count)
                return;

            // Set so that any selection event raised while the item is inserted is ignored.
            m_init = true;

            ListViewItem item = new ListViewItem(text);
            item.Tag = new ValueListEditorItem(id, text);
            item.ImageIndex = id - 1;

            m_listView.Items.Add(item);

            m_init = false;
            }

        /// <summary>
        /// Updates only the first item whose tag has this id, changing both the stored text and the
        /// shown text; an unknown id changes nothing.
        /// </summary>
        public void SetText(int id, string text)
            {
            m_init = true;

            System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
                {
                ListViewItem item = (ListViewItem)myEnumerator.Current;

                if (item != null)
                    {
                    ValueListEditorItem tag = (ValueListEditorItem)item.Tag;

                    if (tag != null && tag.ID == id)
                        {
                        tag.Text = text;
                        item.SubItems[0].Text = text;

                        m_init = false;
                        return;
                        }
                    }
                }

            m_init = false;
            }

        /// <summary>
        /// Entries whose id is not a key, or whose new name is null or empty, keep their current
        /// text.
        /// </summary>
        public void SetText(Dictionary<int, string> names)
            {
            m_init = true;

            System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
                {
                if (myEnumerator.Current is ListViewItem item)
                    {
                    if (item.Tag is ValueListEditorItem tag)
                        {
                        if (names.TryGetValue(tag.ID, out string name))
                            {
                            if (!string.IsNullOrEmpty(name))
                                {
                                tag.Text = name;
                                item.SubItems[0].Text = name;
                                }
                            }
                        }
                    }
                }

            m_init = false;
            }

        /// <summary>
        /// Runs with m_init set, so no selectionChanged is raised; call SetOnSellectionChanged
        /// afterwards to report the new selection.
        /// </summary>
        public void SetSelected(int id, bool selected)
            {
            m_init = true;

            System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
                {
                ListViewItem item = (ListViewItem)myEnumerator.Current;

                if (item != null)
                    {
                    ValueListEditorItem tag = (ValueListEditorItem)item.Tag;

                    if (tag != null && tag.ID == id)
                        {
                        item.Selected = selected;
                        m_init = false;
                        return;
                        }
                    }
                }

            m_init = false;
            }

        /// <summary>
        /// Raises selectionChanged for the current selection on request, for example after
        /// SetSelected.
        /// </summary>
        public void SetOnSellectionChanged()
            {
            OnSelectionChanged();
            }

        public void Clear()
            {
            m_init = true;

            m_listView.Items.Clear();

            m_init = false;
            }

        /// <summary>
        /// Blanks the text of every entry but keeps the entries and their ids.
        /// </summary>
        public void ClearItemsText()
            {
            m_init = true;

            System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

            while (myEnumerator.MoveNext())
                {
                ListViewItem item = (ListViewItem)myEnumerator.Current;

                if (item != null)
                    {
                    ValueListEditorItem tag = (ValueListEditorItem)item.Tag;

                    if (tag != null)
                        {
                        tag.Text = "";
                        item.SubItems[0].Text = "";
                        }
                    }
                }

            m_init = false;
            }

        // After-edit timer for fixing invalid name issue
        private Timer m_afterLabelEditTimer;
        /// <summary>
        /// ID of the entry whose label was cut short, read by the timer tick to find the row to
        /// fix.
        /// </summary>
        private int m_afterLabelEditID;

        // Timer Event Processing
        private void AfterLabelEditTimerEventProcessor(Object myObject, EventArgs myEventArgs)
            {
            // Stop Timer
            m_afterLabelEditTimer.Stop();

            // Set Initialization Stop
            m_init = true;

            // Change Label
            System.Collections.IEnumerator myEnumerator = m_listView.Items.GetEnumerator();

            // Puts the shortened tag text back on the row; this runs after the list view has
            // applied the full label the user typed, which it does once the AfterLabelEdit handler
            // returns without cancelling the edit.
            while (myEnumerator.MoveNext())
                {
                ListViewItem item = (ListViewItem)myEnumerator.Current;

                if (item != null)
                    {
                    ValueListEditorItem tag = (ValueListEditorItem)item.Tag;

                    if (tag != null && tag.ID == m_afterLabelEditID)
                        {
                        item.SubItems[0].Text = tag.Text;
                        m_init = false;
                        return;
                        }
                    }
                }

            // Reset Flag
            m_init = false;
            }

        /// <summary>
        /// Reports 0 when nothing is selected, otherwise the ID of the first selected row.
        /// </summary>
        private void OnSelectionChanged()
            {
            if (m_init)
                return;

            if (selectionChanged != null)
                {
                if (m_listView.SelectedItems == null || m_listView.SelectedItems.Count == 0)
                    {
                    selectionChanged(0);
                    return;
                    }

                selectionChanged((m_listView.SelectedItems[0].Tag as ValueListEditorItem).ID);
                }
            }

        private void m_listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
            {
            if (m_init)
                return;

            // A null Label means the edit ended without a new text, so nothing is stored or
            // reported.
            if (sender == null || e == null || e.Label == null)
                return;

            bool changeLabel = false;

            // The tag is updated and truncated only when textChanged has a subscriber; without
            // one, valueChanged still fires but the stored text keeps its old value.
            if (textChanged != null)
                {
                if (m_listView.SelectedItems == null || m_listView.SelectedItems.Count == 0)
                    return;

                ValueListEditorItem item = (ValueListEditorItem)m_listView.SelectedItems[0].Tag;

                if (item == null)
                    return;

                // With LabelLength 32 and a 40-character label, the first 32 characters are stored
                // and reported, and the timer later trims the visible row to match.
                if (e.Label.Length > m_labelLength)
                    {
                    item.Text = e.Label.Substring(0, m_labelLength);
                    m_afterLabelEditID = item.ID;
                    changeLabel = true;
                    }
                else
                    {
                    item.Text = e.Label;
                    }

                textChanged(item.ID, item.Text);
                }

            if (valueChanged != null)
                {
                valueChanged();
                }

            if (changeLabel)
                {
                // Started last, after the events are raised, so the row is corrected 500 ms after
                // the edit ends.
                m_afterLabelEditTimer.Start();
                }
            }

        private void ValueListEditor_Resize(object sender, EventArgs e)
            {
            if (m_columnHeader != null)
                {
                // Leaves room beside the column: at the default width of 192 the column becomes
                // 167.
                m_columnHeader.Width = Width - 25;
                }
            }

        public void ActiveProfileUsed()
            {
            }
        }

    /// <summary>
    /// Pairs an entry id with its text and is stored as each row's Tag; a new instance has id 0 and
    /// empty text.
    /// </summary>
    public class ValueListEditorItem
        {
        private int m_id = 0;
        private string m_text = "";

        public ValueListEditorItem()
            {
            }

        public ValueListEditorItem(int id, string text)
            {
            m_id = id;
            m_text = text;
            }

        public int ID
            {
            get
                {
                return m_id;
                }
            set
                {
                m_id = value;
                }
            }

        public string Text
            {
            get
                {
                return m_text;
                }
            set
                {
                m_text = value;
                }
            }
        }
    }
