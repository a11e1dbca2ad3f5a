/*
 * Keeps the per-LUN model behind a target editor grid and binds it to tree-list cells or to a row
 * of dynamic controls. LunType holds the four LUN types as shared instances and decides which type
 * changes keep the data. LunItem records the stored type (oldType), the chosen type (newType), the
 * format flags and the state reported by the device. It rebuilds its status text, icon and
 * controls from that record, and GetTask turns a pending edit into a LunConfigTask. Off the UI
 * thread, GUI work is posted to the owning tree view through BeginInvoke. Done or Init reset the
 * item once the device reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.Icons;
using Ixdalin.StoreManagerUI.Storage;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Wraps a LunType.Type value so a type can be shown in a list, compared and converted. Code
    /// outside this class gets instances only from LunTypes or from the lookups below, because the
    /// constructor is protected.
    /// </summary>
    public class LunType
    {

        /// <summary>
        /// The numbers are written to the device as type ids by ToTypeIdString, so changing them
        /// changes the ids that are sent.
        /// </summary>
        public enum Type
        {
            Standard = 0,
            Transient = 1,
            ReadOnly = 2,
            Backup = 3
        };
        protected Type type;
        protected string tr(string text)
        {
            return Translator.Translate("TargetEditorCtrl", text);
        }

        /// <summary>
        /// Holds one shared instance per type. FromString and LunTypeByTypeKey return these same
        /// objects, which is why LunItem can compare oldType and newType with reference equality.
        /// </summary>
        public static LunType[] LunTypes = new LunType[] { new LunType(Type.Standard), new LunType(Type.Transient), new LunType(Type.ReadOnly), new LunType(Type.Backup) };

        /// <summary>
        /// Searches LunTypes in a linear scan. It returns null for a value that has no entry, for
        /// example a cast from an out-of-range integer.
        /// </summary>
        public static LunType LunTypeByTypeKey(Type t)
        {
            foreach (LunType t2 in LunTypes)
            {
                if (t2.type == t)
                    return t2;
            }
            return null;
        }

        /// <summary>
        /// Matches typeId against each type's numeric id string, so "3" gives the Backup instance.
        /// A string that matches no id, including a type name such as "Backup", gives null.
        /// </summary>
        public static LunType FromString(string typeId)
        {
            foreach (LunType t2 in LunTypes)
            {
                if (t2.ToTypeIdString().Equals(typeId, StringComparison.OrdinalIgnoreCase))
                    return t2;
            }
            return null;
        }

        /// <summary>
        /// Protected so that only LunTypes and derived classes such as LunTypeEditItem create
        /// instances.
        /// </summary>
        protected LunType(Type t)
        {
            this.type = t;
        }

        public Type GetLunType()
        {
            return this.type;
        }

        /// <summary>
        /// Casts the enum to ushort before calling ToString, so the id is the number and not the
        /// name: ReadOnly gives "2".
        /// </summary>
        public string ToTypeIdString()
        {
            return ((ushort)this.type).ToString();
        }

        /// <summary>
        /// Returns false when changing from this type to newType needs a format, and true
        /// otherwise. Backup cannot become Transient or Standard. Standard cannot become Backup.
        /// Transient cannot become Backup or ReadOnly. ReadOnly cannot become Transient or Backup.
        /// A type kept unchanged always returns true, and so does any value outside the four
        /// listed.
        /// </summary>
        public bool IsSupported(Type newType)
        {
            switch (this.type)
            {
                case Type.Backup:
                    if ((newType == Type.Transient) || (newType == Type.Standard))
                        return false;
                    break;
                case Type.Standard:
                    if (newType == Type.Backup)
                        return false;
                    break;
                case Type.Transient:
                    if ((newType == Type.Backup) || (newType == Type.ReadOnly))
                        return false;
                    break;
                case Type.ReadOnly:
                    if ((newType == Type.Transient) || (newType == Type.Backup))
                        return false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Gives the translated display name. Any value outside the enum gives the untranslated
        /// text "undef".
        /// </summary>
        public override string ToString()
        {
            switch (this.type)
            {
                case Type.Backup:
                    return tr("Backup");
                case Type.Standard:
                    return tr("Standard");
                case Type.Transient:
                    return tr("Transient");
                case Type.ReadOnly:
                    return tr("Read only");
                default:
                    return "undef";
            }
        }
    }

    /// <summary>
    /// Builds a combo-box entry for one type. Its label gets a translated "(format)" suffix when
    /// the last EvaluateNewState call found that switching to this type needs a format.
    /// </summary>
    public class LunTypeEditItem : LunType 
    {
        /// <summary>
        /// Starts as true, so ToString shows no suffix until EvaluateNewState has been called.
        /// </summary>
        private bool newTypeSupported = true;

        public LunTypeEditItem(LunType t)
            :base(t.GetLunType())
        {
        }

        public override string ToString()
        {
            if (!newTypeSupported)
            {
                return base.ToString() + " (" + tr("format") + ")";
            }
            return base.ToString();
        }

        /// <summary>
        /// Sets the format flag used by ToString from origCellVal.IsSupported, and then returns the
        /// filtering decision. The result is false whenever allowTransient is true. When
        /// allowTransient is false, the result is false for the Transient entry and for a ReadOnly
        /// entry when the original type is Backup, and true in every other case.
        /// </summary>
        public bool EvaluateNewState(LunType origCellVal, bool allowTransient)
        {
            newTypeSupported = origCellVal.IsSupported(this.type);
            if (allowTransient)
                return false;
            // Do not allow "Transient" type
            if (!allowTransient && this.type == LunType.Type.Transient)
                return false;
            // Example: with origCellVal Backup, this type ReadOnly and allowTransient false, the
            // method returns false here. IsSupported(ReadOnly) from Backup is true, so the label
            // gets no "(format)" suffix.
            if (origCellVal.GetLunType() == LunType.Type.Backup && this.type == LunType.Type.ReadOnly)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Plain data for one pending LUN operation, built by LunItem.GetTask. newTypeId holds the
    /// numeric id string from ToTypeIdString, and view points back to the LunItem that produced the
    /// task.
    /// </summary>
    public class LunConfigTask
    {
        public string ip;
        public string iscisId;
        public string lunId;
        public bool format;
        public string newTypeId;
        public LunItem view;
    }

    /// <summary>
    /// Lazily builds one shared image list for the LUN state column. SetIcon reads its images by
    /// position, so the order in the constructor must not change.
    /// </summary>
    public class LunStateIcons 
    {
        private ImageList il;
    
        private static LunStateIcons singleton = null;
    
        /// <summary>
        /// The first read creates the singleton. Later reads reuse its collection.
        /// </summary>
        public static ImageList.ImageCollection Images
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new LunStateIcons();
                }
                return LunStateIcons.singleton.il.Images;
            }
        }    

        /// <summary>
        /// Images are added in this order: index 0 is used for READY, 1 for UNFORMATED and LOCKED,
        /// and 3 for ERROR. The 24-pixel sources are scaled to the 16-pixel ImageSize set below.
        /// </summary>
        private LunStateIcons()
        {
            int size = 16;
            il = new ImageList();
            il.ImageSize = new System.Drawing.Size(size, size);
            il.Images.Add(IconManager.GetImage("Drives_24"));
            il.Images.Add(IconManager.GetImage("DriveError_24"));
            il.Images.Add(IconManager.GetImage("DrivesWarning_24"));
            // Index 3 is a glyph drawn from the icon font in orange at size 24.
            il.Images.Add(IconManager.GetImageFromIxdalinFont("\uEB0C", System.Drawing.Color.Orange, 24));
        }
    }
    /// <summary>
    /// Holds one LUN's type, format and state edits and mirrors them into either a tree-list row
    /// (AddToTable) or a dynamic-control row (ConnectWithRow).
    /// </summary>
    public class LunItem
    {
        public enum LunState
        {
            READY = 0,
            UNFORMATED,
            FORMATTING,
            QUEUED,
            UNKNOWN,
            ERROR,
            LOCKED = 6
        };

        /// <summary>
        /// Raised after the user changes the format check box or the type combo box. AddToTable
        /// subscribes the parent control's OnGuiControlValueChanged handler.
        /// </summary>
        public delegate void GuiControlValueChangedDelegate(LunItem source);
        public event GuiControlValueChangedDelegate guiControlValueChanged = null;

        private string name;
        private LunType oldType;
        private LunType newType;
        private string size;
        private string filesystem = "";
        private int progress;
        private bool allowTransient;
        private bool format;
        private bool forceFormat;
        private LunState state;
        private string message;
        private string lockMessage;

        private string ip;
        private string iscisId;
        private string lunId;

        /// <summary>
        /// Set by UpdateEditState when the chosen type differs from the stored one or a format is
        /// requested. HasChanged hides it while the LUN is formatting.
        /// </summary>
        private bool changed;

        Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode m_node;
        Britetec.VidosLite.ConfigManager.DBControls.DBTreeListView m_parent;
        /// <summary>
        /// Maps column keys to cells in the order AddToTable adds them: Check, Type, LUN, Size,
        /// State. GetCellInfo depends on that order matching the cell indexes.
        /// </summary>
        Dictionary<string, DevComponents.AdvTree.Cell> m_cells = new Dictionary<string, DevComponents.AdvTree.Cell>();
        private Dictionary<string, object> m_row;
        /// <summary>
        /// These flags are true while code sets the check box or the combo box itself, so the
        /// change handlers ignore those events and do not treat them as user edits.
        /// </summary>
        private bool m_checkBoxFormatEventsLocked = false;
        private bool m_comboBoxTypeEventsLocked = false;

        private bool m_repeatConfFormatFsSpan = false;
        private bool m_vrmVersionBe350 = false;

        /// <summary>
        /// Starts both the stored and the chosen type from the numeric type id. An id that matches
        /// nothing falls back to LunTypes[0], which is Standard. The state starts as UNKNOWN until
        /// the first Update or Init.
        /// </summary>
        public LunItem(string ip, string iscisId, string lunId, string type)
        {
            oldType = newType = LunType.FromString(type);
            if (oldType == null)
                oldType = newType = LunType.LunTypes[0];
            // The name joins ip, iscisId and lunId with backslashes. ToString returns this name,
            // and it is shown in the LUN column.
            this.name = ip + "\\" + iscisId + "\\" + lunId;
            this.ip = ip;
            this.iscisId = iscisId;
            this.lunId = lunId;
            this.state = LunState.UNKNOWN;
        }

        #region Live Gui Update
        /// <summary>
        /// Posts the refresh to the tree view's thread when called from another thread. It runs the
        /// refresh directly when already on that thread. Nothing happens while the item is not in a
        /// tree.
        /// </summary>
        public void OnStateChanged()
        {
            if (m_parent == null)
                return;
            if (m_parent.InvokeRequired && !m_parent.Disposing)
            {
                m_parent.BeginInvoke(new OnStateChangedDelegate(OnStateChangedSync));
            }
            else
            {
                OnStateChangedSync();
            }
        }

        private delegate void OnStateChangedDelegate();

        /// <summary>
        /// Rebuilds the status message from the state only when no edit is pending. While
        /// HasChanged is true, the "Task: ..." text set by UpdateEditState stays in place. The icon
        /// and the cells are refreshed in both cases.
        /// </summary>
        public void OnStateChangedSync()
        {
            if (!HasChanged())
            {
                switch (this.state)
                {
                    case LunState.QUEUED:
                        message = tr("Waiting to start...");
                        break;
                    case LunState.FORMATTING:
                        message = "";
                        break;
                    case LunState.READY:
                        message = tr("Ready");
                        if (filesystem.Length > 0)
                            message += " (" + tr("File system:") + " " + filesystem + ")";
                        break;
                    case LunState.UNFORMATED:
                        message = tr("Unformatted");
                        break;
                    case LunState.UNKNOWN:
                        message = tr("Retrieving state...");
                        break;
                    // Adds the "Error:" prefix only once, so repeated calls do not stack prefixes.
                    // Example: a message of "Retrieving state..." first becomes "A communication
                    // error occurred..." and then "Error: A communication error occurred...".
                    case LunState.ERROR: 
                        if (message == null || !message.StartsWith(tr("Error:")))
                        {
                            if(message == tr("Retrieving state..."))
                                message = tr("A communication error occurred...");
                            message = tr("Error:") + " " + message;
                        }
                        break;
                    // A lock text passed in through Update takes priority over the generic
                    // "Locked" text.
                    case LunState.LOCKED:     
                        if (lockMessage != null)
                            message = lockMessage;
                        else
                            message = tr("Locked");
                        break;
                    default:
                        message = "N/A";
                        break;
                }
            }
            SetIcon();
            UpdateViewSync();
        }

        /// <summary>
        /// Forwards the state, size in megabytes and message from a storage DiskNode to the
        /// overload below.
        /// </summary>
        public void Update(DiskNode dNode)
        {
            Update(dNode.LunState, dNode.GetDiskSizeMB(), dNode.LunMessage);
        }

        /// <summary>
        /// The size text changes only for states other than READY. A size of zero or less shows as
        /// translated "Unknown". The State setter is called last, so the message is already stored
        /// when OnStateChanged reads it.
        /// </summary>
        public void Update(LunState state, int diskSizeInt, string lunMessage = null)
        {
            if (state != LunState.READY)
            {
                this.Size = diskSizeInt <= 0 ? tr("Unknown") : StorageList.StorageDescriptor.MegaBytesToString(diskSizeInt);
            }
            // A LOCKED state sends the text to lockMessage, which makes Locked true. Other states
            // overwrite message, which the ERROR branch of OnStateChangedSync then prefixes.
            if (lunMessage != null)
            {
                if (state == LunState.LOCKED)
                    this.lockMessage = lunMessage;
                else
                    this.message = lunMessage;
            }
            this.State = state;

        }



        /// <summary>
        /// Runs only after AddToTable has filled the cells. It sets the row's error style, the
        /// state icon, the progress bar and whether the controls are enabled, all from the current
        /// state and pending edit.
        /// </summary>
        private void SetIcon()
        {
            // The error style is always cleared first and then set again when an edit is pending,
            // so a row that no longer has a pending edit loses its highlight.
            if (m_parent != null && m_cells.Count > 0)
            {
                ((DBTreeListViewNode)m_cells[TargetEditorCtrlKeys.ColKey_State].Parent).ModifyStyleItem(DBTreeListView.ElementStyleEn.Error, false, true);
                if (HasChanged())
                {
                    ((DBTreeListViewNode)m_cells[TargetEditorCtrlKeys.ColKey_State].Parent).ModifyStyleItem(DBTreeListView.ElementStyleEn.Error, true, true);
                }

                m_cells[TargetEditorCtrlKeys.ColKey_State].Images.Image = null;
                // Every state except FORMATTING removes the hosted control from the state cell, so
                // a progress bar from a finished format does not stay shown.
                bool ResetProgressControl = true;
                switch (this.state)
                {
                    case LunState.QUEUED:
                        DisableControl(true);
                        break;
                    case LunState.FORMATTING:
                        ResetProgressControl = false;
                        // Creates a new ProgressBar only when the cell does not already host one,
                        // so the value set by UpdateViewSync is kept between calls.
                        if (m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl == null || !(m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl is ProgressBar))
                        {
                            m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl = new ProgressBar();
                        }
                        DisableControl(true);
                        break;
                    case LunState.READY:
                        DisableControl(false);
                        m_cells[TargetEditorCtrlKeys.ColKey_State].Images.Image = LunStateIcons.Images[0];
                        break;
                    case LunState.UNFORMATED:
                        m_cells[TargetEditorCtrlKeys.ColKey_State].Images.Image = LunStateIcons.Images[1];
                        DisableControl(false);
                        break;
                    case LunState.UNKNOWN:
                        DisableControl(true);
                        break;
                    case LunState.ERROR:
                        DisableControl(false);
                        m_cells[TargetEditorCtrlKeys.ColKey_State].Images.Image = LunStateIcons.Images[3];
                        break;
                    case LunState.LOCKED:
                        DisableControl(false);
                        m_cells[TargetEditorCtrlKeys.ColKey_State].Images.Image = LunStateIcons.Images[1];
                        break;
                }

                if (ResetProgressControl)
                    m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl = null;
            }
        }


        /// <summary>
        /// Sets the format check box without running cbFormat_CheckedChanged as a user edit,
        /// because that handler returns early while the lock flag is set.
        /// </summary>
        public void SetCheckBoxFormat(bool _checked)
        {
            CheckBox cb = (CheckBox)m_cells[TargetEditorCtrlKeys.ColKey_Check].HostedControl;
            if (cb == null)
                return;
            
            this.m_checkBoxFormatEventsLocked = true;    
            cb.Checked = _checked;
            this.m_checkBoxFormatEventsLocked = false;
        }

        /// <summary>
        /// Selects the combo-box entry whose tag has the given type. Selection is done under the
        /// lock flag, so cbType_SelectedIndexChanged does not run as a user edit. If no entry
        /// matches, the selection stays as it is.
        /// </summary>
        private void SetComboBoxTypeValue(ComboBox cbType, LunType.Type type)
        {
            if (cbType == null)
                return;

            // With m_vrmVersionBe350, selecting any type other than Backup removes the first
            // Backup entry from the list. The entry is not added back later.
            if (m_vrmVersionBe350 && type != LunType.Type.Backup)
            {
                ComboBoxItem itemToRemove = null;
                foreach (ComboBoxItem item in cbType.Items)
                {
                    LunType cItemNewType = item.Tag as LunType;
                    if (cItemNewType != null && cItemNewType.GetLunType() == LunType.Type.Backup)
                    {
                        itemToRemove = item;
                        break;
                    }
                }
                if(itemToRemove != null)
                    cbType.Items.Remove(itemToRemove);
            }

            foreach(ComboBoxItem item in cbType.Items)
            {
                LunType cItemNewType = item.Tag as LunType;
                if (cItemNewType != null && cItemNewType.GetLunType() == type)
                {
                    this.m_comboBoxTypeEventsLocked = true;
                    cbType.SelectedItem = item;
                    this.m_comboBoxTypeEventsLocked = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Posts to the tree view's thread when needed, passing the flag as the single argument of
        /// DisableControlSync.
        /// </summary>
        public void DisableControl(bool disable)
        {
            if (m_parent != null && m_parent.InvokeRequired && !m_parent.Disposing)
            {
                object[] param = { disable };
                m_parent.BeginInvoke(new DisableControlDelegate(DisableControlSync), param);
            }
            else
            {
                DisableControlSync(disable);
            }
        }
        private delegate void DisableControlDelegate(bool disable);
        /// <summary>
        /// Enables or disables both the format check box and the type combo box. The status, LUN
        /// and size cells stay as they are.
        /// </summary>
        public void DisableControlSync(bool disable)
        {
            if (m_parent == null)
                return;
            if (m_cells[TargetEditorCtrlKeys.ColKey_Check].HostedControl != null)
                m_cells[TargetEditorCtrlKeys.ColKey_Check].HostedControl.Enabled = !disable;
            if (m_cells[TargetEditorCtrlKeys.ColKey_Type].HostedControl != null)
                m_cells[TargetEditorCtrlKeys.ColKey_Type].HostedControl.Enabled = !disable;
        }

        /// <summary>
        /// Thread-marshalling wrapper for UpdateViewSync, in the same pattern as OnStateChanged and
        /// DisableControl.
        /// </summary>
        public void UpdateView()
        {
            if (m_parent != null && m_parent.InvokeRequired && !m_parent.Disposing)
            {
                m_parent.BeginInvoke(new UpdateViewDelegate(UpdateViewSync));
            }
            else
            {
                UpdateViewSync();
            }
        }

        /// <summary>
        /// Looks up the node's cell info by the key's position in m_cells. A key that is not
        /// present, or a node that does not exist yet, gives null.
        /// </summary>
        private DBTreeListViewNode.CellInfo GetCellInfo(string tek)
        {
            DBTreeListViewNode.CellInfo result = null;
            if (m_node == null) return result;
            int idx = m_cells.Keys.ToList().IndexOf(tek);
            if (idx != -1)
                result = m_node.GetCellInfo(idx);
            return result;
        }

        private delegate void UpdateViewDelegate();
        /// <summary>
        /// Copies the model into the grid: the selected type, the name and size text, the progress
        /// value, the message and the format check state. It does nothing once the tree view is
        /// disposed or is being disposed.
        /// </summary>
        public void UpdateViewSync()
        {
            if (m_cells == null || m_parent == null || m_parent.IsDisposed || m_parent.Disposing)
                return;

            ComboBox cbType = (ComboBox)m_cells[TargetEditorCtrlKeys.ColKey_Type].HostedControl;
            SetComboBoxTypeValue(cbType, this.newType.GetLunType());

            // Runs only when the stored and chosen types are the same instance and the LUN is
            // READY. It also needs newType to be a LunTypeEditItem.
            if (this.oldType == this.newType && this.state == LunState.READY)
            {
                LunTypeEditItem newTypeEdit = this.newType as LunTypeEditItem;
                if (newTypeEdit != null)
                {
                    if (newTypeEdit.EvaluateNewState(this.newType, this.allowTransient))
                        SetComboBoxTypeValue(cbType, new LunTypeEditItem(this.newType).GetLunType());
                }
            }

            Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode grandParent = m_cells[TargetEditorCtrlKeys.ColKey_LUN].Parent as Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode;

            if (!m_parent.IsDisposed)
            {
                string text = this.ToString();
                GetCellInfo(TargetEditorCtrlKeys.ColKey_LUN).Text = text;
                GetCellInfo(TargetEditorCtrlKeys.ColKey_Size).Text = this.size;
            }

            // The progress value is written only in FORMATTING, where SetIcon has placed a
            // ProgressBar in the state cell.
            bool showProgress = false;
            if (!m_parent.IsDisposed)
            {
                if (this.state == LunState.FORMATTING)
                {
                    showProgress = true;
                    if (m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl != null)
                    {
                        ProgressBar pb = (ProgressBar)m_cells[TargetEditorCtrlKeys.ColKey_State].HostedControl;
                        // A value above the bar's Maximum is skipped, and the bar is only written
                        // when the value differs. SetProgress already limits the value to 100.
                        if (pb != null && this.progress <= pb.Maximum)
                        {
                            if (this.progress != pb.Value)
                            {
                                pb.Value = this.progress;
                            }
                        }
                    }
                }

                GetCellInfo(TargetEditorCtrlKeys.ColKey_State).Text = this.message;
            }

            // The check box shows a requested or a forced format. The cell's check state and the
            // hosted CheckBox are updated together, and only when they differ from the model.
            bool change = this.format || this.forceFormat;
            if (!m_parent.IsDisposed)
            {                
                if (change != m_cells[TargetEditorCtrlKeys.ColKey_Check].Checked)
                {
                    m_cells[TargetEditorCtrlKeys.ColKey_Check].Checked = change;
                    SetCheckBoxFormat(change);
                }
            }
        }
        #endregion

        #region Controls

        /// <summary>
        /// Builds one tree-list row with a format check box, a type combo box and empty LUN, Size
        /// and State cells. The cells go into m_cells in column order. It subscribes the parent's
        /// handler only if nothing is subscribed yet, so calling it again does not add the handler
        /// twice.
        /// </summary>
        public void AddToTable(TargetEditorCtrl parentControl, Britetec.VidosLite.ConfigManager.DBControls.DBTreeListView treeListView, bool vrmVersionBe300, bool vrmVersionBe350)
        {
            m_parent = treeListView;
            this.m_cells.Clear();
            this.m_vrmVersionBe350 = vrmVersionBe350;
            
            if (guiControlValueChanged == null)
            {
                guiControlValueChanged += new GuiControlValueChangedDelegate(parentControl.OnGuiControlValueChanged);
            }

            // The node's Tag points back to this LunItem, so code that holds only the node can
            // reach the model.
            m_node = new Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode("");
            m_node.Tag = this;

            DevComponents.AdvTree.Cell cell = m_node.GetCellInfo(0).Cell;
            CheckBox cbFormat = new CheckBox();
            cbFormat.BackColor = System.Drawing.Color.Transparent;
            cbFormat.CheckedChanged += new EventHandler(this.cbFormat_CheckedChanged);
            cell.HostedControl = cbFormat;
            m_cells.Add(TargetEditorCtrlKeys.ColKey_Check, cell);


            ComboBox cbType = new ComboBox();
            cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbType.FlatStyle = FlatStyle.Flat;
            cbType.SelectedIndexChanged += new EventHandler(this.cbType_SelectedIndexChanged);
            cbType.DrawMode = DrawMode.OwnerDrawFixed;
            cbType.DrawItem += new DrawItemEventHandler(this.cbType_DrawItem);
            cell = m_node.AddCell(cbType);
            m_cells.Add(TargetEditorCtrlKeys.ColKey_Type, cell);

            // Reads oldType, so the list of offered types is fixed by the stored type at the time
            // the row is built.
            LunType origType = this.OldType;

            for (int i = 0; i < LunType.LunTypes.Length; i++)
            {
                LunTypeEditItem cItem = new LunTypeEditItem(LunType.LunTypes[i]);
                // Backup is left out only when all of these hold: EvaluateNewState returned true,
                // vrmVersionBe300 is set, the stored type is not Backup, and this entry is Backup.
                // Example: a stored Standard type with vrmVersionBe300 set and allowTransient
                // false gives true from EvaluateNewState, so Backup is not offered.
                if (!cItem.EvaluateNewState(origType, this.AllowTransient) ||
                    !vrmVersionBe300 ||
                    (origType.GetLunType() == LunType.Type.Backup || LunType.LunTypes[i].GetLunType() != LunType.Type.Backup))
                {
                    // Transient is never put in the list, whatever the result of the condition
                    // above.
                    if (LunType.LunTypes[i].GetLunType() != LunType.Type.Transient)
                        cbType.Items.Add(new Britetec.Controls.ComboBoxItem(cItem.ToString(), LunType.LunTypes[i]));
                }
            }

            cell = m_node.AddCell("");
            m_cells.Add(TargetEditorCtrlKeys.ColKey_LUN, cell);

            cell = m_node.AddCell("");
            m_cells.Add(TargetEditorCtrlKeys.ColKey_Size, cell);

            cell = m_node.AddCell("");
            m_cells.Add(TargetEditorCtrlKeys.ColKey_State, cell);

            // Pushes the new cells to the tree control before the node is attached to the view.
            m_node.UpdateAdvTreeCells();
            treeListView.Nodes.Add(m_node);
        }

        /// <summary>
        /// Owner-draw handler for the type combo box. It needs DrawMode.OwnerDrawFixed, which
        /// AddToTable sets. Entries whose tag is not a LunType are not drawn.
        /// </summary>
        private void cbType_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs eventArgs)
        {
            System.Drawing.Graphics graphics = eventArgs.Graphics;
            if (eventArgs.Index == -1)
                return;

            ComboBox cb = sender as ComboBox;
            if (cb == null)
                return;

            if (eventArgs.Index >= cb.Items.Count)
                return;

            Britetec.Controls.ComboBoxItem cbItem = cb.Items[eventArgs.Index] as Britetec.Controls.ComboBoxItem;
            if (cbItem == null)
                return;

            LunType itemTag = cbItem.Tag as LunType;
            if (itemTag == null)
                return;

            // With m_vrmVersionBe350, the Backup entry is drawn in grey text on the window
            // background with no selection highlight or focus rectangle.
            // cbType_SelectedIndexChanged also rejects choosing it.
            if (m_vrmVersionBe350 && itemTag.GetLunType() == LunType.Type.Backup)
            {
                graphics.FillRectangle(System.Drawing.SystemBrushes.Window, eventArgs.Bounds);
                graphics.DrawString(cbItem.Text, cb.Font, System.Drawing.SystemBrushes.GrayText, eventArgs.Bounds);

            }
            else
            {
                eventArgs.DrawBackground();
                graphics.DrawString(cbItem.Text, cb.Font, System.Drawing.SystemBrushes.ControlText, eventArgs.Bounds);
                eventArgs.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Detaches the item from the tree view. Once m_parent is null, the refresh and SetIcon
        /// methods do nothing. It also removes the parent's handler from the event.
        /// </summary>
        public void RemoveFromTree(TargetEditorCtrl parentControl)
        {
            m_parent = null;
            this.m_cells.Clear();

            if (guiControlValueChanged != null)
            {
                // Removing a new delegate works because delegates are compared by target and
                // method. Setting the field to null then drops any other handlers as well.
                guiControlValueChanged -= new GuiControlValueChangedDelegate(parentControl.OnGuiControlValueChanged);
                guiControlValueChanged = null;
            }
        }

        /// <summary>
        /// Handles user clicks on the format box. Clicks are ignored while the state is UNKNOWN or
        /// while SetCheckBoxFormat is setting the box.
        /// </summary>
        private void cbFormat_CheckedChanged(Object sender, EventArgs e)
        {
            if (m_checkBoxFormatEventsLocked)
                return;

            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;

            if (this.State == LunState.UNKNOWN)
                return;

            // A forced format wins over the check box, so unchecking does not clear it while
            // ForceFormat is true.
            if (!this.ForceFormat)
                this.Format = cb.Checked;

            UpdateEditState();
            if (guiControlValueChanged != null)
            {
                guiControlValueChanged(this);
            }
        }

        /// <summary>
        /// Records the type the user picked. Format is forced when the stored type cannot change to
        /// the new type without one, for example Standard to Backup, and the parent is then
        /// notified.
        /// </summary>
        private void cbType_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (m_comboBoxTypeEventsLocked)
                return;

            ComboBox cbType = sender as ComboBox;
            if (cbType == null)
                return;

            Britetec.Controls.ComboBoxItem selectedItem = cbType.Items[cbType.SelectedIndex] as Britetec.Controls.ComboBoxItem;
            if (selectedItem == null)
                return;

            LunType selType = selectedItem.Tag as LunType;
            if (selType == null)
                return;

            // Picking the greyed Backup entry is undone by moving the selection to the first entry
            // that has a LunType tag. That new selection runs this handler again with the
            // replacement entry, and no notification is raised for the Backup pick.
            if (m_vrmVersionBe350 && selType.GetLunType() == LunType.Type.Backup)
            {
                int min = 0;
                if (oldType != null)
                {
                    for (int i = 0; i < cbType.Items.Count; i++)
                    {
                        ComboBoxItem it = cbType.Items[i] as ComboBoxItem;
                        if (it != null)
                        {
                            LunType cItemNewType = it.Tag as LunType;
                            if (cItemNewType != null)
                            {
                                min = i;
                                break;
                            }
                        }
                    }
                }
                cbType.SelectedIndex = min;
            }
            else
            {
                if (selType != null && this.oldType != null)
                {
                    this.ForceFormat = !this.oldType.IsSupported(selType.GetLunType());
                    this.NewType = selType;
                    UpdateEditState();
                }
                if (guiControlValueChanged != null)
                {
                    guiControlValueChanged(this);
                }
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// The setter runs OnStateChanged only when the value really changes, so setting the same
        /// state again does not refresh the GUI.
        /// </summary>
        public LunState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    OnStateChanged();
                }
            }
        }

        public bool RetryConfFormatFsSpan
        {
            get { return m_repeatConfFormatFsSpan; }
            set { m_repeatConfFormatFsSpan = value; }
        }

        public LunType OldType
        {
            get { return oldType; }
        }

        public LunType NewType
        {
            set { newType = value; }
        }

        /// <summary>
        /// True when Update received a message together with the LOCKED state.
        /// </summary>
        public bool Locked
        {
            get { return this.lockMessage != null; }
        }
        public string ID
        {
            get { return this.lunId; }
        }

        /// <summary>
        /// Unlike the constructor, this has no fallback. An id that matches no type sets both
        /// oldType and newType to null.
        /// </summary>
        public void InitType(string type)
        {
            oldType = newType = LunType.FromString(type);
            UpdateView();
        }

        public bool Format
        {
            get { return format; }
            set
            {
                format = value;
            }
        }

        public bool ForceFormat
        {
            get { return forceFormat; }
            set
            {
                forceFormat = value;
            }
        }

        public bool AllowTransient
        {
            get
            {
                return allowTransient;
            }
        }

        /// <summary>
        /// Refreshes the view only when the text changes.
        /// </summary>
        public string Size
        {
            set
            {
                if (size != value)
                {
                    size = value;
                    UpdateView();
                }
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
        }

        public string FileSystem
        {
            set
            {
                if (filesystem != value)
                {
                    filesystem = value;
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// A LUN that is formatting never counts as changed, so its row is not highlighted and the
        /// state message is rebuilt while it formats.
        /// </summary>
        public bool HasChanged()
        {
            return changed && state != LunState.FORMATTING;
        }
        public bool IsBusy()
        {
            return state == LunState.FORMATTING || state == LunState.QUEUED;
        }
        /// <summary>
        /// UNKNOWN counts as locked here but not in IsBusy. Edits made in these states do not mark
        /// the item as changed and do not produce a format task.
        /// </summary>
        private bool IsLocked()
        {
            return state == LunState.FORMATTING || state == LunState.QUEUED || state == LunState.UNKNOWN;
        }

        /// <summary>
        /// Builds the task for the current edit, or returns null when the type instance is the same
        /// and no format will run.
        /// </summary>
        public LunConfigTask GetTask()
        {
            LunConfigTask task = new LunConfigTask();
            task.ip = ip;
            task.iscisId = iscisId;
            task.lunId = lunId;
            task.newTypeId = newType.ToTypeIdString();
            // Example: a requested format while the state is QUEUED gives format false. With the
            // same type selected, the method then returns null.
            task.format = (format || forceFormat) && !IsLocked();
            task.view = this;
            if (oldType == newType && !task.format)
                return null;    // task not needed
            return task;
        }

        /// <summary>
        /// Sets the message before the state, so an ERROR state change adds the "Error:" prefix to
        /// this text.
        /// </summary>
        public void SetError(LunState state, string info)
        {
            this.message = info;
            this.State = state;
        }

        /// <summary>
        /// A negative value leaves the stored progress as it was, and values above 100 are limited
        /// to 100. The view is refreshed in every case.
        /// </summary>
        public void SetProgress(int progress)
        {
            if (progress >= 0)
            {
                this.progress = Math.Min(progress, 100);
            }
            UpdateView();
        }

        /// <summary>
        /// Sets the stored type from the device report and clears the pending flag and the
        /// progress. newType is left as it is, so UpdateEditState marks the item as changed again
        /// if the chosen type differs. UpdateEditState refreshes the view even when the state has
        /// not changed.
        /// </summary>
        public void Init(LunState state, LunType.Type type)
        {
            changed = false;
            progress = 0;
            oldType = LunType.LunTypeByTypeKey(type);
            State = state;
            UpdateEditState();
        }

        /// <summary>
        /// Accepts the finished operation: the chosen type becomes the stored type, the format
        /// flags are cleared and the state becomes READY.
        /// </summary>
        public void Done()
        {
            changed = false;
            progress = 0;
            oldType = newType;
            format = forceFormat = false;
            State = LunState.READY;
        }

        #endregion

        /// <summary>
        /// Works out whether an edit is pending and builds the "Task:" text. Example: a type change
        /// together with a format gives "Task: change type, format". A type change alone gives
        /// "Task: change type " with a trailing space.
        /// </summary>
        public void UpdateEditState()
        {
            if (!IsLocked())
            {
                // Compares by enum value here, while GetTask compares the instances. Both agree
                // because every type instance comes from LunTypes.
                bool typeChanged = !(this.oldType.GetLunType() == this.newType.GetLunType());
                bool formatChanged = (forceFormat || format);
                if (typeChanged || formatChanged)
                {
                    changed = true;
                    // In the ERROR state the error text is kept, although the pending flag is
                    // still set.
                    if (this.state != LunState.ERROR)
                    {
                        this.message = tr("Task:") + " ";
                        if (typeChanged)
                        {
                            this.message += tr("change type");
                            if (formatChanged)
                                this.message += ", ";
                            else
                                this.message += " ";
                        }
                        if (formatChanged)
                            this.message += tr("format");
                    }
                }
                else
                    changed = false;
            }
            else
                changed = false;
            // Always refreshes, so the icon, the highlight and the message follow the new pending
            // flag.
            OnStateChanged();
        }

        #region MD5

        /// <summary>
        /// A single line of text combining the name, the chosen type, size, file system, state and
        /// message.
        /// </summary>
        public string GuiValue
        {
            get
            {
                return string.Format("{0} => type: {1}, size: {2}, file system: {3}, state {4}, message: {5}.", 
                    name, newType.ToString(), size, filesystem, state.ToString(), message);
            }
        }

        #endregion MD5

        private string tr(string text)
        {
            return Translator.Translate("TargetEditorCtrl", text);
        }

        /// <summary>
        /// Handles value changes from the dynamic controls bound by ConnectWithRow. The format
        /// check box sets Format. A type value that differs from the stored type's numeric id sets
        /// NewType. Either case then recomputes the edit state and refreshes the view.
        /// </summary>
        private void OnValueChanged(IDynControl idc)
        {
            if (idc.Info.ID == (m_row[TargetEditorCtrlKeys.ColKey_Check] as IDynControl).Info.ID)
            {
                if (this.format != ((WebDynCheckBox)idc).DControl.Checked)
                {
                    Format = ((WebDynCheckBox)idc).DControl.Checked;
                    UpdateEditState();
                }
            }
            if (idc.Info.ID == (m_row[TargetEditorCtrlKeys.ColKey_Type] as IDynControl).Info.ID)
            {
                if ((m_row[TargetEditorCtrlKeys.ColKey_Type] as WebDynComboBox).ValueString != this.OldType.ToTypeIdString())
                {
                    // The combo box value is the numeric id string, so it is parsed back to the
                    // enum and mapped to the shared instance.
                    NewType = LunType.LunTypeByTypeKey((LunType.Type)Int32.Parse((m_row[TargetEditorCtrlKeys.ColKey_Type] as WebDynComboBox).ValueString));
                    UpdateEditState();
                }
            }

            UpdateViewSync();
        }

        /// <summary>
        /// The row must hold at least five entries in this order: format check box, type combo box,
        /// LUN, size and state. The first two must implement IDynControl, because their
        /// valueChanged events are subscribed.
        /// </summary>
        public void ConnectWithRow(List<object> row)
        {
            m_row = new Dictionary<string, object>();
            int ix = 0;
            m_row.Add(TargetEditorCtrlKeys.ColKey_Check, row[ix++]);
            m_row.Add(TargetEditorCtrlKeys.ColKey_Type, row[ix++]);
            m_row.Add(TargetEditorCtrlKeys.ColKey_LUN, row[ix++]);
            m_row.Add(TargetEditorCtrlKeys.ColKey_Size, row[ix++]);
            m_row.Add(TargetEditorCtrlKeys.ColKey_State, row[ix++]);
            (m_row[TargetEditorCtrlKeys.ColKey_Check] as IDynControl).valueChanged += OnValueChanged;
            (m_row[TargetEditorCtrlKeys.ColKey_Type] as IDynControl).valueChanged += OnValueChanged;
        }

        /// <summary>
        /// Returns the ip\iscisId\lunId name built in the constructor, which is the text of the LUN
        /// cell.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Column keys shared by m_cells and m_row. The fields are static and writable, so changing one
    /// at run time changes how the keys are looked up.
    /// </summary>
    public class TargetEditorCtrlKeys
    {
        public static string ColKey_Check = "Format";
        public static string ColKey_Type = "Type";
        public static string ColKey_LUN = "LUN";
        public static string ColKey_Size = "Size";
        public static string ColKey_State = "State";
    }
}
