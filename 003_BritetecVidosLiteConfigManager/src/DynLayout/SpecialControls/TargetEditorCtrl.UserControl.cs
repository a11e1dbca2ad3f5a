/*
 * A user control that shows LUN items as rows of a tree list view with a Format checkbox column,
 * and offers buttons to select, deselect, add and apply. SetLuns rebuilds the rows only when the
 * given items differ from those shown, and each LunItem builds its own row. Items report edits
 * back through OnGuiControlValueChanged, which recomputes which buttons are enabled. The Add and
 * Set buttons do no work here: they raise ClickRemoveAdd and ApplyChanges for the host to handle.
 * SetLuns calls SetParent itself, so the firmware flags are refreshed before rows are built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TargetConfigCtrl;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    //----------------------------------------------------------------------------------------------------------------
    public class TargetEditorCtrl : UserControl,
      Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TargetConfigCtrl.ITargetEditorControl
    {
        /// <summary>
        /// Set by the constructor or SetParent. It supplies the device used for the firmware checks
        /// and is also the sender of ApplyChanges.
        /// </summary>
        private IDynControl m_parent;
        private DBTreeListView m_lunListView;
        /// <summary>
        /// Both flags stay false until SetParent finds a complete parent chain. They are handed to
        /// every LunItem.AddToTable call.
        /// </summary>
        private bool m_vrmVersionBe300;
        private bool m_vrmVersionBe350;

        /// <summary>
        /// Holds the list last passed to SetLuns, even when the rows were not rebuilt; GuiValue
        /// reads from it rather than from the rows.
        /// </summary>
        private List<LunItem> m_lastItems;

        private IContainer components;
        private Button m_btnAdd;
        private Button m_btnFormat;
        private Button m_btnSelectAll;
        private Button m_btnDeselect;

        /// <summary>
        /// All texts are looked up under the fixed context "TargetEditorCtrl".
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("TargetEditorCtrl", text);
        }
        //----------------------------------------------------------------------------------------------------------------
        public TargetEditorCtrl()
        {
            InitializeComponent();
            // Has to run after InitializeComponent, because it sets the button texts and sizes the
            // list from the buttons' positions.
            TargetEditorCtrlPriv();
        }
        //----------------------------------------------------------------------------------------------------------------
        public TargetEditorCtrl(DynTargetEditor parent)
        {
            // Only stores the parent; the firmware flags are not computed until SetParent or
            // SetLuns runs.
            m_parent = parent;

            InitializeComponent();
            TargetEditorCtrlPriv();
        }
        // ---------------------------------------------------------------------------------------------------
        public void TargetEditorCtrlPriv()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            m_btnAdd.Text = tr("LUN Assignment...");
            m_btnFormat.Text = tr("Set");
            m_btnSelectAll.Text = tr("Select All");
            m_btnDeselect.Text = tr("Deselect All");
            m_btnSelectAll.Click += BtnSelectAll_Click;
            m_btnAdd.Click += BtnAdd_Click;
            m_btnFormat.Click += BtnFormat_Click;

            // Set stays disabled until CheckChanges finds at least one changed item.
            m_btnFormat.Enabled = false;
            m_lunListView = new DBTreeListView(true, true);
            m_lunListView.BeginInit();
            m_lunListView.Location = new Point(m_btnAdd.Left, m_btnAdd.Bottom + 5);
            // Reads the list's Top, so it depends on Location having been set on the line above.
            // With the designer values, Add at (3,12) with height 23 gives a Top of 40, and
            // Format's right edge is 577+153=730, so the width is 727 and the height is 376 -
            // REM_1 - 40.
            m_lunListView.Size = new Size(m_btnFormat.Right - m_btnAdd.Left, m_btnFormat.Top - WinUtil.REM_1 - m_lunListView.Top);
            m_lunListView.Name = "m_treeListView";
            m_lunListView.TabIndex = 0;

            m_lunListView.AllowDrop = true;

            m_lunListView.AllowUserToReorderColumns = false;
            // Neutralize DBTreeListView drag/drop implementation and use normal TreeView style behaviour instead.
            m_lunListView.DragDropEnabled = false;

            // Allow multiple selection for format operation
            m_lunListView.MultiSelect = true;

            // The Format column is column 0, which makes Type column 1, the index given to
            // TypeComparer.
            m_lunListView.AddColumnHead(DBProperty.Undefined, tr("Format"), 80, true);

            var columnHeaderWithClickEvent = new AdvTreeColumnHeader();
            columnHeaderWithClickEvent.SortingEnabled = false;
            // The comparer reads its sort direction from this same header, so it has to get the
            // header instance it is attached to.
            columnHeaderWithClickEvent.SortComparer = new TypeComparer(columnHeaderWithClickEvent, 1);
            m_lunListView.AddColumnHead(DBProperty.Undefined, tr("Type"), 120, true, false, columnHeaderWithClickEvent);

            m_lunListView.AddColumnHead(DBProperty.Undefined, tr("LUN"), 120);
            m_lunListView.AddColumnHead(DBProperty.Undefined, tr("Size"), 80);
            m_lunListView.AddColumnHead(DBProperty.Undefined, tr("Status"), 300);

            Controls.Add(m_lunListView);
            m_lunListView.EndInit();

            // The handler is empty, so subscribing has no effect.
            Disposed += TargetEditorCtrl_Disposed;
        }
        // ---------------------------------------------------------------------------------------------------
        public void SetParent(IDynControl parent)
        {
            m_parent = parent;
            // If any link in the chain is null, the firmware flags keep whatever values they had
            // before.
            if (m_parent != null &&
                m_parent.Info != null &&
                m_parent.Info.IDynParentControl != null &&
                m_parent.Info.IDynParentControl.IResourceView != null &&
                m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig != null)
            {
                m_vrmVersionBe300 = RcppUtil.IsDeviceFirmwareVersion(m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig.Device, ">=", 768);
                m_vrmVersionBe350 = RcppUtil.IsDeviceFirmwareVersion(m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig.Device, ">=", 848);
            }
        }
        // ---------------------------------------------------------------------------------------------------
        public void SetLuns(List<LunItem> items)
        {
            m_lastItems = items;
            // Re-reads the firmware flags before any row is built, because AddToTable receives
            // them.
            SetParent(m_parent);
            bool modified = false;

            // Marks the list as modified when any item is not the Tag of some node. For example,
            // nodes A,B with items A,B,C is modified because C is missing. The same items in a
            // different order are not modified, so the existing rows stay. items must not be null.
            foreach (var item in items)
            {
                bool found = false;
                foreach (DBTreeListViewNode node in m_lunListView.Nodes)
                {
                    if (node.Tag as LunItem == item)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    modified = true;
                    break;
                }
            }

            // Catches removals that the loop above cannot see. For example, nodes A,B with items A
            // gives all found, but 2 > 1.
            if (m_lunListView.Nodes.Count > items.Count)
            {
                modified = true;
            }

            if (modified)
            {
                // Every cell and node releases its hosted control before the nodes are cleared.
                foreach (DBTreeListViewNode node in m_lunListView.Nodes)
                {
                    foreach (DevComponents.AdvTree.Cell cell in node.Cells)
                    {
                        cell.HostedControl = null;
                    }

                    if (node.HostedControl != null)
                    {
                        node.HostedControl = null;
                    }
                    node.Refresh();
                }
                m_lunListView.Nodes.Clear();

                // Each item adds its own row, and then sets its edit state. Nothing here calls
                // CheckChanges, so the button states are left unchanged.
                foreach (var item in items)
                {
                    item.AddToTable(this, m_lunListView, m_vrmVersionBe300, m_vrmVersionBe350);
                    item.UpdateEditState();
                }
            }
        }
        // ---------------------------------------------------------------------------------------------------
        private void CheckChanges()
        {
            bool changed = false;
            bool busy = false;
            // With no items, allBusy and allTransient remain true and changed remains false, so
            // every button except Set's counterpart logic ends up disabled: Set, Add, Select All
            // and Deselect All are all off.
            bool allBusy = true;
            bool allTransient = true;
            foreach (DBTreeListViewNode node in m_lunListView.Nodes)
            {
                LunItem lun = (LunItem)node.Tag;
                // Nodes without a LunItem tag do not affect any flag.
                if (lun != null)
                {
                    if (lun.HasChanged())
                    {
                        changed = true;
                    }
                    if (lun.IsBusy())
                    {
                        busy = true;
                    }
                    else
                    { 
                        allBusy = false;
                    }
                    if (!lun.AllowTransient)
                    {
                        allTransient = false;
                    }
                }
            }

            m_btnFormat.Enabled = changed;
            // Add is enabled only when no item is busy and at least one item does not allow
            // transient.
            m_btnAdd.Enabled = !(busy || allTransient);
            // Select All and Deselect All stay enabled as long as at least one item is not busy.
            m_btnSelectAll.Enabled = m_btnDeselect.Enabled = !allBusy;
        }
        //----------------------------------------------------------------------------------------------------------------
        public bool IsAddAllowed()
        {
            // Returns the result of the last CheckChanges, or the button's initial state if
            // CheckChanges has not run.
            return m_btnAdd.Enabled;
        }
        //----------------------------------------------------------------------------------------------------------------
        private void TargetEditorCtrl_Disposed(object sender, EventArgs e)
        {
        }
        //----------------------------------------------------------------------------------------------------------------
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            if (ClickRemoveAdd != null)
            {
                // Passes on the button as sender and leaves the handling to the host.
                ClickRemoveAdd(sender, e);
            }
        }
        //----------------------------------------------------------------------------------------------------------------
        private void BtnFormat_Click(object sender, EventArgs e)
        {
            if (ApplyChanges != null)
            {
                // The sender is m_parent, not the button.
                ApplyChanges(m_parent, e);
            }
        }
        //----------------------------------------------------------------------------------------------------------------
        private void BtnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (DBTreeListViewNode node in m_lunListView.Nodes)
            {
                LunItem lun = (LunItem)node.Tag;
                // Items in the UNKNOWN state are skipped. The others are checked only if they do
                // not allow transient, so items that allow transient are unchecked.
                if (lun != null && lun.State != LunItem.LunState.UNKNOWN)
                {
                    lun.Format = !lun.AllowTransient;
                    // The checkbox mirrors Format, and only then is the edit state updated.
                    lun.SetCheckBoxFormat(lun.Format);
                    lun.UpdateEditState();
                }
            }
            CheckChanges();
        }
        //----------------------------------------------------------------------------------------------------------------
        private void BtnDeSelectAll_Click(object sender, EventArgs e)
        {
            foreach (DBTreeListViewNode node in m_lunListView.Nodes)
            {
                LunItem lun = (LunItem)node.Tag;
                // Unlike Select All, this clears Format on every tagged item, including those in
                // the UNKNOWN state.
                if (lun != null)
                {
                    lun.Format = false;
                    lun.SetCheckBoxFormat(lun.Format);
                    lun.UpdateEditState();
                }
            }
            CheckChanges();
        }
        //----------------------------------------------------------------------------------------------------------------
        public void OnGuiControlValueChanged(LunItem source)
        {
            // The source is ignored, and every item is checked again.
            CheckChanges();
        }
        //----------------------------------------------------------------------------------------------------------------
        public string GuiValue
        {
            get
            {
                var sb = new StringBuilder();
                // Joins the GuiValue of each item in m_lastItems with ", ". For example, "a" and
                // "b" give "a, b". If SetLuns has never been called, the result is an empty
                // string.
                if (m_lastItems != null)
                {
                    foreach (var item in m_lastItems)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(item.GuiValue);
                    }
                }
                return sb.ToString();
            }
        }
        // ---------------------------------------------------------------------------------------------------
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

        // ---------------------------------------------------------------------------------------------------
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_btnAdd = new Button();
            m_btnFormat = new Button();
            m_btnSelectAll = new Button();
            m_btnDeselect = new Button();
            SuspendLayout();
            // 
            // m_btnAdd
            // 
            m_btnAdd.Location = new Point(3, 12);
            m_btnAdd.Name = "m_btnAdd";
            m_btnAdd.Size = new Size(153, 23);
            m_btnAdd.TabIndex = 1;
            m_btnAdd.Text = "LUN Assignment...";
            m_btnAdd.UseVisualStyleBackColor = true;
            // 
            // m_btnFormat
            // 
            m_btnFormat.Location = new Point(577, 376);
            m_btnFormat.Name = "m_btnFormat";
            m_btnFormat.Size = new Size(153, 23);
            m_btnFormat.TabIndex = 3;
            m_btnFormat.Text = "Set";
            m_btnFormat.UseVisualStyleBackColor = true;
            // 
            // m_btnSelectAll
            // 
            m_btnSelectAll.Location = new Point(3, 376);
            m_btnSelectAll.Name = "m_btnSelectAll";
            m_btnSelectAll.Size = new Size(108, 23);
            m_btnSelectAll.TabIndex = 5;
            m_btnSelectAll.Text = "Select All";
            m_btnSelectAll.UseVisualStyleBackColor = true;
            // 
            // m_btnDeselect
            // 
            m_btnDeselect.Location = new Point(117, 376);
            m_btnDeselect.Name = "m_btnDeselect";
            m_btnDeselect.Size = new Size(108, 23);
            m_btnDeselect.TabIndex = 6;
            m_btnDeselect.Text = "Deselect All";
            m_btnDeselect.UseVisualStyleBackColor = true;
            m_btnDeselect.Click += BtnDeSelectAll_Click;
            // 
            // TargetEditorCtrl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_btnDeselect);
            Controls.Add(m_btnSelectAll);
            Controls.Add(m_btnFormat);
            Controls.Add(m_btnAdd);
            Name = "TargetEditorCtrl";
            Size = new Size(738, 405);
            ResumeLayout(false);
        }
        // ---------------------------------------------------------------------------------------------------
        #region ITargetEditorControl Members

        public event EventHandler ApplyChanges;

        public event EventHandler ClickRemoveAdd;

        /// <summary>
        /// Maps the interface's Enabled onto the control's own Enabled.
        /// </summary>
        bool ITargetEditorControl.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }

        #endregion
        //----------------------------------------------------------------------------------------------------------------
        private class TypeComparer : System.Collections.IComparer
        {
            private DevComponents.AdvTree.ColumnHeader m_columnHeader;
            private int m_col;

            public TypeComparer(DevComponents.AdvTree.ColumnHeader columnHeader, int col)
            {
                m_columnHeader = columnHeader;
                m_col = col;
            }

            public int Compare(object x, object y)
            {
                // A descending sort flips the sign. For example, "A" against "B" gives -1, which
                // becomes 1.
                int dir = m_columnHeader.SortDirection == DevComponents.AdvTree.eSortDirection.Ascending ? 1 : -1;

                DBTreeListViewNode nodeX = x as DBTreeListViewNode;
                DBTreeListViewNode nodeY = y as DBTreeListViewNode;

                return dir * nodeX.GetCellInfo(m_col).Cell.HostedControl.Text.CompareTo(nodeY.GetCellInfo(m_col).Cell.HostedControl.Text);
            }
        }
    }
}
