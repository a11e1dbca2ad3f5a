/*
 * Edits a user group's name, PTZ control priority and rights in a modal dialog. The constructor
 * fills a checked list with translated right names. Each name is tied to a Britetec.Privileges
 * flag through two dictionaries kept in step by AddItem, and the list content depends on the
 * control mode and the group ID. Callers set and read GroupName, Priority and Permissions;
 * Permissions converts between a uint bit mask and the list's check marks using those
 * dictionaries. The OK button stays disabled until the name is non-empty, and a nested
 * CheckedListBox subclass draws horizontal separator lines above chosen rows.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using Britetec.VidosLite.ConfigManager.Icons;
    using Britetec.VidosLite.ConfigManager.LayoutManagement;

    using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

    public class EditGroupDialog : Form
    {
        /// <summary>
        /// Looks up the translation of text under the EditGroupDialog context; every user-visible
        /// string set in the constructor goes through it.
        /// </summary>
        string tr(string text)
        {
            return Translator.Translate("EditGroupDialog", text);
        }

        public enum CtrlModeEnum
        {
            VidosServer,
            VRM,
        };

        /// <summary>
        /// Fixed at construction; in VRM mode the recording and backup rights are listed.
        /// </summary>
        CtrlModeEnum m_ctrlMode;

        public CtrlModeEnum CtrlMode
        {
            get { return m_ctrlMode; }
        }

        public string GroupName
        {
            get { return m_textBoxName.Text; }
            set { m_textBoxName.Text = value; }
        }

        public int Priority
        {
            // Reads the NumericUpDown value as int; the setter goes to NumericUpDown.Value, which
            // throws ArgumentOutOfRangeException outside Minimum..Maximum (the default 0 to 100,
            // as neither is set here).
            get { return (int)m_numericUpDownPriority.Value; }
            set { m_numericUpDownPriority.Value = value; }
        }

        /// <summary>
        /// Stored nowhere: the getter rebuilds a bit mask from the check marks and the setter
        /// checks items, so it only reflects privileges present in the list.
        /// </summary>
        public uint Permissions
        {
            get { return GetPermissions(); }
            set { SetPermissions(value); }
        }

        /// <summary>
        /// Two-way map between a list item's display text and its privilege flag; AddItem fills
        /// both together so each lookup direction stays in step.
        /// </summary>
        Dictionary<object, Britetec.Privileges> m_permNameValue = new Dictionary<object, Privileges>();
        Dictionary<Britetec.Privileges, object> m_permValueName = new Dictionary<Privileges, object>();

        /// <summary>
        /// groupID changes the list: ID 1 gets no Dual authorization entry, and ID 42 ends with an
        /// empty list and a disabled priority box.
        /// </summary>
        public EditGroupDialog(int groupID, CtrlModeEnum mode)
        {
            InitializeComponent();

            m_ctrlMode = mode;
            Text = tr("Group");
            m_labelName.Text = tr("Name");
            m_labelPriority.Text = tr("PTZ control priority");
            m_labelpermissions.Text = tr("Rights");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            // Buttons with a DialogResult close the modal dialog with that result; CancelButton
            // also maps Escape to Cancel.
            this.CancelButton = m_buttonCancel;
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonCancel.DialogResult = DialogResult.Cancel;

            IxdalinDialog.SetStartPosition(this);
            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

            // VRM
            m_permNameValue.Clear();

            if (m_ctrlMode == CtrlModeEnum.VRM)
            {
                AddItem(tr("View live video"), Britetec.Privileges.smViewLiveVideo);
                AddItem(tr("Take screenshots"), Britetec.Privileges.vidosMakeScreenshot);
                AddItem(tr("Playback recordings"), Britetec.Privileges.smPlaybackRecordings);
                AddItem(tr("Delete recordings"), Britetec.Privileges.smDeleteRecordings);
                AddItem(tr("Protect recordings"), Britetec.Privileges.smProtectRecordings);
                AddItem(tr("Unprotect recordings"), Britetec.Privileges.smUnprotectRecordings);
                AddItem(tr("Export recordings"), Britetec.Privileges.smExportRecordings);
                AddItem(tr("Start iSCSI backup"), Britetec.Privileges.smStartBackup);
                AddItem(tr("Delete iSCSI backup"), Britetec.Privileges.smDeleteBackup);
                // In VRM mode a group ID other than 1 gets ten items and ID 1 gets nine;
                // SetSeparator stores that index and OnDrawItem draws a line at the top of the row
                // with that index.
                if (groupID != 1) // not for admin
                {
                    AddItem(tr("Dual authorization"), Britetec.Privileges.vidosSecurityLogon);
                    m_checkedListBoxpermissions.SetSeparator(10);
                }
                else
                {
                    m_checkedListBoxpermissions.SetSeparator(9);
                }
            }

            // Applies in both modes. In VRM mode with an ID other than 1 the item was already
            // added above, so AddItem returns on the duplicate name; in VidosServer mode this is
            // the only item.
            if (groupID != 1) // not for admin
            {
                AddItem(tr("Dual authorization"), Britetec.Privileges.vidosSecurityLogon);
            }
            // Clearing the list and both maps makes the Permissions getter return 0 and its setter
            // check nothing, because every lookup fails ContainsKey.
            if (groupID == 42)
            {
                m_checkedListBoxpermissions.Items.Clear();
                m_permNameValue.Clear();
                m_permValueName.Clear();
                m_numericUpDownPriority.Enabled = false;
            }
        }

        /// <summary>
        /// Ignores a name already present, so repeated calls with the same text add nothing; the
        /// same privilege under a second name would make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void AddItem(string name, Britetec.Privileges previlege)
        {
            if (m_permNameValue.ContainsKey(name))
            {
                return;
            }

            m_permNameValue.Add(name, previlege);
            m_permValueName.Add(previlege, name);
            m_checkedListBoxpermissions.Items.Add(name);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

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

        #region Windows Form Designer generated code
        private System.Windows.Forms.Label m_labelName;
        private System.Windows.Forms.TextBox m_textBoxName;
        private System.Windows.Forms.Label m_labelPriority;
        private System.Windows.Forms.NumericUpDown m_numericUpDownPriority;
        private Button m_buttonCancel;
        private Button m_buttonOK;
        private CheckedSeparatorListBox m_checkedListBoxpermissions;
        private System.Windows.Forms.Label m_labelpermissions;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditGroupDialog));
            this.m_labelName = new System.Windows.Forms.Label();
            this.m_textBoxName = new System.Windows.Forms.TextBox();
            this.m_labelPriority = new System.Windows.Forms.Label();
            this.m_numericUpDownPriority = new System.Windows.Forms.NumericUpDown();
            this.m_buttonCancel = new Button();
            this.m_buttonOK = new Button();
            this.m_checkedListBoxpermissions = new CheckedSeparatorListBox();
            this.m_labelpermissions = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPriority)).BeginInit();
            this.SuspendLayout();
            //
            // m_labelName
            //
            this.m_labelName.AutoSize = true;
            this.m_labelName.Location = new System.Drawing.Point(8, 8);
            this.m_labelName.MaximumSize = new System.Drawing.Size(136, 0);
            this.m_labelName.Name = "m_labelName";
            this.m_labelName.Size = new System.Drawing.Size(35, 13);
            this.m_labelName.TabIndex = 0;
            this.m_labelName.Text = "Name";
            //
            // m_textBoxName
            //
            this.m_textBoxName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_textBoxName.Location = new System.Drawing.Point(183, 8);
            this.m_textBoxName.Name = "m_textBoxName";
            this.m_textBoxName.Size = new System.Drawing.Size(295, 20);
            this.m_textBoxName.TabIndex = 0;
            this.m_textBoxName.TextChanged += new System.EventHandler(this.m_textBoxName_TextChanged);
            //
            // m_labelPriority
            //
            this.m_labelPriority.AutoSize = true;
            this.m_labelPriority.Location = new System.Drawing.Point(8, 209);
            this.m_labelPriority.MaximumSize = new System.Drawing.Size(136, 0);
            this.m_labelPriority.Name = "m_labelPriority";
            this.m_labelPriority.Size = new System.Drawing.Size(96, 13);
            this.m_labelPriority.TabIndex = 2;
            this.m_labelPriority.Text = "PTZ control priority";
            //
            // m_numericUpDownPriority
            //
            this.m_numericUpDownPriority.Location = new System.Drawing.Point(183, 209);
            this.m_numericUpDownPriority.Name = "m_numericUpDownPriority";
            this.m_numericUpDownPriority.Size = new System.Drawing.Size(64, 20);
            this.m_numericUpDownPriority.TabIndex = 1;
            this.m_numericUpDownPriority.ValueChanged += new System.EventHandler(this.m_numericUpDownPriority_ValueChanged);
            //
            // m_buttonCancel
            //
            this.m_buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonCancel.Location = new System.Drawing.Point(408, 234);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            //
            // m_buttonOK
            //
            this.m_buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonOK.Enabled = false;
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonOK.Location = new System.Drawing.Point(328, 234);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 3;
            this.m_buttonOK.Text = "OK";
            //
            // m_checkedListBoxpermissions
            //
            this.m_checkedListBoxpermissions.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_checkedListBoxpermissions.AutoAdjustItemHeight = true;
            this.m_checkedListBoxpermissions.CheckOnClick = true;
            this.m_checkedListBoxpermissions.Location = new System.Drawing.Point(183, 34);
            this.m_checkedListBoxpermissions.Name = "m_checkedListBoxpermissions";
            this.m_checkedListBoxpermissions.SeparatorColor = System.Drawing.Color.Black;
            this.m_checkedListBoxpermissions.SeparatorMargin = 3;
            this.m_checkedListBoxpermissions.SeparatorStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.m_checkedListBoxpermissions.SeparatorWidth = 1;
            this.m_checkedListBoxpermissions.Size = new System.Drawing.Size(295, 169);
            this.m_checkedListBoxpermissions.TabIndex = 2;
            //
            // m_labelpermissions
            //
            this.m_labelpermissions.AutoSize = true;
            this.m_labelpermissions.Location = new System.Drawing.Point(8, 34);
            this.m_labelpermissions.MaximumSize = new System.Drawing.Size(136, 0);
            this.m_labelpermissions.Name = "m_labelpermissions";
            this.m_labelpermissions.Size = new System.Drawing.Size(37, 13);
            this.m_labelpermissions.TabIndex = 22;
            this.m_labelpermissions.Text = "Rights";
            //
            // EditGroupDialog
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(488, 266);
            this.Controls.Add(this.m_labelpermissions);
            this.Controls.Add(this.m_checkedListBoxpermissions);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_numericUpDownPriority);
            this.Controls.Add(this.m_labelPriority);
            this.Controls.Add(this.m_textBoxName);
            this.Controls.Add(this.m_labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditGroupDialog";
            this.Text = "Group";
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPriority)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// OK is disabled in the designer and is enabled only while the name is non-empty;
        /// GroupName's setter raises TextChanged when the text changes, so assigning a name also
        /// runs this.
        /// </summary>
        private void CheckOkButton()
        {
            if (m_textBoxName.Text.Length != 0)
            {
                m_buttonOK.Enabled = true;
            }
            else
            {
                m_buttonOK.Enabled = false;
            }
        }

        /// <summary>
        /// Checks the privilege's item only when every bit of its flag is set in permissions; e.g.
        /// a flag of 6 against a mask of 7 gives 7 &amp; 6 = 6, checked, while against 5 it gives
        /// 4, not checked. It never unchecks, and privileges without an item are skipped.
        /// </summary>
        private void SetPermission(uint permissions, Britetec.Privileges perm)
        {
            if (m_permValueName.ContainsKey(perm))
            {
                if ((permissions & (uint)perm) == (uint)perm)
                {
                    m_checkedListBoxpermissions.SetItemChecked(m_checkedListBoxpermissions.Items.IndexOf(m_permValueName[perm]), true);
                }
            }
        }

        /// <summary>
        /// Lists more privileges than any mode adds; those without an item are skipped by
        /// SetPermission's ContainsKey test.
        /// </summary>
        private void SetPermissions(uint permissions)
        {
            SetPermission(permissions, Britetec.Privileges.smViewLiveVideo);
            SetPermission(permissions, Britetec.Privileges.vidosMakeScreenshot);
            SetPermission(permissions, Britetec.Privileges.smPlaybackRecordings);
            SetPermission(permissions, Britetec.Privileges.smDeleteRecordings);
            SetPermission(permissions, Britetec.Privileges.smProtectRecordings);
            SetPermission(permissions, Britetec.Privileges.smUnprotectRecordings);
            SetPermission(permissions, Britetec.Privileges.smExportRecordings);
            SetPermission(permissions, Britetec.Privileges.smStartBackup);
            SetPermission(permissions, Britetec.Privileges.smDeleteBackup);
            SetPermission(permissions, Britetec.Privileges.vidosSecurityLogon);
            SetPermission(permissions, Britetec.Privileges.vidosUseVIDOSpermissions);
            SetPermission(permissions, Britetec.Privileges.vidosCloseApplication);
            SetPermission(permissions, Britetec.Privileges.vidosCloseFullScreen);
            SetPermission(permissions, Britetec.Privileges.vidosConfiguration);
            SetPermission(permissions, Britetec.Privileges.vidosModifyPreset);
            SetPermission(permissions, Britetec.Privileges.vidosRecordingMenu);
            SetPermission(permissions, Britetec.Privileges.vidosConnectMenu);
            SetPermission(permissions, Britetec.Privileges.vidosSecurityLogon);
        }

        /// <summary>
        /// ORs the flag into permissions when the privilege's item is checked; unchecked or
        /// unlisted privileges leave the value unchanged.
        /// </summary>
        private void GetPermission(ref uint permissions, Britetec.Privileges perm)
        {
            if (m_permValueName.ContainsKey(perm))
            {
                if (m_checkedListBoxpermissions.GetItemCheckState(m_checkedListBoxpermissions.Items.IndexOf(m_permValueName[perm])) == CheckState.Checked)
                {
                    permissions = permissions | (uint)perm;
                }
            }
        }

        /// <summary>
        /// Starts from 0, so bits given to the Permissions setter for privileges not in the list
        /// are not returned; e.g. with only the Dual authorization item checked the result is just
        /// that flag.
        /// </summary>
        private uint GetPermissions()
        {
            uint permissions = 0;
            GetPermission(ref permissions, Britetec.Privileges.smViewLiveVideo);
            GetPermission(ref permissions, Britetec.Privileges.vidosMakeScreenshot);
            GetPermission(ref permissions, Britetec.Privileges.smPlaybackRecordings);
            GetPermission(ref permissions, Britetec.Privileges.smDeleteRecordings);
            GetPermission(ref permissions, Britetec.Privileges.smProtectRecordings);
            GetPermission(ref permissions, Britetec.Privileges.smUnprotectRecordings);
            GetPermission(ref permissions, Britetec.Privileges.smExportRecordings);
            GetPermission(ref permissions, Britetec.Privileges.smStartBackup);
            GetPermission(ref permissions, Britetec.Privileges.smDeleteBackup);
            GetPermission(ref permissions, Britetec.Privileges.vidosSecurityLogon);
            GetPermission(ref permissions, Britetec.Privileges.vidosUseVIDOSpermissions);
            GetPermission(ref permissions, Britetec.Privileges.vidosCloseApplication);
            GetPermission(ref permissions, Britetec.Privileges.vidosCloseFullScreen);
            GetPermission(ref permissions, Britetec.Privileges.vidosConfiguration);
            GetPermission(ref permissions, Britetec.Privileges.vidosModifyPreset);
            GetPermission(ref permissions, Britetec.Privileges.vidosRecordingMenu);
            GetPermission(ref permissions, Britetec.Privileges.vidosConnectMenu);
            GetPermission(ref permissions, Britetec.Privileges.vidosSecurityLogon);
            return permissions;
        }

        private void m_textBoxName_TextChanged(object sender, System.EventArgs e)
        {
            CheckOkButton();
        }

        /// <summary>
        /// The enabled state depends only on the name, so a priority change leaves it as it was.
        /// </summary>
        private void m_numericUpDownPriority_ValueChanged(object sender, System.EventArgs e)
        {
            CheckOkButton();
        }
        /// <summary>
        /// CheckedListBox that draws a line above selected rows. _separators holds two kinds of
        /// entries: a string marks every row whose text equals it, and an int marks a row index,
        /// where a negative value counts from the end (-1 is the last row).
        /// </summary>
        public class CheckedSeparatorListBox : CheckedListBox
        {
            private ArrayList _separators;
            private System.Drawing.Drawing2D.DashStyle _separatorStyle;
            private Color _separatorColor;
            private int _separatorWidth;
            private int _separatorMargin;
            private bool _autoAdjustItemHeight;

            public CheckedSeparatorListBox() : base()
            {
                DrawMode = DrawMode.OwnerDrawVariable;
                this._separatorStyle = DashStyle.Solid;
                this._separators = new ArrayList();
                this._separatorStyle = DashStyle.Solid;
                this._separatorColor = Color.Black;
                this._separatorMargin = 1;
                this._separatorWidth = 1;
                this._autoAdjustItemHeight = false;
            }

            public void AddString(string s)
            {
                Items.Add(s);
            }

            public void AddStringWithSeparator(string s)
            {
                Items.Add(s);
                this._separators.Add(s);
            }

            /// <summary>
            /// Stores an int, read by OnDrawItem as a row index; AddStringWithSeparator stores the
            /// string instead.
            /// </summary>
            public void SetSeparator(int pos)
            {
                _separators.Add(pos);
            }

            /// <summary>
            /// The Description and Category attributes show this in the designer's property grid
            /// under Separator.
            /// </summary>
            [System.ComponentModel.Description("Gets or sets the Separator Style")]
            [System.ComponentModel.Category("Separator")]
            public DashStyle SeparatorStyle
            {
                get
                {
                    return this._separatorStyle;
                }
                set
                {
                    this._separatorStyle = value;
                }
            }

            [System.ComponentModel.Description("Gets or sets the Separator Color")]
            [System.ComponentModel.Category("Separator")]
            public Color SeparatorColor
            {
                get
                {
                    return this._separatorColor;
                }
                set
                {
                    this._separatorColor = value;
                }
            }

            [System.ComponentModel.Description("Gets or sets the Separator Width")]
            [System.ComponentModel.Category("Separator")]
            public int SeparatorWidth
            {
                get
                {
                    return this._separatorWidth;
                }
                set
                {
                    this._separatorWidth = value;
                }
            }

            [System.ComponentModel.Description("Gets or sets the Separator Margin")]
            [System.ComponentModel.Category("Separator")]
            public int SeparatorMargin
            {
                get
                {
                    return this._separatorMargin;
                }
                set
                {
                    this._separatorMargin = value;
                }
            }

            [System.ComponentModel.Description("Gets or sets Auto Adjust Item Height")]
            [System.ComponentModel.Category("Separator")]
            public bool AutoAdjustItemHeight
            {
                get
                {
                    return this._autoAdjustItemHeight;
                }
                set
                {
                    this._autoAdjustItemHeight = value;
                }
            }

            /// <summary>
            /// With AutoAdjustItemHeight each row grows by the separator width, e.g. from 13 to 14
            /// for a width of 1, so rows gain room for the line.
            /// </summary>
            protected override void OnMeasureItem(MeasureItemEventArgs e)
            {
                if (this._autoAdjustItemHeight)
                    e.ItemHeight += this._separatorWidth;

                base.OnMeasureItem(e);
            }

            /// <summary>
            /// The base draws the row first and the line is painted over it.
            /// </summary>
            protected override void OnDrawItem(DrawItemEventArgs e)
            {
                base.OnDrawItem(e);

                // Index -1 means there is no item to draw, so no separator lookup is made.
                if (-1 == e.Index)
                    return;

                bool bFound = false;

                // Stops at the first matching entry; a string entry compares the row's text
                // through a cast that throws for items that are not strings.
                for (int i = 0; !bFound && i < this._separators.Count; i++)
                {
                    object sep = this._separators[i];

                    if (sep is string)
                    {
                        if ((string)this.Items[e.Index] == sep as string)
                            bFound = true;
                    }
                    else
                    {
                        int val = (int)sep;

                        // A negative index counts from the end: with 10 items, -1 becomes 9.
                        if (val < 0)
                            val += this.Items.Count;

                        if (e.Index == val)
                            bFound = true;
                    }
                }

                Graphics g = e.Graphics;

                // The line sits at the row's top edge, moved down by width - 1: a 1-pixel pen
                // draws at Bounds.Y, a 3-pixel pen at Bounds.Y + 2.
                int top = e.Bounds.Location.Y + this._separatorWidth - 1;

                if (bFound)
                {
                    using (Pen p = new Pen(this._separatorColor, this._separatorWidth))
                    {
                        p.DashStyle = this._separatorStyle;
                        // SeparatorMargin insets both ends; e.g. margin 3 on a row 295 wide at X 0
                        // runs from 3 to 292.
                        g.DrawLine(p, e.Bounds.Location.X + this._separatorMargin, top, e.Bounds.Location.X + e.Bounds.Width - this._separatorMargin, top);
                        top++;
                    }
                }
            }
        }
    }
}
