/*
 * A Windows Forms dialog that lists the stored protocol values of one IDevice on up to three tabs:
 * the RCP+ and BiCom values of an RcppDevice, and the ONVIF operation responses of the device's
 * OnvifDeviceClass. The constructor builds one context menu shared by all three lists, removes the
 * tabs the device has no class for, and fills the lists through LoadValues; the Refresh and Hex
 * toolbar buttons clear and refill them through UpdateValues. Each RCP+ and BiCom row carries a
 * DeviceValue in its Tag, and each ONVIF row carries its service-operation string, so the show,
 * hex, value-view, save and copy actions read the selected row's Tag rather than its text.
 * Right-click handlers set which shared menu items are visible for the clicked list, and the menu
 * click handlers choose their action from the Name of the selected tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using System.Drawing;
using System.IO;

using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.DBControls;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// DeviceValueViewer, Dialog showing device's values
    /// </summary>
    public class DeviceValueViewer : Form
    {
        /// <summary>
        /// Device whose values are listed; read by every loader and by the ONVIF lookups. Assigning
        /// it through the Device property does not reload the lists; only UpdateValues does.
        /// </summary>
        private IDevice m_device;

        // Context menu
        ContextMenuStrip m_menuListView;
        /// <summary>
        /// Items of the single context menu that all three list views share. Each MouseDown handler
        /// sets their Visible flags before showing the menu, so a flag keeps its last value until a
        /// handler sets it again.
        /// </summary>
        ToolStripMenuItem m_menuShow;
        ToolStripMenuItem m_menuShowHex;
        ToolStripMenuItem m_menuShowValueView;
        ToolStripMenuItem m_menuShowValueViewCustom;
        ToolStripMenuItem m_menuSave;
        ToolStripMenuItem m_menuCopy;
        ToolStripMenuItem m_menuCopyFolder;
        ToolStripMenuItem m_menuCopyTagCode;
        ToolStripMenuItem m_menuCopyName;
        ToolStripMenuItem m_menuCopyValue;
        ToolStripMenuItem m_menuBlock;

        /// <summary>
        /// Holds the RCP+, BiCom and ONVIF pages. The menu click handlers compare SelectedTab.Name
        /// with the designer names "m_tabPageRcpPlus", "m_tabPageBiCom" and "m_tabPageOnvif".
        /// </summary>
        private FlatTabControl.FlatTabControl m_tabControl;
        private TabPage m_tabPageRcpPlus;
        private ColumnHeader m_columnHeaderRcpPlusTagCode;
        private ColumnHeader m_columnHeaderRcpPlusType;
        private ColumnHeader m_columnHeaderRcpPlusNumDescr;
        private ColumnHeader m_columnHeaderRcpPlusValue;
        private TabPage m_tabPageBiCom;
        private ColumnHeader m_columnHeaderBiComOpCode;
        private ColumnHeader m_columnHeaderBiComType;
        private ColumnHeader m_columnHeaderBiComValue;
        /// <summary>
        /// Column order in the designer must match the order in which the loaders add subitems,
        /// since each subitem lands in the next column.
        /// </summary>
        private ListView m_listViewRcpPlus;
        private ListView m_listViewBiCom;
        private ColumnHeader m_columnHeaderRcpPlusName;
        private ToolStrip m_toolStrip;
        private ToolStripButton m_toolStripButtonRefresh;
        private ToolStripButton m_toolStripButtonHex;
        private TabPage m_tabPageOnvif;
        private ListView m_listViewOnvif;
        private ColumnHeader m_columnHeaderOnvifURL;
        private ColumnHeader m_columnHeaderOnvifLength;
        /// <summary>
        /// LoadBiComValues fills this column with an empty string for every row, which keeps the
        /// Value text in the fourth column.
        /// </summary>
        private ColumnHeader m_columnHeaderBiComIndex;

        /// <summary>
        /// Column last sorted in each list; -1 means none yet, so the first SortListView call for a
        /// list always takes the new-column branch and sorts ascending.
        /// </summary>
        int m_sortColumnRcpPlus = -1;
        int m_sortColumnBiCom = -1;

        /// <summary>
        /// Device
        /// </summary>
        public IDevice Device { get { return m_device; } set { m_device = value; } }

        /// <summary>
        /// Translate text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string tr(string text)
        {
            // Looks up the text under the "DeviceValueViewer" context; used for the hex input
            // dialog labels and the error box title.
            return Britetec.Translator.Translate("DeviceValueViewer", text);
        }

        /// <summary>
        /// True until the constructor finishes; UpdateValues returns while it is set, so no list is
        /// cleared or reloaded before the controls, menu and tabs are set up.
        /// </summary>
        bool m_init = true;

        /// <summary>
        /// If true value numbers are displayed 
        /// </summary>
        bool m_valueBaseDecimal = true;

        /// <summary>
        /// Initial directory for save
        /// </summary>
        string m_initialDirectorySave = "c:\\";

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public DeviceValueViewer(IDevice device)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            Icon = IconManager.GetIcon("watch_16x16_i");
            BackColor = ColorScheme.DialogBackgroundColor;

            IxdalinDialog.SetStartPosition(this);

            // Needed before the title line below and before LoadValues; a null device throws a
            // NullReferenceException when the title reads m_device.Name.
            m_device = device;

            // Column sorting is wired here rather than in the designer; each list has its own
            // sort-column field passed by reference.
            m_listViewRcpPlus.ColumnClick += new ColumnClickEventHandler(m_listViewRcpPlus_ColumnClick);
            m_listViewBiCom.ColumnClick += new ColumnClickEventHandler(m_listViewBiCom_ColumnClick);

            // Title example: a device named "Cam1" with OEM type "X" and URL ID "5" gives "Cam1
            // [X, 5]".
            Text = m_device.Name + " [" + m_device.TypeStringOEM + ", " + m_device.URL.ID + "]";

            // Context menu

            m_menuListView = new ContextMenuStrip();

            // Menu items are added in this order: Show, Show Hex, Show Value, Show Custom Value,
            // Save, Copy, then the Copy submenu.
            m_menuShow = new ToolStripMenuItem();
            m_menuShow.Text = "Show...";
            m_menuShow.Click += new EventHandler(m_menuShow_Click);
            m_menuListView.Items.Add(m_menuShow);

            m_menuShowHex = new ToolStripMenuItem();
            m_menuShowHex.Text = "Show Hex...";
            m_menuShowHex.Click += new EventHandler(m_menuShowHex_Click);
            m_menuListView.Items.Add(m_menuShowHex);

            m_menuShowValueView = new ToolStripMenuItem();
            m_menuShowValueView.Text = "Show Value...";
            m_menuShowValueView.Click += new EventHandler(m_menuShowValueView_Click);
            m_menuListView.Items.Add(m_menuShowValueView);

            m_menuShowValueViewCustom = new ToolStripMenuItem();
            m_menuShowValueViewCustom.Text = "Show Custom Value...";
            m_menuShowValueViewCustom.Click += new EventHandler(m_menuShowValueViewCustom_Click);
            m_menuListView.Items.Add(m_menuShowValueViewCustom);

            m_menuSave = new ToolStripMenuItem();
            m_menuSave.Text = "Save...";
            m_menuSave.Image = IconManager.GetImageFromIxdalinFont("\xE232");
            m_menuSave.Click += new EventHandler(m_menuSave_Click);
            m_menuListView.Items.Add(m_menuSave);

            m_menuCopy = new ToolStripMenuItem();
            m_menuCopy.Text = "Copy";
            m_menuCopy.Image = IconManager.GetImageFromIxdalinFont("\xE10C");
            m_menuCopy.Click += new EventHandler(m_menuCopy_Click);
            m_menuListView.Items.Add(m_menuCopy);

            // Other Menus
            m_menuCopyFolder = new ToolStripMenuItem();
            // This second "Copy" entry has no Click handler; it only opens a dropdown with three
            // copy actions for RCP+ rows. It is shown on the RCP+ tab, while the plain Copy item
            // is shown only on the ONVIF tab.
            m_menuCopyFolder.Text = "Copy";
            m_menuListView.Items.Add(m_menuCopyFolder);

            m_menuCopyTagCode = new ToolStripMenuItem();
            m_menuCopyTagCode.Text = "Copy tag code";
            m_menuCopyTagCode.Click += new EventHandler(m_menuCopyTagCode_Click);
            m_menuCopyFolder.DropDownItems.Add(m_menuCopyTagCode);

            m_menuCopyName = new ToolStripMenuItem();
            m_menuCopyName.Text = "Copy name";
            m_menuCopyName.Click += new EventHandler(m_menuCopyName_Click);
            m_menuCopyFolder.DropDownItems.Add(m_menuCopyName);

            m_menuCopyValue = new ToolStripMenuItem();
            m_menuCopyValue.Text = "Copy value";
            m_menuCopyValue.Click += new EventHandler(m_menuCopyValue_Click);
            m_menuCopyFolder.DropDownItems.Add(m_menuCopyValue);

            // Removing a page only hides it from the tab control; its list view stays, and the
            // loaders still run and make their own checks.
            if (device.RcppDeviceClass == null)
            {
                m_tabControl.TabPages.Remove(m_tabPageRcpPlus);
                m_tabControl.TabPages.Remove(m_tabPageBiCom);
            }

            if (device.OnvifDeviceClass == null)
            {
                m_tabControl.TabPages.Remove(m_tabPageOnvif);
            }

            // Cleared before the first load, so Refresh and Hex clicks can reload later; the first
            // load calls LoadValues directly because the lists are still empty.
            m_init = false;

            LoadValues();
        }

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Standard Dispose pattern: managed components are released only on an explicit
            // Dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null) components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceValueViewer));
            this.m_listViewRcpPlus = new System.Windows.Forms.ListView();
            this.m_columnHeaderRcpPlusTagCode = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderRcpPlusName = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderRcpPlusType = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderRcpPlusNumDescr = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderRcpPlusValue = new System.Windows.Forms.ColumnHeader();
            this.m_tabControl = new FlatTabControl.FlatTabControl();
            this.m_tabPageRcpPlus = new System.Windows.Forms.TabPage();
            this.m_tabPageBiCom = new System.Windows.Forms.TabPage();
            this.m_listViewBiCom = new System.Windows.Forms.ListView();
            this.m_columnHeaderBiComOpCode = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderBiComType = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderBiComIndex = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderBiComValue = new System.Windows.Forms.ColumnHeader();
            this.m_tabPageOnvif = new System.Windows.Forms.TabPage();
            this.m_listViewOnvif = new System.Windows.Forms.ListView();
            this.m_columnHeaderOnvifURL = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeaderOnvifLength = new System.Windows.Forms.ColumnHeader();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonHex = new System.Windows.Forms.ToolStripButton();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageRcpPlus.SuspendLayout();
            this.m_tabPageBiCom.SuspendLayout();
            this.m_tabPageOnvif.SuspendLayout();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_listViewRcpPlus
            // 
            this.m_listViewRcpPlus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderRcpPlusTagCode,
            this.m_columnHeaderRcpPlusName,
            this.m_columnHeaderRcpPlusType,
            this.m_columnHeaderRcpPlusNumDescr,
            this.m_columnHeaderRcpPlusValue});
            this.m_listViewRcpPlus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewRcpPlus.FullRowSelect = true;
            this.m_listViewRcpPlus.HideSelection = false;
            this.m_listViewRcpPlus.Location = new System.Drawing.Point(0, 0);
            this.m_listViewRcpPlus.MultiSelect = false;
            this.m_listViewRcpPlus.Name = "m_listViewRcpPlus";
            this.m_listViewRcpPlus.Size = new System.Drawing.Size(1390, 558);
            this.m_listViewRcpPlus.TabIndex = 0;
            this.m_listViewRcpPlus.UseCompatibleStateImageBehavior = false;
            this.m_listViewRcpPlus.View = System.Windows.Forms.View.Details;
            this.m_listViewRcpPlus.DoubleClick += new System.EventHandler(this.m_listViewRcpPlus_DoubleClick);
            this.m_listViewRcpPlus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listViewRcpPlus_MouseDown);
            // 
            // m_columnHeaderRcpPlusTagCode
            // 
            this.m_columnHeaderRcpPlusTagCode.Text = "Tag code";
            this.m_columnHeaderRcpPlusTagCode.Width = 100;
            // 
            // m_columnHeaderRcpPlusName
            // 
            this.m_columnHeaderRcpPlusName.Text = "Name";
            this.m_columnHeaderRcpPlusName.Width = 480;
            // 
            // m_columnHeaderRcpPlusType
            // 
            this.m_columnHeaderRcpPlusType.Text = "Type";
            this.m_columnHeaderRcpPlusType.Width = 100;
            // 
            // m_columnHeaderRcpPlusNumDescr
            // 
            this.m_columnHeaderRcpPlusNumDescr.Text = "Num. Descr.";
            this.m_columnHeaderRcpPlusNumDescr.Width = 110;
            // 
            // m_columnHeaderRcpPlusValue
            // 
            this.m_columnHeaderRcpPlusValue.Text = "Value";
            this.m_columnHeaderRcpPlusValue.Width = 400;
            // 
            // m_tabControl
            // 
            this.m_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tabControl.Border = false;
            this.m_tabControl.Controls.Add(this.m_tabPageRcpPlus);
            this.m_tabControl.Controls.Add(this.m_tabPageBiCom);
            this.m_tabControl.Controls.Add(this.m_tabPageOnvif);
            this.m_tabControl.Cursor = System.Windows.Forms.Cursors.Default;
            this.m_tabControl.Editable = true;
            this.m_tabControl.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.m_tabControl.ItemSize = new System.Drawing.Size(79, 50);
            this.m_tabControl.Location = new System.Drawing.Point(6, 41);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.Padding = new System.Drawing.Point(18, 0);
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(1390, 616);
            this.m_tabControl.TabIndex = 3;
            this.m_tabControl.TabNamesEditable = true;
            this.m_tabControl.TabsAppendable = false;
            this.m_tabControl.TabsRemovable = false;
            // 
            // m_tabPageRcpPlus
            // 
            this.m_tabPageRcpPlus.Controls.Add(this.m_listViewRcpPlus);
            this.m_tabPageRcpPlus.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageRcpPlus.Name = "m_tabPageRcpPlus";
            this.m_tabPageRcpPlus.Size = new System.Drawing.Size(1256, 558);
            this.m_tabPageRcpPlus.TabIndex = 0;
            this.m_tabPageRcpPlus.Text = "RcpPlus";
            this.m_tabPageRcpPlus.UseVisualStyleBackColor = true;
            // 
            // m_tabPageBiCom
            // 
            this.m_tabPageBiCom.Controls.Add(this.m_listViewBiCom);
            this.m_tabPageBiCom.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageBiCom.Name = "m_tabPageBiCom";
            this.m_tabPageBiCom.Size = new System.Drawing.Size(1390, 558);
            this.m_tabPageBiCom.TabIndex = 1;
            this.m_tabPageBiCom.Text = "BiCom";
            this.m_tabPageBiCom.UseVisualStyleBackColor = true;
            // 
            // m_listViewBiCom
            // 
            this.m_listViewBiCom.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderBiComOpCode,
            this.m_columnHeaderBiComType,
            this.m_columnHeaderBiComIndex,
            this.m_columnHeaderBiComValue});
            this.m_listViewBiCom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewBiCom.FullRowSelect = true;
            this.m_listViewBiCom.HideSelection = false;
            this.m_listViewBiCom.Location = new System.Drawing.Point(0, 0);
            this.m_listViewBiCom.MultiSelect = false;
            this.m_listViewBiCom.Name = "m_listViewBiCom";
            this.m_listViewBiCom.Size = new System.Drawing.Size(1390, 558);
            this.m_listViewBiCom.TabIndex = 0;
            this.m_listViewBiCom.UseCompatibleStateImageBehavior = false;
            this.m_listViewBiCom.View = System.Windows.Forms.View.Details;
            this.m_listViewBiCom.DoubleClick += new System.EventHandler(this.m_listViewBiCom_DoubleClick);
            this.m_listViewBiCom.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listViewBiCom_MouseDown);
            // 
            // m_columnHeaderBiComOpCode
            // 
            this.m_columnHeaderBiComOpCode.Text = "Op code";
            this.m_columnHeaderBiComOpCode.Width = 90;
            // 
            // m_columnHeaderBiComType
            // 
            this.m_columnHeaderBiComType.Text = "Type";
            this.m_columnHeaderBiComType.Width = 75;
            // 
            // m_columnHeaderBiComIndex
            // 
            this.m_columnHeaderBiComIndex.Text = "Index";
            // 
            // m_columnHeaderBiComValue
            // 
            this.m_columnHeaderBiComValue.Text = "Value";
            this.m_columnHeaderBiComValue.Width = 440;
            // 
            // m_tabPageOnvif
            // 
            this.m_tabPageOnvif.Controls.Add(this.m_listViewOnvif);
            this.m_tabPageOnvif.Location = new System.Drawing.Point(4, 54);
            this.m_tabPageOnvif.Name = "m_tabPageOnvif";
            this.m_tabPageOnvif.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabPageOnvif.Size = new System.Drawing.Size(1390, 558);
            this.m_tabPageOnvif.TabIndex = 3;
            this.m_tabPageOnvif.Text = "ONVIF";
            this.m_tabPageOnvif.UseVisualStyleBackColor = true;
            // 
            // m_listViewOnvif
            // 
            this.m_listViewOnvif.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnHeaderOnvifURL,
            this.m_columnHeaderOnvifLength});
            this.m_listViewOnvif.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listViewOnvif.FullRowSelect = true;
            this.m_listViewOnvif.HideSelection = false;
            this.m_listViewOnvif.Location = new System.Drawing.Point(3, 3);
            this.m_listViewOnvif.MultiSelect = false;
            this.m_listViewOnvif.Name = "m_listViewOnvif";
            this.m_listViewOnvif.Size = new System.Drawing.Size(1390, 552);
            this.m_listViewOnvif.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_listViewOnvif.TabIndex = 0;
            this.m_listViewOnvif.UseCompatibleStateImageBehavior = false;
            this.m_listViewOnvif.View = System.Windows.Forms.View.Details;
            this.m_listViewOnvif.DoubleClick += new System.EventHandler(this.m_listViewOnvif_DoubleClick);
            this.m_listViewOnvif.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listViewOnvif_MouseDown);
            // 
            // m_columnHeaderOnvifURL
            // 
            this.m_columnHeaderOnvifURL.Text = "URL";
            this.m_columnHeaderOnvifURL.Width = 715;
            // 
            // m_columnHeaderOnvifLength
            // 
            this.m_columnHeaderOnvifLength.Text = "Length";
            this.m_columnHeaderOnvifLength.Width = 100;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonRefresh,
            this.m_toolStripButtonHex});
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(1390, 33);
            this.m_toolStrip.TabIndex = 5;
            this.m_toolStrip.Text = "toolStrip1";
            // 
            // m_toolStripButtonRefresh
            // 
            this.m_toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonRefresh.Image")));
            this.m_toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonRefresh.Name = "m_toolStripButtonRefresh";
            this.m_toolStripButtonRefresh.Size = new System.Drawing.Size(34, 28);
            this.m_toolStripButtonRefresh.Text = "Refresch";
            this.m_toolStripButtonRefresh.Click += new System.EventHandler(this.m_toolStripButtonRefresh_Click);
            // 
            // m_toolStripButtonHex
            // 
            this.m_toolStripButtonHex.CheckOnClick = true;
            this.m_toolStripButtonHex.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonHex.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonHex.Image")));
            this.m_toolStripButtonHex.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonHex.Name = "m_toolStripButtonHex";
            this.m_toolStripButtonHex.Size = new System.Drawing.Size(34, 28);
            this.m_toolStripButtonHex.Text = "Hex";
            this.m_toolStripButtonHex.Click += new System.EventHandler(this.m_toolStripButtonHex_Click);
            // 
            // DeviceValueViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1400, 660);
            this.Controls.Add(this.m_toolStrip);
            this.Controls.Add(this.m_tabControl);
            this.Name = "DeviceValueViewer";
            this.Text = "Device values";
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageRcpPlus.ResumeLayout(false);
            this.m_tabPageBiCom.ResumeLayout(false);
            this.m_tabPageOnvif.ResumeLayout(false);
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Load values
        /// </summary>
        private void LoadValues()
        {
            // Each loader returns early on its own when the device lacks its data, so a missing
            // source leaves only its own list empty and does not stop the others.
            LoadRcpPlusValues();
            LoadBiComValues();
            LoadOnvifValues();
        }

        /// <summary>
        /// Load RCP+ values
        /// </summary>
        private void LoadRcpPlusValues()
        {
            // RCP+ and BiCom values come only from an RcppDevice; for any other device both lists
            // stay empty.
            if (!(m_device is RcppDevice rcppDevice))
                return;

            // Only the entry's value is used, not its key. The cast throws InvalidCastException if
            // a value is not an RcpPlusValue; null values are skipped.
            foreach (DictionaryEntry kvp in rcppDevice.RcpPlusValues)
            {
                var rcpPlusValue = (RcpPlusValue)kvp.Value;
                if (rcpPlusValue == null)
                    continue;
                // Starts at -1 and is increased before the null check, so it always equals the
                // position in Values. For Values = [null, a, b] two rows appear, with descriptors
                // 1 and 2; null entries get no row but still use up an index.
                int numDescr = -1;
                foreach (var v in rcpPlusValue.Values)
                {
                    numDescr++;
                    if (v != null)
                    {
                        // The first column shows the tag code with at least four hex digits: 255
                        // gives "0x00FF".
                        ListViewItem item = new ListViewItem(String.Format("0x{0:X4}", rcpPlusValue.TagCode));
                        // The row's Tag keeps the protocol, the whole value and the descriptor
                        // index, so later actions read exactly this entry of Values.
                        var dv = new DeviceValue(DeviceValue.ProtocolEnum.RcpPlus, rcpPlusValue, (ushort)numDescr);
                        item.Tag = dv;
                        // Subitems follow the column order Name, Type, Num. Descr., Value; the
                        // name is the translated op code.
                        item.SubItems.Add(RcppOpCodeTranslator.GetFromInt((int)rcpPlusValue.opCode));
                        item.SubItems.Add(rcpPlusValue.DataType.ToString());
                        item.SubItems.Add(numDescr.ToString());
                        // The text depends on m_valueBaseDecimal at load time, so toggling Hex
                        // takes effect only through a reload.
                        item.SubItems.Add(GetValue(v));

                        m_listViewRcpPlus.Items.Add(item);
                    }
                }
            }

            // Sorts by the Name column. Because the last column is remembered, a reload either
            // resets the sort to this column in ascending order (when the user last sorted another
            // column) or reverses the direction (when this column was already sorted).
            SortListView(m_listViewRcpPlus, 1, ref m_sortColumnRcpPlus);
        }

        /// <summary>
        /// Load BiCom values
        /// </summary>
        private void LoadBiComValues()
        {
            if (!(m_device is RcppDevice rcppDevice))
                return;

            // One row per BiCom value, without a descriptor index; the same null skip and cast
            // rule apply as for RCP+.
            foreach (DictionaryEntry kvp in rcppDevice.BiComValues)
            {
                var biComValue = (BiComValue)kvp.Value;
                if (biComValue == null)
                    continue;

                ListViewItem item = new ListViewItem(biComValue.OpCodeString);
                // Built without a descriptor index, unlike the RCP+ rows.
                var dv = new DeviceValue(DeviceValue.ProtocolEnum.BiCom, biComValue);
                item.Tag = dv;
                item.SubItems.Add(biComValue.GetDataType().ToString());
                item.SubItems.Add(string.Empty);
                item.SubItems.Add(GetValue(biComValue.GetTypedValue()));

                m_listViewBiCom.Items.Add(item);
            }

            // Sorts by the op code column under the same remembered-column rule as the RCP+ list.
            SortListView(m_listViewBiCom, 0, ref m_sortColumnBiCom);
        }

        /// <summary>
        /// Load ONVIF operation
        /// </summary>
        private void LoadOnvifValues()
        {
            // ONVIF data comes from OnvifDeviceClass, not from the RcppDevice check, so any
            // IDevice with that class fills this list.
            if (m_device == null || m_device.OnvifDeviceClass == null)
                return;

            var onvifOperations = m_device.OnvifDeviceClass.GetCopyOfOnvifOperationList();
            if (onvifOperations.Count == 0)
                return;

            foreach (var pair in onvifOperations)
            {
                // Only the display text gets the "onvif:/" prefix; Tag holds the bare
                // service-operation string, which GetSelectedOnvifValue uses as the lookup key and
                // ShowOnvifValue uses as the title. The list's Sorting is set to Ascending in the
                // designer with no comparer, so rows stay ordered by this text as they are added.
                ListViewItem item = new ListViewItem("onvif:/" + pair.Value.ServiceOperationString);
                item.Tag = pair.Value.ServiceOperationString;
                // The Length column shows the character count of the response's OuterXml, or
                // "NULL" when there is no response.
                if (pair.Value.XmlDocResponse == null)
                    item.SubItems.Add("NULL");
                else
                    item.SubItems.Add(pair.Value.XmlDocResponse.OuterXml.Length.ToString());
                m_listViewOnvif.Items.Add(item);
            }
        }
        
        /// <summary>
        /// Create list view item
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private ListViewItem CreateListViewItem(string val)
        {
            // A single-column row holding only val.
            ListViewItem item = new ListViewItem(val);

            return item;
        }

        /// <summary>
        /// Create list view item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private ListViewItem CreateListViewItem(string name, string val)
        {
            // A two-column row: name in the first column and val as its only subitem.
            ListViewItem item = new ListViewItem(name);
            item.SubItems.Add(val);
            return item;
        }

        /// <summary>
        /// Create list view item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <param name="bgColor"></param>
        /// <returns></returns>
        private ListViewItem CreateListViewItem(string name, string val, Color bgColor)
        {
            ListViewItem item = new ListViewItem(name);
            // Same as the two-column overload, with the background colour applied to the row.
            item.BackColor = bgColor;
            item.SubItems.Add(val);
            return item;
        }

        /// <summary>
        /// Create tree view item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private DBTreeListViewNode CreateTreeListViewNode(string name, string val)
        {
            // A tree node with name as its label and val as one cell, the same shape
            // CreateTreeNodes builds for each item that has a value.
            DBTreeListViewNode item = new DBTreeListViewNode(name);
            item.AddCell(val);
            return item;
        }

        /// <summary>
        /// Update all values
        /// </summary>
        private void UpdateValues()
        {
            if (m_init)
                return;

            // All three lists are cleared first because the loaders only append; without this step
            // a refresh would duplicate every row.
            m_listViewRcpPlus.Items.Clear();
            m_listViewBiCom.Items.Clear();
            m_listViewOnvif.Items.Clear();
            LoadValues();
        }

        /// <summary>
        /// Get selected list view item
        /// </summary>
        /// <param name="protocol"></param>
        private ListViewItem GetSelectedItem(DeviceValue.ProtocolEnum protocol)
        {
            // Only RCP+ and BiCom map to a list; any other protocol returns null. The ONVIF
            // selection is read directly by ShowOnvifValue and GetSelectedOnvifValue.
            ListView listView = null;
            switch (protocol)
            {
                case DeviceValue.ProtocolEnum.RcpPlus:
                    listView = m_listViewRcpPlus;
                    break;
                case DeviceValue.ProtocolEnum.BiCom:
                    listView = m_listViewBiCom;
                    break;
                default:
                    return null;
            }

            // MultiSelect is off, so the count is 0 or 1; with no selection the result is null.
            if (listView.SelectedItems.Count != 1)
                return null;

            return listView.SelectedItems[0];
        }

        /// <summary>
        /// Get selected device value
        /// </summary>
        /// <param name="protocol"></param>
        /// <returns></returns>
        private DeviceValue GetSelectedDeviceValue(DeviceValue.ProtocolEnum protocol)
        {
            ListViewItem item = GetSelectedItem(protocol);
            if (item == null)
                return null;

            // The loaders put a DeviceValue in every RCP+ and BiCom row's Tag.
            return (DeviceValue)item.Tag;
        }

        /// <summary>
        /// Show RCP+ value
        /// </summary>
        private void ShowRcpPlusValue()
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            if (deviceValue.Protocol == DeviceValue.ProtocolEnum.RcpPlus)
            {
                // The viewer depends on the data type: POctet opens a hex viewer on the
                // descriptor's bytes, and PString and PUnicode open a text viewer with the XML
                // format option. Other types do nothing, so double-clicking such a row has no
                // effect.
                switch (deviceValue.RcppValue.DataType)
                {
                    case RcppDataType.POctet:
                        byte[] data = deviceValue.RcppValue.GetByteArray(deviceValue.NumDescr);
                        // A missing or empty byte array opens no viewer.
                        if (data == null || data.Length == 0)
                            return;

                        HexViewer hexViewer = new HexViewer();

                        // Title example: tag code 0x0123, descriptor 0 and 16 bytes give "Tag
                        // code=0x0123, name=" followed by the translated op code, ", num.
                        // descr.=0, data length=16".
                        hexViewer.Text = string.Format("Tag code=0x{0:X4}", deviceValue.RcppValue.TagCode);
                        hexViewer.Text += ", name=" + RcppOpCodeTranslator.GetFromInt((int)deviceValue.RcppValue.opCode);
                        hexViewer.Text += ", num. descr.=" + deviceValue.NumDescr.ToString();
                        hexViewer.Text += ", data length=" + data.Length.ToString();

                        hexViewer.Data = data;

                        hexViewer.ShowDialog();
                        // Forms shown with ShowDialog are not disposed when they close, so each
                        // viewer is disposed here once it returns.
                        hexViewer.Dispose();
                        break;
                    case RcppDataType.PString:
                    case RcppDataType.PUnicode:
                        TextViewer textViewer = new TextViewer(deviceValue.RcppValue.GetString(deviceValue.NumDescr), 4, false, false);

                        textViewer.Text = string.Format("Tag code=0x{0:X4}", deviceValue.RcppValue.TagCode);
                        textViewer.Text += ", name=" + RcppOpCodeTranslator.GetFromInt((int)deviceValue.RcppValue.opCode);
                        textViewer.Text += ", num. descr.=" + deviceValue.NumDescr.ToString();
                        // For strings the length is a character count, not a byte count.
                        textViewer.Text += ", data length=" + deviceValue.RcppValue.GetString(deviceValue.NumDescr).Length.ToString();
                        textViewer.FormatXMLVisible = true;

                        textViewer.ShowDialog();
                        textViewer.Dispose();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Show RCP+ value view
        /// </summary>
        private void ShowRcpPlusValueView()
        {
            // Decodes the raw bytes of the selected descriptor into tree items by the row's tag
            // code; the menu item is shown only when RcppValueView.SupportTagCode accepts that
            // code.
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            if (deviceValue.Protocol != DeviceValue.ProtocolEnum.RcpPlus)
                return;

            // Bytes are read with GetByteArray whatever the data type; a missing or empty result
            // shows nothing.
            byte[] data = deviceValue.RcppValue.GetByteArray(deviceValue.NumDescr);
            if (data == null || data.Length == 0)
                return;

            List<ValueViewItem> values = RcppValueView.Get(deviceValue.RcppValue.TagCode, data);

            TreeViewDialog(values, deviceValue, data.Length);
        }

        /// <summary>
        /// Show RCP+ value view with custom hex string
        /// </summary>
        private void ShowRcpPlusValueViewCustom()
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            if (deviceValue.Protocol != DeviceValue.ProtocolEnum.RcpPlus)
                return;

            // Same decoding as ShowRcpPlusValueView, but on bytes the user types; the selected
            // row's tag code decides how they are read.
            string valueString = "";

            StringInputDialog dlg = new StringInputDialog("", tr("HEX value:"), tr("Value"), null);
            dlg.MultiLine = true;
            // The text is kept only on OK; Cancel leaves the string empty, and the check below
            // returns.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                valueString = dlg.Value;
            }
            // The input dialog is disposed whether or not it was confirmed.
            dlg.Dispose();

            if (string.IsNullOrEmpty(valueString))
                return;

            // The typed ASCII hex is parsed to bytes; an empty or null result ends without a
            // message.
            byte[] data = Ut.ParseAsciiHexToByteArr(valueString, 0, 0);
            if (data == null || data.Length == 0)
                return;

            List<ValueViewItem> values = RcppValueView.Get(deviceValue.RcppValue.TagCode, data);

            TreeViewDialog(values, deviceValue, data.Length);
        }

        /// <summary>
        /// Shows decoded items in a modal tree dialog whose title follows the viewer pattern, with
        /// "length=" set to the number of bytes the caller decoded; a null list opens nothing.
        /// </summary>
        private void TreeViewDialog(List<ValueViewItem> values, DeviceValue dv, int length)
        {
            if (values == null)
                return;

            var dlg = new TreeViewDialog(true);

            dlg.Text = string.Format("Tag code=0x{0:X4}", dv.RcppValue.TagCode);
            dlg.Text += ", name=" + RcppOpCodeTranslator.GetFromInt((int)dv.RcppValue.opCode);
            dlg.Text += ", num. descr.=" + dv.NumDescr.ToString();
            dlg.Text += ", length=" + length.ToString();

            // A null parent makes the first level of items top-level nodes.
            CreateTreeNodes(values, dlg, null);

            dlg.ShowDialog();
        }

        /// <summary>
        /// Create tree nodes
        /// </summary>
        /// <param name="values"></param>
        /// <param name="treeViewDialog"></param>
        /// <param name="parent"></param>
        private void CreateTreeNodes(List<ValueViewItem> values, TreeViewDialog treeViewDialog, DBTreeListViewNode parent)
        {
            // Depth first: each node gets its cell and its whole subtree before it is added under
            // its parent. An item whose Value is null gets a label but no cell, and the Expand
            // flag is applied before the node is added.
            foreach (var item in values)
            {
                var node = new DBTreeListViewNode(item.Name);
                if (item.Value != null)
                    node.AddCell(item.Value.ToString());
                if (item.Nodes != null)
                    CreateTreeNodes(item.Nodes, treeViewDialog, node);
                if (item.Expand)
                    node.Expand();
                treeViewDialog.TreeListView.AddNode(parent, node, true);
            }
        }
        
        /// <summary>
        /// Show RCP+ value
        /// </summary>
        private void ShowRcpPlusValueHex()
        {
            // Opens the hex viewer for RCP+ rows and turns string values into bytes, so string
            // types can be inspected as hex too.
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            byte[] data = null;

            if (deviceValue.Protocol == DeviceValue.ProtocolEnum.RcpPlus)
            {
                switch (deviceValue.RcppValue.DataType)
                {
                    case RcppDataType.POctet:
                        data = deviceValue.RcppValue.GetByteArray(deviceValue.NumDescr);
                        break;
                    case RcppDataType.PString:
                        // PString is converted with ConvertArray.FromString and PUnicode with
                        // ConvertArray.ToUnicodeArr; other types leave data null.
                        data = Utility.ConvertArray.FromString(deviceValue.RcppValue.GetString(deviceValue.NumDescr), false);
                        break;
                    case RcppDataType.PUnicode:
                        data = Utility.ConvertArray.ToUnicodeArr(deviceValue.RcppValue.GetString(deviceValue.NumDescr));
                        break;
                    default:
                        break;
                }
            }

            // Only null stops here, so an empty array still opens a viewer titled with "data
            // length=0"; ShowRcpPlusValue returns on empty instead.
            if (data == null)
                return;

            HexViewer hexViewer = new HexViewer();

            hexViewer.Text = string.Format("Tag code=0x{0:X4}", deviceValue.RcppValue.TagCode);
            hexViewer.Text += ", name=" + RcppOpCodeTranslator.GetFromInt((int)deviceValue.RcppValue.opCode);
            hexViewer.Text += ", num. descr.=" + deviceValue.NumDescr.ToString();
            hexViewer.Text += ", data length=" + data.Length.ToString();
            
            hexViewer.Data = data;

            hexViewer.ShowDialog();
            hexViewer.Dispose();
        }

        /// <summary>
        /// Show BiCom value
        /// </summary>
        private void ShowBiComValue()
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.BiCom);
            if (deviceValue == null)
                return;

            if (deviceValue.Protocol == DeviceValue.ProtocolEnum.BiCom)
            {
                // Shows GetValueString in a text viewer titled with the op code.
                TextViewer textViewer = new TextViewer(deviceValue.BiComValue.GetValueString(), 4, false, false);

                textViewer.Text = "Op code=" + deviceValue.BiComValue.OpCodeString;

                textViewer.ShowDialog();
                textViewer.Dispose();
            }
        }

        /// <summary>
        /// Show selected ONVIF response in XML editor dialog window
        /// </summary>
        private void ShowOnvifValue()
        {
            // Runs the same checks as GetSelectedOnvifValue, but needs the service-operation
            // string itself for the title. If the operation cannot be found or has no response,
            // the viewer opens with empty text.
            if (m_device == null || m_device.OnvifDeviceClass == null)
                return;

            if (m_listViewOnvif.SelectedItems.Count != 1)
                return;

            ListViewItem item = m_listViewOnvif.SelectedItems[0];
            if (item == null || item.Tag == null)
                return;

            string serviceOperation = item.Tag.ToString();
            if (serviceOperation.Length == 0)
                return;

            var textViewer = new TextViewer(GetSelectedOnvifValue(), 4, false, false);

            textViewer.Text = serviceOperation;

            textViewer.ShowDialog();
            textViewer.Dispose();
        }
        
        /// <summary>
        /// Show BiCom value hex
        /// </summary>
        private void ShowBiComValueHex()
        {
            // Reads the BiCom selection directly; the result matches GetSelectedItem for BiCom.
            if (m_listViewBiCom.SelectedItems.Count != 1)
                return;

            ListViewItem item = m_listViewBiCom.SelectedItems[0];
            if (item == null)
                return;

            DeviceValue deviceValue = (DeviceValue)item.Tag;
            if (deviceValue == null)
                return;

            if (deviceValue.Protocol == DeviceValue.ProtocolEnum.BiCom)
            {
                // A null byte array opens nothing; otherwise the title gives the op code and the
                // byte count.
                byte[] data = deviceValue.BiComValue.GetByteArr();
                if (data == null)
                    return;

                HexViewer hexViewer = new HexViewer();

                hexViewer.Text = "Op code=" + deviceValue.BiComValue.OpCodeString;
                hexViewer.Text += ", data length=" + data.Length.ToString();

                hexViewer.Data = data;

                hexViewer.ShowDialog();
                hexViewer.Dispose();
            }
        }

        /// <summary>
        /// Save RCP+ value
        /// </summary>
        private void SaveRcpPlusValue()
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null || deviceValue.Protocol != DeviceValue.ProtocolEnum.RcpPlus)
                return;

            // The file name comes from the op code and descriptor. Colons are replaced because
            // Windows file names cannot contain them, so a name such as "A:B" becomes "A_B"; the
            // extension is added by data type.
            string fileName = RcpPlusValue.GetCmd(deviceValue.RcppValue.opCode, deviceValue.NumDescr);
            fileName = fileName.Replace(':', '_');
            switch (deviceValue.RcppValue.DataType)
            {
                case RcppDataType.POctet:
                    // Yes writes the raw bytes to a .bin file, No writes ConvertArray.ToBinAscii
                    // of the same bytes to a .txt file, and Cancel or closing the box saves
                    // nothing.
                    DialogResult result = TopMostMessageBox.Show("To save value binary choose 'OK'\n"
                        + "to save value as Hex ASCII choose 'No'", "Save", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    switch (result)
                    {
                        case DialogResult.Yes:
                            Save(deviceValue.RcppValue.GetByteArray(deviceValue.NumDescr), fileName + ".bin");
                            break;
                        case DialogResult.No:
                            Save(Utility.ConvertArray.ToBinAscii(deviceValue.RcppValue.GetByteArray(deviceValue.NumDescr)), fileName + ".txt");
                            break;
                        default:
                            break;
                    }
                    break;
                case RcppDataType.PString:
                case RcppDataType.PUnicode:
                    // String types are saved as text with a .txt extension; other data types are
                    // not saved.
                    Save(deviceValue.RcppValue.GetString(deviceValue.NumDescr), fileName + ".txt");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Save BiCom value
        /// </summary>
        private void SaveBiComValue()
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.BiCom);
            if (deviceValue == null || deviceValue.Protocol != DeviceValue.ProtocolEnum.BiCom)
                return;

            // The file name comes from XmlCommandString, with the same colon replacement as for
            // RCP+.
            string fileName = deviceValue.BiComValue.XmlCommandString;
            fileName = fileName.Replace(':', '_');

            // StringValue is saved as text, OctetValue and NumberArray as bytes; any other type
            // writes nothing.
            switch (deviceValue.BiComValue.GetDataType())
            {
                case BiComDataType.StringValue:
                    Save(deviceValue.BiComValue.GetValueString(), fileName + ".txt");
                    break;
                case BiComDataType.OctetValue:
                case BiComDataType.NumberArray:
                    Save(deviceValue.BiComValue.GetByteArr(), fileName + ".bin");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Save object val
        /// </summary>
        /// <param name="val"></param>
        /// <param name="fileName"></param>
        private void Save(object val, string fileName)
        {
            // The output format follows the runtime type of val: a byte[] is written as raw bytes,
            // anything else as its ToString text. A null value returns before any dialog opens.
            if (val == null)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The dialog starts in the folder of the last save, or "c:\" at first.
            saveFileDialog.InitialDirectory = m_initialDirectorySave;
            saveFileDialog.Filter = "All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            // Lets the user type a name for a file that does not exist yet.
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.RestoreDirectory = true;

            saveFileDialog.FileName = fileName;

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // The folder is remembered before writing, so it is updated even if the write fails.
            m_initialDirectorySave = PathFileTools.GetPath(saveFileDialog.FileName, true, true);

            string filePath = saveFileDialog.FileName;
            if (filePath.Length == 0)
                return;

            try
            {
                // The existing file is deleted first because FileMode.CreateNew throws an
                // IOException when the file exists; SaveFileDialog asks before overwriting by
                // default.
                if (File.Exists(filePath))
                    File.Delete(filePath);

                if (val.GetType() == typeof(byte[]))
                {
                    byte[] data = (byte[])val;
                    if (data == null)
                        return;

                    FileStream fs = new FileStream(filePath, FileMode.CreateNew);
                    BinaryWriter bw = new BinaryWriter(fs);

                    // BinaryWriter.Write(byte[]) writes the bytes with no length prefix, so the
                    // file holds exactly the value's data.
                    bw.Write(data);

                    bw.Close();
                    fs.Close();
                }
                else
                {
                    // File.CreateText writes UTF-8 text.
                    StreamWriter writer = File.CreateText(filePath);
                    writer.Write(val.ToString());
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while deleting or writing is shown in a message box with a
                // translated title and is not rethrown.
                TopMostMessageBox.Show(ex.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Get value as string
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string GetValue(object val)
        {
            // Display formatting is left to StringTools.ToString; the Hex toggle's state goes in
            // as the second argument. Only list text uses this, not copying or saving.
            return StringTools.ToString(val, m_valueBaseDecimal, false);
        }

        /// <summary>
        /// Returns the formatted XML response of the selected ONVIF row, or "" at the first missing
        /// piece: no device class, no single selection, no Tag, an empty key, an unknown operation
        /// or no response. The row's Tag is the key passed to GetOnvifOperation.
        /// </summary>
        private string GetSelectedOnvifValue()
        {
            if (m_device == null || m_device.OnvifDeviceClass == null)
                return "";

            if (m_listViewOnvif.SelectedItems.Count != 1)
                return "";

            ListViewItem item = m_listViewOnvif.SelectedItems[0];
            if (item == null || item.Tag == null)
                return "";

            string serviceOperation = item.Tag.ToString();
            if (serviceOperation.Length == 0)
                return "";

            var onvifOperation = m_device.OnvifDeviceClass.GetOnvifOperation(serviceOperation);
            if (onvifOperation == null || onvifOperation.XmlDocResponse == null)
                return "";

            return OnvifTools.GetFormattedXmlString(onvifOperation.XmlDocResponse.OuterXml);
        }

        /// <summary>
        /// Sort list view
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="column"></param>
        /// <param name="sortColumnRcpPlus"></param>
        private void SortListView(ListView listView, int column, ref int sortColumnRcpPlus)
        {
            // The same column reverses the order, and a new column is remembered and starts
            // ascending. Example: clicking column 2 twice gives ascending, then descending;
            // clicking column 3 next gives ascending. The parameter is shared by both lists; each
            // caller passes its own field.
            if (sortColumnRcpPlus == column)
            {
                if (listView.Sorting == SortOrder.Ascending)
                    listView.Sorting = SortOrder.Descending;
                else
                    listView.Sorting = SortOrder.Ascending;
            }
            else
            {
                sortColumnRcpPlus = column;
                listView.Sorting = SortOrder.Ascending;
            }

            // A new comparer gets the column and the chosen order for every sort.
            listView.ListViewItemSorter = new ListViewItemComparer(column, listView.Sorting);
            listView.Sort();
        }

        private void m_toolStripButtonRefresh_Click(object sender, EventArgs e)
        {
            UpdateValues();
        }

        private void m_toolStripButtonHex_Click(object sender, EventArgs e)
        {
            // With CheckOnClick, Checked has already flipped when Click fires, so a checked button
            // means hex; the lists are then rebuilt so every value is formatted again.
            m_valueBaseDecimal = !m_toolStripButtonHex.Checked;
            UpdateValues();
        }

        private void m_listViewRcpPlus_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // A header click sorts by that column through the same toggle rule.
            SortListView(m_listViewRcpPlus, e.Column, ref m_sortColumnRcpPlus);
        }

        private void m_listViewBiCom_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            SortListView(m_listViewBiCom, e.Column, ref m_sortColumnBiCom);
        }

        private void m_listViewRcpPlus_DoubleClick(object sender, EventArgs e)
        {
            // A double-click runs the same action as Show, even for POctet rows, where the Show
            // menu item is hidden.
            ShowRcpPlusValue();
        }

        private void m_listViewBiCom_DoubleClick(object sender, EventArgs e)
        {
            ShowBiComValue();
        }

        private void m_listViewRcpPlus_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button acts. Visibility is set again on each click because the three
            // lists share one menu. Without exactly one selected RCP+ row the handler returns
            // after setting the flags, and no menu appears.
            if (e.Button == MouseButtons.Right)
            {
                m_menuShowHex.Visible = true;
                m_menuSave.Visible = true;
                m_menuCopy.Visible = false;
                m_menuCopyFolder.Visible = true;
                if (m_menuBlock != null)
                    m_menuBlock.Visible = true;

                DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
                if (deviceValue == null)
                    return;

                if (deviceValue.Protocol == DeviceValue.ProtocolEnum.RcpPlus)
                {
                    // Both value-view items appear only for tag codes RcppValueView supports.
                    m_menuShowValueView.Visible = m_menuShowValueViewCustom.Visible
                        = RcppValueView.SupportTagCode(deviceValue.RcppValue.TagCode);

                    // POctet hides Show but keeps hex, save and the value views; string types show
                    // Show as well; any other type hides Show, Show Hex and Save and keeps the
                    // value views and the copy submenu.
                    switch (deviceValue.RcppValue.DataType)
                    {
                        case RcppDataType.POctet:
                            m_menuShow.Visible = false;
                            m_menuListView.Show(m_listViewRcpPlus, new Point(e.X, e.Y));
                            break;
                        case RcppDataType.PString:
                        case RcppDataType.PUnicode:
                            m_menuShow.Visible = true;
                            m_menuListView.Show(m_listViewRcpPlus, new Point(e.X, e.Y));
                            break;
                        default:
                            m_menuShow.Visible = false;
                            m_menuShowHex.Visible = false;
                            m_menuSave.Visible = false;
                            m_menuListView.Show(m_listViewRcpPlus, new Point(e.X, e.Y));
                            break;
                    }
                }
            }
        }

        private void m_listViewBiCom_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Save starts hidden and is turned on below for some data types; the copy submenu
                // is hidden because its handlers read the RCP+ selection.
                m_menuShowHex.Visible = true;
                m_menuSave.Visible = false;
                m_menuCopy.Visible = false;
                m_menuCopyFolder.Visible = false;
                if (m_menuBlock != null)
                    m_menuBlock.Visible = true;

                bool showMenu = false;

                if (m_listViewBiCom.SelectedItems.Count != 1)
                    return;

                // Show/hide popup Menu
                ListViewItem item = m_listViewBiCom.SelectedItems[0];
                if (item == null)
                    return;

                DeviceValue deviceValue = (DeviceValue)item.Tag;
                if (deviceValue == null)
                    return;

                if (deviceValue.Protocol == DeviceValue.ProtocolEnum.BiCom)
                {
                    var dataType = deviceValue.BiComValue.GetDataType();
                    // Save is shown for these four BiCom data types; the menu opens for every
                    // BiCom row with exactly one selection.
                    if (dataType == BiComDataType.StringValue
                        || dataType == BiComDataType.OctetValue
                        || dataType == BiComDataType.NumberArray
                        || dataType == BiComDataType.StringArray)
                        m_menuSave.Visible = true;
                    showMenu = true;
                }

                if (showMenu)
                {
                    m_menuListView.Show(m_listViewBiCom, new Point(e.X, e.Y));
                }
            }
        }

        private void m_listViewOnvif_DoubleClick(object sender, EventArgs e)
        {
            ShowOnvifValue();
        }

        private void m_listViewOnvif_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (m_listViewOnvif.SelectedItems.Count != 1)
                    return;

                // The ONVIF list offers only Show and Copy, both working on the formatted XML
                // response.
                m_menuShow.Visible = true;
                m_menuShowHex.Visible = false;
                m_menuShowValueView.Visible = false;
                m_menuShowValueViewCustom.Visible = false;
                m_menuSave.Visible = false;
                m_menuCopy.Visible = true;
                m_menuCopyFolder.Visible = false;
                m_menuListView.Show(m_listViewOnvif, new Point(e.X, e.Y));
            }
        }

        private void m_menuShow_Click(object sender, EventArgs e)
        {
            // Dispatch compares the tab's Name with the designer names; a renamed page falls into
            // the default branch and does nothing.
            string name = m_tabControl.SelectedTab.Name;

            switch (name)
            {
                case "m_tabPageRcpPlus":
                    ShowRcpPlusValue();
                    break;
                case "m_tabPageBiCom":
                    ShowBiComValue();
                    break;
                case "m_tabPageOnvif":
                    ShowOnvifValue();
                    break;
                default:
                    break;
            }
        }

        private void m_menuShowHex_Click(object sender, EventArgs e)
        {
            string name = m_tabControl.SelectedTab.Name;

            // There is no ONVIF branch; the hex item is hidden on that tab.
            switch (name)
            {
                case "m_tabPageRcpPlus":
                    ShowRcpPlusValueHex();
                    break;
                case "m_tabPageBiCom":
                    ShowBiComValueHex();
                    break;
                default:
                    break;
            }
        }

        private void m_menuShowValueView_Click(object sender, EventArgs e)
        {
            string name = m_tabControl.SelectedTab.Name;

            // Value views exist only for RCP+ rows.
            if (name == "m_tabPageRcpPlus")
            {
                ShowRcpPlusValueView();
            }
        }

        private void m_menuShowValueViewCustom_Click(object sender, EventArgs e)
        {
            string name = m_tabControl.SelectedTab.Name;

            if (name == "m_tabPageRcpPlus")
            {
                ShowRcpPlusValueViewCustom();
            }
        }

        private void m_menuSave_Click(object sender, EventArgs e)
        {
            string name = m_tabControl.SelectedTab.Name;

            // ONVIF responses have no save action here.
            switch (name)
            {
                case "m_tabPageRcpPlus":
                    SaveRcpPlusValue();
                    break;
                case "m_tabPageBiCom":
                    SaveBiComValue();
                    break;
                default:
                    break;
            }
        }

        private void m_menuCopy_Click(object sender, EventArgs e)
        {
            string name = m_tabControl.SelectedTab.Name;

            switch (name)
            {
                case "m_tabPageOnvif":
                    string onvifValue = GetSelectedOnvifValue();
                    // Clipboard.SetText throws ArgumentNullException on null or empty text, so
                    // empty results are not copied.
                    if (!string.IsNullOrEmpty(onvifValue))
                        Clipboard.SetText(onvifValue);
                    break;
                default:
                    break;
            }
        }

        private void m_menuCopyTagCode_Click(object sender, EventArgs e)
        {
            // The copy submenu handlers always read the RCP+ selection; the submenu is shown only
            // from an RCP+ right-click.
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            // Copies the tag code in the same form as the first column, such as "0x00FF".
            Clipboard.SetText(string.Format("0x{0:X4}", deviceValue.RcppValue.TagCode));
        }

        private void m_menuCopyName_Click(object sender, EventArgs e)
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            Clipboard.SetText(RcppOpCodeTranslator.GetFromInt((int)deviceValue.RcppValue.opCode));
        }

        private void m_menuCopyValue_Click(object sender, EventArgs e)
        {
            DeviceValue deviceValue = GetSelectedDeviceValue(DeviceValue.ProtocolEnum.RcpPlus);
            if (deviceValue == null)
                return;

            // POctet is copied with StringTools.ToString using different arguments from the list
            // display; string types are copied as they are; other types use TryGetValue and copy
            // nothing when it returns false.
            switch (deviceValue.RcppValue.DataType)
            {
                case RcppDataType.POctet:
                    object val = deviceValue.RcppValue.GetValue(deviceValue.NumDescr);
                    if (val != null)
                        Clipboard.SetText(StringTools.ToString(val, false, true));
                    break;
                case RcppDataType.PString:
                case RcppDataType.PUnicode:
                    string str = deviceValue.RcppValue.GetString(deviceValue.NumDescr);
                    if (!string.IsNullOrEmpty(str))
                        Clipboard.SetText(str);
                    break;
                default:
                    object value;
                    if (deviceValue.RcppValue.TryGetValue(deviceValue.NumDescr, out value))
                        Clipboard.SetText(value.ToString());
                    break;
            }
        }
    }
}
