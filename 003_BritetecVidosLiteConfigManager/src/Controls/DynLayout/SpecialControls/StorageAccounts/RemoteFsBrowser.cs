/*
 * Shows a modal dialog that browses a remote file store (FTP or Dropbox, per the type passed in)
 * through a RemoteFsClient, so the user can pick a folder, create a folder or delete the selected
 * item. The constructor builds a tree holding only a "/" root and disables it, and showing the
 * form starts the connection. Each client status event is marshalled onto the form's thread and
 * handled in RemoteFsClientStatuschanged. Selecting a directory requests its listing, and the
 * entries that come back are attached to the requesting node, found by path in m_getFileListItems.
 * After a create or delete succeeds, the affected node's children are dropped and fetched again,
 * and the chosen folder is exposed through Path.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Dialogs;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.Icons;

    using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.WinUtil;
    using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using System.Runtime;
    using DevComponents.AdvTree;
    using System.Linq;

    public class RemoteFsBrowser : Design.IxdalinStyle2018.IxdalinForm {

        #region Constants
        /// <summary>
        /// Image-list indices matching the order of Images.Add in the constructor (first glyph 0,
        /// second 1); the selection handler reads ImageIndex back to tell files from directories,
        /// so these also serve as type markers.
        /// </summary>
        private const int FILE = 1;
        private const int DIR = 0;
        public static string BrowseString = tr("Browse");
        #endregion



        #region Classes
        /// <summary>
        /// One listing request per path: Node receives the returned entries, and Done, once set,
        /// makes GetFileList skip asking again for that path.
        /// </summary>
        public class GetFileListItem {

            public DBTreeListViewNode Node;
            public bool Done;

            public GetFileListItem() {

            }

            public GetFileListItem(DBTreeListViewNode node) {
                Node = node;
            }
        }
        #endregion


        #region Private fields
        private ConfAccountSettingsTypeEn m_type = ConfAccountSettingsTypeEn.None;
        private RemoteFsClient m_remoteFsClient = null;
        private DBTreeListViewNode m_selectedNode;
        /// <summary>
        /// Keyed by the trimmed path passed to GetFileList; AddDownloadedNodes looks entries up by
        /// e.ID, so results are only attached when the client reports the same path string that was
        /// requested.
        /// </summary>
        private Dictionary<string, GetFileListItem> m_getFileListItems = new Dictionary<string, GetFileListItem>();
        private DBTreeListView m_treeListView;
        private ImageList m_imageList16x16;
        /// <summary>
        /// When false, file nodes are made unselectable, so the Delete button can never be enabled
        /// for a file.
        /// </summary>
        private bool m_fileRemoveAllowed = true;
        #endregion

        #region Public Properties

        /// <summary>
        /// The root's text is "/" and the separator is "/", so a root child "videos" gives FullPath
        /// "//videos", trimmed to "/videos"; the root alone stays "/", and no selection gives "".
        /// </summary>
        public string Path {
            get {
                if (m_treeListView.SelectedNode == null) {
                    return "";
                } else {
                    string path = m_treeListView.SelectedNode.FullPath;
                    if (path.StartsWith("//")) {
                        path = path.Remove(0, 1);
                    }
                    return path;
                }

            }
        }


        #endregion

        private static string tr(string text) {
            return Translator.Translate("RemoteFsBrowser", text);
        }

        #region Constructor

        public RemoteFsBrowser(ushort accountID, ConfAccountSettingsTypeEn type, IDevice device) {

            InitializeComponent();
            m_labelInfo.Text = tr("Select a target folder.");
            m_buttonOk.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");
            m_type = type;

            // Other account types keep the title set in InitializeComponent.
            switch (m_type) {
                case ConfAccountSettingsTypeEn.FTP:
                    this.Text = tr("FTP Browser");
                    break;
                case ConfAccountSettingsTypeEn.Dropbox:
                    this.Text = tr("Dropbox Browser");
                    break;
            }



            m_imageList16x16 = new ImageList();
            // A failure to render the glyphs is swallowed; nodes still carry FILE or DIR in
            // ImageIndex, so type detection keeps working without icons.
            try {
                m_imageList16x16.Images.Add(IconManager.GetImageFromIxdalinFont("\uE17B", REM_1));
                m_imageList16x16.Images.Add(IconManager.GetImageFromIxdalinFont("\uE124", REM_1));

            } catch {

            }


            m_treeListView = new DBTreeListView(true, false);
            m_treeListView.BeginInit();
            m_treeListView.Anchor = AnchorStyles.Bottom | AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_treeListView.Name = "m_treeListView";
            m_treeListView.TabIndex = 0;
            m_treeListView.ImageList = m_imageList16x16;
            m_treeListView.DragDropEnabled = false;
            // Makes FullPath produce slash-separated remote paths, which are used both as
            // dictionary keys and as client arguments.
            m_treeListView.PathSeparator = "/";
            m_treeListView.AfterNodeSelect += new DevComponents.AdvTree.AdvTreeNodeEventHandler(m_treeListView_AfterNodeSelect);
            m_treeListView.Top = m_labelInfo.Bottom + 5;
            m_treeListView.Left = m_labelInfo.Left;
            m_treeListView.Size = new System.Drawing.Size(Width - 40, m_buttonCancel.Top - REM_1);
            Controls.Add(m_treeListView);
            m_treeListView.AddColumnHead(DBProperty.Name, tr("Name"), 570, true, null);
            m_treeListView.EndInit();
            // Fixes the current size as the minimum so the tree and buttons cannot be squeezed
            // past their initial layout.
            this.MinimumSize = this.Size;

            DBTreeListViewNode root = m_treeListView.AddNode(null, new DBTreeListViewNode("/"), true);
            root.Expand();
            root.ImageIndex = DIR;


            // Stays disabled until the client reports Connected, so no listing can be requested
            // before a connection exists.
            m_treeListView.Enabled = false;


            m_fileRemoveAllowed = RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x00000641);

            // The client is only created here; Connect is called from the Shown handler.
            m_remoteFsClient = new RemoteFsClient(accountID, type, device);
            m_remoteFsClient.statuschanged += RemoteFsClientStatuschangedInvoke;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Runs on the form's thread for GetFileListDone; responses with no matching pending entry,
        /// or whose entry has no node, are dropped.
        /// </summary>
        private void AddDownloadedNodes(RemoteFsClient.EventArgs e) {

            if (e == null) {
                return;
            }

            GetFileListItem temp = null;
            if (!m_getFileListItems.TryGetValue(e.ID, out temp)) {
                return;
            }

            if (temp.Node == null) {
                return;
            }


            List<RemoteFsClient.FsItem> list = e.FileList;
            // Done stays false on this early return, so selecting the folder again sends a new
            // request.
            if (list == null) {
                return; // Should not be a problem; it just means this folder is empty.
            }

            foreach (RemoteFsClient.FsItem file in list) {
                DBTreeListViewNode node = new DBTreeListViewNode(file.Name);

                switch (file.Type) {
                    case RemoteFsClient.FsItem.TypeEn.Directory:
                        node.ImageIndex = DIR;
                        break;
                    case RemoteFsClient.FsItem.TypeEn.File:
                        node.ImageIndex = FILE;

                        if (!m_fileRemoveAllowed) {
                            node.Selectable = false;
                        }
                        break;
                    // Overflow markers get ImageIndex -1, which matches neither FILE nor DIR, so
                    // they never trigger listing or enable a button.
                    case RemoteFsClient.FsItem.TypeEn.OverflowFlag:
                        node.ImageIndex = -1;
                        node.Selectable = false;
                        break;
                }

                m_treeListView.AddNode(temp.Node, node, true);
            }
            temp.Node.Expand();
            // Marking the entry done stops later selections of this node from listing it again and
            // adding duplicate children.
            temp.Done = true;
        }

        /// <summary>
        /// A null node means the root (first top-level node); this is how the initial listing is
        /// started after connecting.
        /// </summary>
        private void GetFileList(DBTreeListViewNode node) {

            if (node == null) {
                if (m_treeListView.Nodes == null || m_treeListView.Nodes.Count == 0) {
                    return;
                }
                node = (DBTreeListViewNode) m_treeListView.Nodes[0];
            }

            string path = node.FullPath;
            if (path.StartsWith("//")) {
                path = path.Remove(0, 1);
            }

            if (path.Length == 0) {
                return;
            }

            // The first request registers the node; an entry that exists but is not yet Done
            // (pending, or reset after a change) sends the request again.
            GetFileListItem temp = null;
            if (!m_getFileListItems.TryGetValue(path, out temp)) {
                m_getFileListItems.Add(path, new GetFileListItem(node));
            } else if (temp.Done) {
                return;
            }

            m_remoteFsClient.GetFileList(path);
        }

        /// <summary>
        /// Gives the account type name for the error messages; other types yield an empty string.
        /// </summary>
        private string GetServerType() {
            switch (m_type) {
                case ConfAccountSettingsTypeEn.FTP:
                    return "FTP";
                case ConfAccountSettingsTypeEn.Dropbox:
                    return "Dropbox";
            }
            return "";
        }
        #endregion

        private delegate void RemoteFsClientStatuschangedDelegate(RemoteFsClient sender, RemoteFsClient.EventArgs e);

        #region Event recievers

        /// <summary>
        /// BeginInvoke queues the real handler on the thread that owns the form, whichever thread
        /// raised the event, and returns without waiting.
        /// </summary>
        private void RemoteFsClientStatuschangedInvoke(RemoteFsClient sender, RemoteFsClient.EventArgs e) {
            RemoteFsClientStatuschangedDelegate del = RemoteFsClientStatuschanged;
            this.BeginInvoke(del, new object[] {
                sender,
                e
            });
        }

        private void RemoteFsClientStatuschanged(RemoteFsClient sender, RemoteFsClient.EventArgs e) {
            switch (e.Status) {
                case RemoteFsClient.StatusEn.Connected:
                    m_treeListView.Enabled = true;
                    // OK is only enabled once connected, so the dialog cannot return OK with an
                    // unlisted tree.
                    m_buttonOk.Enabled = true;
                    GetFileList(null);
                    break;
                case RemoteFsClient.StatusEn.ConnectFailed:
                    // Connection or listing failure reports the error and closes the dialog
                    // without setting DialogResult.OK.
                    TopMostMessageBox.Show(string.Format(tr("Could not connect to {0}. Server may not be reachable."), GetServerType()), BrowseString, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    break;
                case RemoteFsClient.StatusEn.GetFileListDone:
                    AddDownloadedNodes(e);
                    break;
                case RemoteFsClient.StatusEn.GetFileListFailed:
                    TopMostMessageBox.Show(string.Format(tr("Getting file list from {0} failed. Server may not be reachable."), GetServerType()), BrowseString, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    break;
                // m_selectedNode is the deleted item, so its parent's listing is rebuilt; the root
                // cannot reach here because Delete is disabled for nodes without a parent.
                case RemoteFsClient.StatusEn.DeleteSuccess:
                    if (m_selectedNode == null) {
                        return;
                    }

                    string path = m_selectedNode.Parent.FullPath;
                    DevComponents.AdvTree.Node superPar = m_selectedNode.Parent;
                    if (path.StartsWith("//")) {
                        path = path.Remove(0, 1);
                    }

                    if (path.Length == 0) {
                        return;
                    }

                    GetFileListItem temp = null;
                    // Resetting Done lets GetFileList fetch the parent again instead of skipping
                    // it.
                    if (m_getFileListItems.TryGetValue(path, out temp)) {
                        temp.Done = false;
                    }
                    // Drops cached entries for every folder below the parent, whose nodes are
                    // about to be removed: for parent "/a" the prefix "/a/" removes "/a/b" and
                    // "/a/b/c" but keeps "/a"; for the root the prefix "/" removes every other
                    // entry.
                    string prefix = path.EndsWith("/") ? path : path + "/";
                    foreach (string key in m_getFileListItems.Keys.Where(k => k != path && k.StartsWith(prefix)).ToList()) {
                        m_getFileListItems.Remove(key);
                    }

                    // Children are copied into an array first so that removing them does not
                    // change the Nodes collection while it is being enumerated.
                    DevComponents.AdvTree.Node[] tmp = new DevComponents.AdvTree.Node[m_selectedNode.Parent.Nodes.Count];
                    int i = 0;
                    foreach (DevComponents.AdvTree.Node node in m_selectedNode.Parent.Nodes) {
                        tmp[i++] = node;
                    }

                    for (int j = 0; j < tmp.Length; j++) {
                        tmp[j].Remove();
                    }
                    // superPar was saved before the removal loop because m_selectedNode itself is
                    // one of the children just removed.
                    GetFileList((DBTreeListViewNode) superPar);

                    break;
                case RemoteFsClient.StatusEn.DeleteFailed:
                    TopMostMessageBox.Show(tr("Folder could not be deleted."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case RemoteFsClient.StatusEn.CreateFailed:
                    TopMostMessageBox.Show(tr("Folder could not be created."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // The new folder was created inside m_selectedNode (CreateDir used Path), so that
                // node's children are cleared and listed again in the same way as for a delete.
                case RemoteFsClient.StatusEn.CreateSuccess:
                    if (m_selectedNode == null) {
                        return;
                    }

                    string path2 = m_selectedNode.FullPath;
                    if (path2.StartsWith("//")) {
                        path2 = path2.Remove(0, 1);
                    }

                    if (path2.Length == 0) {
                        return;
                    }

                    GetFileListItem temp2 = null;
                    if (m_getFileListItems.TryGetValue(path2, out temp2)) {
                        temp2.Done = false;
                    }

                    DevComponents.AdvTree.Node[] tmp2 = new DevComponents.AdvTree.Node[m_selectedNode.Nodes.Count];
                    int j2 = 0;
                    foreach (DevComponents.AdvTree.Node node in m_selectedNode.Nodes) {
                        tmp2[j2++] = node;
                    }

                    for (int j = 0; j < tmp2.Length; j++) {
                        tmp2[j].Remove();
                    }

                    GetFileList(m_selectedNode);
                    
                    break;
                // The remaining statuses need no change in the dialog.
                case RemoteFsClient.StatusEn.Disconnected:
                    break;
                case RemoteFsClient.StatusEn.DisconnectFailed:
                    break;
                case RemoteFsClient.StatusEn.ChangeDirDone:
                    break;
                case RemoteFsClient.StatusEn.ChangeDirFailed:
                    break;

            }
        }

        private void RemoteFsBrowser_Shown(object sender, EventArgs e) {

            // Connecting only once the form is shown means its window handle exists when status
            // events are passed to BeginInvoke.
            m_remoteFsClient.Connect();
        }

        private void RemoteFsBrowser_FormClosed(object sender, FormClosedEventArgs e) {

            // Unsubscribing before disposal keeps a late status event from being queued onto the
            // closed form.
            m_remoteFsClient.statuschanged -= RemoteFsClientStatuschangedInvoke;
            m_remoteFsClient.Dispose();
        }

        /// <summary>
        /// Sets the buttons from the node type and loads a directory's contents when it is
        /// selected; overflow markers leave the buttons as they were.
        /// </summary>
        private void m_treeListView_AfterNodeSelect(object sender, DevComponents.AdvTree.AdvTreeNodeEventArgs e) {
            if (e.Node == null) {
                m_buttonCreateDirectory.Enabled = false;
                m_buttonDeleteDirectory.Enabled = false;
                return;
            }

            if (m_treeListView.Nodes == null || m_treeListView.Nodes.Count == 0) {
                return;
            }
            DBTreeListViewNode node = (DBTreeListViewNode) e.Node;

            m_selectedNode = node;


            if (node != null) {
                if (m_selectedNode.ImageIndex == FILE) {
                    m_buttonDeleteDirectory.Enabled = true;
                    m_buttonCreateDirectory.Enabled = false;
                } else if (m_selectedNode.ImageIndex == DIR) {
                    // The root has no parent, so only non-root directories can be deleted.
                    m_buttonDeleteDirectory.Enabled = m_selectedNode.Parent != null;
                    m_buttonCreateDirectory.Enabled = true;

                    GetFileList(node);
                }
            }

        }

        private void m_buttonOk_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void m_buttonCreate_Click(object sender, EventArgs e) {

            StorageAccountsNewDirectoryName testDialog = new StorageAccountsNewDirectoryName();

            DialogResult result = testDialog.ShowDialog();

            if (result == DialogResult.OK) {
                bool containsDirOrName = false;
                // m_selectedNode is set here because Create is only enabled after a directory has
                // been selected; the check compares the entered name against each child's Name.
                foreach (DevComponents.AdvTree.Node node in m_selectedNode.Nodes) {
                    if (node.Name == testDialog.DirectoryName) {
                        containsDirOrName = true;
                        break;
                    }
                }

                if (containsDirOrName) {
                    TopMostMessageBox.Show(tr("Destination directory already contains a directory or file with the following name:") + "\n" + testDialog.DirectoryName, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // For the root, Path is "/" and the new name is sent without a prefix ("new"); for
                // "/a" it becomes "/a/new".
                string path = "";
                if (!string.IsNullOrEmpty(Path) && Path != "/") {
                    path = Path + "/";
                }

                m_remoteFsClient.CreateDir(path + testDialog.DirectoryName);
            }

        }

        private void m_buttonDelete_Click(object sender, EventArgs e) {
            // Sends the selected node's path, whether it is a file or a directory.
            m_remoteFsClient.RemoveDir(Path);
        }
        #endregion

        /// <summary>
        /// Only designer components are disposed here; the remote client is disposed in the
        /// FormClosed handler.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private Design.IxdalinStyle2018.Button m_buttonCreateDirectory;
        private Design.IxdalinStyle2018.Button m_buttonDeleteDirectory;
        private Design.IxdalinStyle2018.Button m_buttonOk;
        private Design.IxdalinStyle2018.Button m_buttonCancel;
        private System.Windows.Forms.Label m_labelInfo;

        /// <summary>
        /// OK, Create and Delete start disabled and are enabled by the connection and selection
        /// handlers; Cancel closes the dialog through CancelButton with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent() {
            this.m_buttonOk = new Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Design.IxdalinStyle2018.Button();
            this.m_buttonCreateDirectory = new Design.IxdalinStyle2018.Button();
            this.m_buttonDeleteDirectory = new Design.IxdalinStyle2018.Button();
            this.m_labelInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonOk.Enabled = false;
            this.m_buttonOk.Location = new System.Drawing.Point(452, 302);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOk.TabIndex = 0;
            this.m_buttonOk.Text = "OK";
            this.m_buttonOk.UseVisualStyleBackColor = true;
            this.m_buttonOk.Click += new System.EventHandler(this.m_buttonOk_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(533, 302);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 1;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_buttonCreateDirectory
            // 
            this.m_buttonCreateDirectory.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonCreateDirectory.Enabled = false;
            this.m_buttonCreateDirectory.Location = new System.Drawing.Point(123, 302);
            this.m_buttonCreateDirectory.Name = "m_buttonCreateDirectory";
            this.m_buttonCreateDirectory.Size = new System.Drawing.Size(102, 23);
            this.m_buttonCreateDirectory.TabIndex = 0;
            this.m_buttonCreateDirectory.Text = "Create folder";
            this.m_buttonCreateDirectory.UseVisualStyleBackColor = true;
            this.m_buttonCreateDirectory.Click += new System.EventHandler(this.m_buttonCreate_Click);
            // 
            // m_buttonDeleteDirectory
            // 
            this.m_buttonDeleteDirectory.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_buttonDeleteDirectory.Enabled = false;
            this.m_buttonDeleteDirectory.Location = new System.Drawing.Point(15, 302);
            this.m_buttonDeleteDirectory.Name = "m_buttonDeleteDirectory";
            this.m_buttonDeleteDirectory.Size = new System.Drawing.Size(102, 23);
            this.m_buttonDeleteDirectory.TabIndex = 0;
            this.m_buttonDeleteDirectory.Text = tr("Delete");
            this.m_buttonDeleteDirectory.UseVisualStyleBackColor = true;
            this.m_buttonDeleteDirectory.Click += new System.EventHandler(this.m_buttonDelete_Click);
            // 
            // m_labelInfo
            // 
            this.m_labelInfo.AutoSize = true;
            this.m_labelInfo.Location = new System.Drawing.Point(12, 15);
            this.m_labelInfo.Name = "m_labelInfo";
            this.m_labelInfo.Size = new System.Drawing.Size(105, 13);
            this.m_labelInfo.TabIndex = 2;
            this.m_labelInfo.Text = "Select a target folder";
            // 
            // RemoteFsBrowser
            // 
            this.AcceptButton = this.m_buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(620, 337);
            this.Controls.Add(this.m_labelInfo);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_buttonDeleteDirectory);
            this.Controls.Add(this.m_buttonCreateDirectory);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteFsBrowser";
            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RemoteFsBrowser";
            this.Shown += new System.EventHandler(this.RemoteFsBrowser_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RemoteFsBrowser_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
