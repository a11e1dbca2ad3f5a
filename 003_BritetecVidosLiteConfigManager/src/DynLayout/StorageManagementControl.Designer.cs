using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    partial class StorageManagementControl
    {
        #region Component Designer generated code
        
        private TabControl m_mediaTab;
        private TabPage m_tabIscsi;
        private TabPage m_tabLocalMedia;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnReadIscsi;
        private TextBox m_txtPasswd;
        private Label m_lblPassword;
        private Utility.IPBox m_txtIscsiIP;
        private Label m_lblIPAddress;
        private Label m_lblOverview;
        private TreeView m_treeIscsi;
        private TreeView m_treeLocal;
        private CustomListView m_lstManagedStorage;
        private ColumnHeader m_colTarget;
        private ColumnHeader m_colIdx;
        private ColumnHeader m_colLun;
        private ColumnHeader m_colRecType;
        private ColumnHeader m_colSize;
        private ColumnHeader m_colStatus;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnAdd;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_btnRemove;
        private RadioButton m_rbtnVRM;
        private GroupBox m_gbStorage;
        private RadioButton m_rbtnUser;
        private ContextMenuStrip m_contextMenu;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem m_ctxFormat;
        private ColumnHeader m_colRec1;
        private ColumnHeader m_colRec2;
        private RadioButton m_rbtnANR;
        private Label m_lblOverRec;
        private CheckBox m_chkOverRec2;
        private CheckBox m_chkOverRec1;
        private ToolStripMenuItem m_ctxMigrate;
        private GroupBox m_gbBrowser;
        private GroupBox m_gbMode;
        private TextBox m_txtPasswdLcl;
        private Label m_lblPwdLocal;
        private RadioButton m_rbtnDualVRM;

        private RcppTools.RecStatusControl m_recInfo;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StorageManagementControl));
            this.m_mediaTab = new FlatTabControl.FlatTabControl();
            this.m_tabIscsi = new System.Windows.Forms.TabPage();
            this.m_btnReadIscsi = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_txtPasswd = new System.Windows.Forms.TextBox();
            this.m_lblPassword = new System.Windows.Forms.Label();
            this.m_txtIscsiIP = new Britetec.VidosLite.ConfigManager.Utility.IPBox();
            this.m_lblIPAddress = new System.Windows.Forms.Label();
            this.m_treeIscsi = new System.Windows.Forms.TreeView();
            this.m_tabLocalMedia = new System.Windows.Forms.TabPage();
            this.m_txtPasswdLcl = new System.Windows.Forms.TextBox();
            this.m_lblPwdLocal = new System.Windows.Forms.Label();
            this.m_treeLocal = new System.Windows.Forms.TreeView();
            this.m_lblOverview = new System.Windows.Forms.Label();
            this.m_btnAdd = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_btnRemove = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_rbtnVRM = new System.Windows.Forms.RadioButton();
            this.m_gbStorage = new System.Windows.Forms.GroupBox();
            this.m_lblOverRec = new System.Windows.Forms.Label();
            this.m_chkOverRec2 = new System.Windows.Forms.CheckBox();
            this.m_chkOverRec1 = new System.Windows.Forms.CheckBox();
            this.m_lstManagedStorage = new Britetec.VidosLite.ConfigManager.Controls.CustomListView();
            this.m_colTarget = new System.Windows.Forms.ColumnHeader();
            this.m_colRecType = new System.Windows.Forms.ColumnHeader();
            this.m_colSize = new System.Windows.Forms.ColumnHeader();
            this.m_colStatus = new System.Windows.Forms.ColumnHeader();
            this.m_colRec1 = new System.Windows.Forms.ColumnHeader();
            this.m_colRec2 = new System.Windows.Forms.ColumnHeader();
            this.m_colIdx = new System.Windows.Forms.ColumnHeader();
            this.m_colLun = new System.Windows.Forms.ColumnHeader();
            this.m_rbtnUser = new System.Windows.Forms.RadioButton();
            this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_ctxFormat = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ctxMigrate = new System.Windows.Forms.ToolStripMenuItem();
            this.m_rbtnANR = new System.Windows.Forms.RadioButton();
            this.m_gbBrowser = new System.Windows.Forms.GroupBox();
            this.m_gbMode = new System.Windows.Forms.GroupBox();
            this.m_recInfo = new Britetec.VidosLite.ConfigManager.RcppTools.RecStatusControl();
            this.m_rbtnDualVRM = new System.Windows.Forms.RadioButton();
            this.m_mediaTab.SuspendLayout();
            this.m_tabIscsi.SuspendLayout();
            this.m_tabLocalMedia.SuspendLayout();
            this.m_gbStorage.SuspendLayout();
            this.m_contextMenu.SuspendLayout();
            this.m_gbBrowser.SuspendLayout();
            this.m_gbMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mediaTab
            // 
            this.m_mediaTab.Controls.Add(this.m_tabIscsi);
            this.m_mediaTab.Controls.Add(this.m_tabLocalMedia);
            this.m_mediaTab.Location = new System.Drawing.Point(13, 25);
            this.m_mediaTab.Name = "m_mediaTab";
            this.m_mediaTab.SelectedIndex = 0;
            this.m_mediaTab.Size = new System.Drawing.Size(580, 214);
            this.m_mediaTab.TabIndex = 2;
            // 
            // m_tabIscsi
            // 
            this.m_tabIscsi.Controls.Add(this.m_btnReadIscsi);
            this.m_tabIscsi.Controls.Add(this.m_txtPasswd);
            this.m_tabIscsi.Controls.Add(this.m_lblPassword);
            this.m_tabIscsi.Controls.Add(this.m_txtIscsiIP);
            this.m_tabIscsi.Controls.Add(this.m_lblIPAddress);
            this.m_tabIscsi.Controls.Add(this.m_treeIscsi);
            this.m_tabIscsi.Location = new System.Drawing.Point(4, 22);
            this.m_tabIscsi.Name = "m_tabIscsi";
            this.m_tabIscsi.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabIscsi.Size = new System.Drawing.Size(572, 188);
            this.m_tabIscsi.TabIndex = 0;
            this.m_tabIscsi.Text = "iSCSI Media";
            this.m_tabIscsi.UseVisualStyleBackColor = true;

            // 
            // m_btnReadIscsi
            // 
            this.m_btnReadIscsi.Location = new System.Drawing.Point(490, 6);
            this.m_btnReadIscsi.Name = "m_btnReadIscsi";
            this.m_btnReadIscsi.Size = new System.Drawing.Size(75, 23);
            this.m_btnReadIscsi.TabIndex = 6;
            this.m_btnReadIscsi.Text = "Read";
            this.m_btnReadIscsi.UseVisualStyleBackColor = true;
            // 
            // m_txtPasswd
            // 
            this.m_txtPasswd.Location = new System.Drawing.Point(334, 9);
            this.m_txtPasswd.Name = "m_txtPasswd";
            this.m_txtPasswd.PasswordChar = '*';
            this.m_txtPasswd.Size = new System.Drawing.Size(100, 20);
            this.m_txtPasswd.TabIndex = 5;
            // 
            // m_lblPassword
            // 
            this.m_lblPassword.AutoSize = true;
            this.m_lblPassword.Location = new System.Drawing.Point(255, 13);
            this.m_lblPassword.Name = "m_lblPassword";
            this.m_lblPassword.MinimumSize = new System.Drawing.Size(70, 13);
            this.m_lblPassword.TabIndex = 4;
            this.m_lblPassword.Text = "Password";
            // 
            // m_txtIscsiIP
            // 
            this.m_txtIscsiIP.IP = ((System.Net.IPAddress)(resources.GetObject("m_txtIscsiIP.IP")));
            this.m_txtIscsiIP.Location = new System.Drawing.Point(140, 9);
            this.m_txtIscsiIP.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.m_txtIscsiIP.Name = "m_txtIscsiIP";
            this.m_txtIscsiIP.Size = new System.Drawing.Size(100, 20);
            this.m_txtIscsiIP.TabIndex = 3;
            this.m_txtIscsiIP.Text = "0.0.0.0";
            // 
            // m_lblIPAddress
            // 
            this.m_lblIPAddress.AutoSize = true;
            this.m_lblIPAddress.Location = new System.Drawing.Point(6, 13);
            this.m_lblIPAddress.Name = "m_lblIPAddress";
            this.m_lblIPAddress.MinimumSize = new System.Drawing.Size(120, 13);
            this.m_lblIPAddress.TabIndex = 2;
            this.m_lblIPAddress.Text = "iSCSI IP address";
            // 
            // m_treeIscsi
            // 
            this.m_treeIscsi.Location = new System.Drawing.Point(6, 35);
            this.m_treeIscsi.Name = "m_treeIscsi";
            this.m_treeIscsi.Size = new System.Drawing.Size(559, 147);
            this.m_treeIscsi.TabIndex = 0;
            // 
            // m_tabLocalMedia
            // 
            this.m_tabLocalMedia.Controls.Add(this.m_txtPasswdLcl);
            this.m_tabLocalMedia.Controls.Add(this.m_lblPwdLocal);
            this.m_tabLocalMedia.Controls.Add(this.m_treeLocal);
            this.m_tabLocalMedia.Controls.Add(this.m_lblOverview);
            this.m_tabLocalMedia.Location = new System.Drawing.Point(4, 22);
            this.m_tabLocalMedia.Name = "m_tabLocalMedia";
            this.m_tabLocalMedia.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabLocalMedia.Size = new System.Drawing.Size(572, 188);
            this.m_tabLocalMedia.TabIndex = 1;
            this.m_tabLocalMedia.Text = "Local Media";
            this.m_tabLocalMedia.UseVisualStyleBackColor = true;
            // 
            // m_txtPasswdLcl
            //
            this.m_txtPasswdLcl.Location = new System.Drawing.Point(284, 9);
            this.m_txtPasswdLcl.Name = "m_txtPasswdLcl";
            this.m_txtPasswdLcl.PasswordChar = '*';
            this.m_txtPasswdLcl.Size = new System.Drawing.Size(100, 20);
            this.m_txtPasswdLcl.TabIndex = 7;
            // 
            // m_lblPwdLocal
            //
            this.m_lblPwdLocal.AutoSize = true;
            this.m_lblPwdLocal.Location = new System.Drawing.Point(225, 13);
            this.m_lblPwdLocal.Name = "m_lblPwdLocal";
            this.m_lblPwdLocal.Size = new System.Drawing.Size(53, 13);
            this.m_lblPwdLocal.TabIndex = 6;
            this.m_lblPwdLocal.Text = "Password";
            // 
            // m_treeLocal
            // 
            this.m_treeLocal.Location = new System.Drawing.Point(6, 35);
            this.m_treeLocal.Name = "m_treeLocal";
            this.m_treeLocal.Size = new System.Drawing.Size(559, 147);
            this.m_treeLocal.TabIndex = 0;
            // 
            // m_lblOverview
            // 
            this.m_lblOverview.AutoSize = true;
            this.m_lblOverview.Location = new System.Drawing.Point(6, 13);
            this.m_lblOverview.Name = "m_lblOverview";
            this.m_lblOverview.Size = new System.Drawing.Size(92, 13);
            this.m_lblOverview.TabIndex = 1;
            this.m_lblOverview.Text = "Storage Overview";
            // 
            // m_btnAdd
            // 
            this.m_btnAdd.Location = new System.Drawing.Point(205, 361);
            this.m_btnAdd.Name = "m_btnAdd";
            this.m_btnAdd.Size = new System.Drawing.Size(100, 23);
            this.m_btnAdd.TabIndex = 4;
            this.m_btnAdd.Text = "Add";
            this.m_btnAdd.UseVisualStyleBackColor = true;
            // 
            // m_btnRemove
            // 
            this.m_btnRemove.Location = new System.Drawing.Point(310, 361);
            this.m_btnRemove.Name = "m_btnRemove";
            this.m_btnRemove.Size = new System.Drawing.Size(100, 23);
            this.m_btnRemove.TabIndex = 5;
            this.m_btnRemove.Text = "Remove";
            this.m_btnRemove.UseVisualStyleBackColor = true;
            // 
            // m_rbtnVRM
            // 
            this.m_rbtnVRM.AutoSize = true;
            this.m_rbtnVRM.Checked = true;
            this.m_rbtnVRM.Location = new System.Drawing.Point(23, 38);
            this.m_rbtnVRM.Name = "m_rbtnVRM";
            this.m_rbtnVRM.Size = new System.Drawing.Size(151, 17);
            this.m_rbtnVRM.TabIndex = 9;
            this.m_rbtnVRM.TabStop = true;
            this.m_rbtnVRM.Text = "Managed by external VRM";
            this.m_rbtnVRM.UseVisualStyleBackColor = true;
            // 
            // m_gbStorage
            // 
            this.m_gbStorage.Controls.Add(this.m_lblOverRec);
            this.m_gbStorage.Controls.Add(this.m_chkOverRec2);
            this.m_gbStorage.Controls.Add(this.m_chkOverRec1);
            this.m_gbStorage.Controls.Add(this.m_lstManagedStorage);
            this.m_gbStorage.Location = new System.Drawing.Point(9, 384);
            this.m_gbStorage.Name = "m_gbStorage";
            this.m_gbStorage.Size = new System.Drawing.Size(603, 164);
            this.m_gbStorage.TabIndex = 10;
            this.m_gbStorage.TabStop = false;
            this.m_gbStorage.Text = "Available Storage";
            // 
            // m_lblOverRec
            // 
            this.m_lblOverRec.AutoSize = true;
            this.m_lblOverRec.Location = new System.Drawing.Point(14, 142);
            this.m_lblOverRec.Name = "m_lblOverRec";
            this.m_lblOverRec.Size = new System.Drawing.Size(130, 13);
            this.m_lblOverRec.TabIndex = 9;
            this.m_lblOverRec.Text = "Overwrite older recordings";
            // 
            // m_chkOverRec2
            // 
            this.m_chkOverRec2.AutoSize = true;
            this.m_chkOverRec2.Location = new System.Drawing.Point(371, 141);
            this.m_chkOverRec2.Name = "m_chkOverRec2";
            this.m_chkOverRec2.Size = new System.Drawing.Size(55, 17);
            this.m_chkOverRec2.TabIndex = 8;
            this.m_chkOverRec2.Text = "Rec 2";
            this.m_chkOverRec2.UseVisualStyleBackColor = true;
            // 
            // m_chkOverRec1
            // 
            this.m_chkOverRec1.AutoSize = true;
            this.m_chkOverRec1.Location = new System.Drawing.Point(220, 141);
            this.m_chkOverRec1.Name = "m_chkOverRec1";
            this.m_chkOverRec1.Size = new System.Drawing.Size(55, 17);
            this.m_chkOverRec1.TabIndex = 7;
            this.m_chkOverRec1.Text = "Rec 1";
            this.m_chkOverRec1.UseVisualStyleBackColor = true;
            // 
            // m_lstManagedStorage
            // 
            this.m_lstManagedStorage.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colTarget,
            this.m_colRecType,
            this.m_colSize,
            this.m_colStatus,
            this.m_colRec1,
            this.m_colRec2});
            this.m_lstManagedStorage.FullRowSelect = true;
            this.m_lstManagedStorage.Location = new System.Drawing.Point(13, 25);
            this.m_lstManagedStorage.Name = "m_lstManagedStorage";
            this.m_lstManagedStorage.OwnerDraw = true;
            this.m_lstManagedStorage.Size = new System.Drawing.Size(580, 111);
            this.m_lstManagedStorage.TabIndex = 3;
            this.m_lstManagedStorage.UseCompatibleStateImageBehavior = false;
            this.m_lstManagedStorage.View = System.Windows.Forms.View.Details;
            // 
            // m_colTarget
            // 
            this.m_colTarget.Text = "Target";
            this.m_colTarget.Width = 112;
            // 
            // m_colRecType
            // 
            this.m_colRecType.Text = "Media Type";
            this.m_colRecType.Width = 96;
            // 
            // m_colSize
            // 
            this.m_colSize.Text = "Size (MB)";
            this.m_colSize.Width = 79;
            // 
            // m_colStatus
            // 
            this.m_colStatus.Text = "Status/Action";
            this.m_colStatus.Width = 165;
            // 
            // m_colRec1
            // 
            this.m_colRec1.Text = "Rec. 1";
            this.m_colRec1.Width = 52;
            // 
            // m_colRec2
            // 
            this.m_colRec2.Text = "Rec. 2";
            this.m_colRec2.Width = 52;
            // 
            // m_colIdx
            // 
            this.m_colIdx.Text = "IDX";
            this.m_colIdx.Width = 36;
            // 
            // m_colLun
            // 
            this.m_colLun.Text = "LUN";
            this.m_colLun.Width = 37;
            // 
            // m_rbtnUser
            // 
            this.m_rbtnUser.AutoSize = true;
            this.m_rbtnUser.Location = new System.Drawing.Point(23, 19);
            this.m_rbtnUser.Name = "m_rbtnUser";
            this.m_rbtnUser.Size = new System.Drawing.Size(187, 17);
            this.m_rbtnUser.TabIndex = 11;
            this.m_rbtnUser.TabStop = true;
            this.m_rbtnUser.Text = "User defined storage management";
            this.m_rbtnUser.UseVisualStyleBackColor = true;
            // 
            // m_contextMenu
            // 
            this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ctxFormat,
            this.m_ctxMigrate});
            this.m_contextMenu.Name = "m_contextMenu";
            this.m_contextMenu.ShowCheckMargin = true;
            this.m_contextMenu.ShowImageMargin = false;
            this.m_contextMenu.Size = new System.Drawing.Size(133, 48);
            // 
            // m_ctxFormat
            // 
            this.m_ctxFormat.Name = "m_ctxFormat";
            this.m_ctxFormat.Size = new System.Drawing.Size(132, 22);
            this.m_ctxFormat.Text = "Format Disk";
            // 
            // m_ctxMigrate
            // 
            this.m_ctxMigrate.Name = "m_ctxMigrate";
            this.m_ctxMigrate.Size = new System.Drawing.Size(132, 22);
            this.m_ctxMigrate.Text = "Migrate Disk";
            // 
            // m_rbtnANR
            // 
            this.m_rbtnANR.AutoSize = true;
            this.m_rbtnANR.Location = new System.Drawing.Point(23, 57);
            this.m_rbtnANR.Name = "m_rbtnANR";
            this.m_rbtnANR.Size = new System.Drawing.Size(48, 17);
            this.m_rbtnANR.TabIndex = 12;
            this.m_rbtnANR.TabStop = true;
            this.m_rbtnANR.Text = "ANR";
            this.m_rbtnANR.UseVisualStyleBackColor = true;
            // 
            // m_gbBrowser
            // 
            this.m_gbBrowser.Controls.Add(this.m_mediaTab);
            this.m_gbBrowser.Location = new System.Drawing.Point(9, 110);
            this.m_gbBrowser.Name = "m_gbBrowser";
            this.m_gbBrowser.Size = new System.Drawing.Size(603, 245);
            this.m_gbBrowser.TabIndex = 15;
            this.m_gbBrowser.TabStop = false;
            this.m_gbBrowser.Text = "Storage Browser";
            // 
            // m_gbMode
            // 
            this.m_gbMode.Controls.Add(this.m_rbtnDualVRM);
            this.m_gbMode.Controls.Add(this.m_rbtnVRM);
            this.m_gbMode.Controls.Add(this.m_rbtnUser);
            this.m_gbMode.Controls.Add(this.m_rbtnANR);
            this.m_gbMode.Location = new System.Drawing.Point(9, 3);
            this.m_gbMode.Name = "m_gbMode";
            this.m_gbMode.Size = new System.Drawing.Size(524, 101);
            this.m_gbMode.TabIndex = 16;
            this.m_gbMode.TabStop = false;
            this.m_gbMode.Text = "Mode";
            // 
            // m_recInfo
            // 
            this.m_recInfo.BackColor = System.Drawing.Color.Transparent;
            this.m_recInfo.Logic.DisplayMode = Britetec.VidosLite.ConfigManager.RcppTools.DisplayModeEn.Icon;
            this.m_recInfo.Location = new System.Drawing.Point(557, 40);
            this.m_recInfo.Name = "m_recInfo";
            this.m_recInfo.Size = new System.Drawing.Size(35, 35);
            this.m_recInfo.TabIndex = 17;
            // 
            // m_rbtnDualVRM
            // 
            this.m_rbtnDualVRM.AutoSize = true;
            this.m_rbtnDualVRM.Checked = true;
            this.m_rbtnDualVRM.Location = new System.Drawing.Point(23, 76);
            this.m_rbtnDualVRM.Name = "m_rbtnDualVRM";
            this.m_rbtnDualVRM.Size = new System.Drawing.Size(74, 17);
            this.m_rbtnDualVRM.TabIndex = 13;
            this.m_rbtnDualVRM.TabStop = true;
            this.m_rbtnDualVRM.Text = "Dual VRM";
            this.m_rbtnDualVRM.UseVisualStyleBackColor = true;
            // 
            // StorageManagementControl
            // 
            this.Controls.Add(this.m_gbMode);
            this.Controls.Add(this.m_gbBrowser);
            this.Controls.Add(this.m_recInfo);
            this.Controls.Add(this.m_gbStorage);
            this.Controls.Add(this.m_btnAdd);
            this.Controls.Add(this.m_btnRemove);
            this.Name = "StorageManagementControl";
            this.Size = new System.Drawing.Size(621, 567);
            this.m_mediaTab.ResumeLayout(false);
            this.m_tabIscsi.ResumeLayout(false);
            this.m_tabIscsi.PerformLayout();
            this.m_tabLocalMedia.ResumeLayout(false);
            this.m_tabLocalMedia.PerformLayout();
            this.m_gbStorage.ResumeLayout(false);
            this.m_gbStorage.PerformLayout();
            this.m_contextMenu.ResumeLayout(false);
            this.m_gbBrowser.ResumeLayout(false);
            this.m_gbMode.ResumeLayout(false);
            this.m_gbMode.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
