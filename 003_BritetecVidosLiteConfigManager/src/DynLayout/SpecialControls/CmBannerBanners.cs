/*
 * Lets the user view and edit which banner images a device holds in numbered slots, and writes
 * those changes back to the device. LoadValues requests the banner ID list. OnValuesLoaded then
 * starts the banner download, and OnBannersDownloaded calls InitGUI to show a thumbnail per ID.
 * Edit opens a two-tree dialog: JPEG files from a folder fill the left tree, and slots 1 to 10
 * fill the right. Accepting the dialog rebuilds m_valueCollection.Banners. SaveValues then uploads
 * the banners that carry content, one HTTP transfer at a time from a queue, and writes the ID list
 * only after the last upload succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;

using Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;
using Britetec.VidosLite.ConfigManager.Collections;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;

using Britetec.RcpPlus;
using BritetecDynLayout = Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerBanners : CmBannerBase
    {
        /// <summary>
        /// Built once by GetClassInfo and shared by all instances.
        /// </summary>
        protected static ClassInfo m_classInfo = null;
        /// <summary>
        /// Static, so every instance shares the image folder. Edit fills it from the application
        /// config when it is empty, and Editor_buttonClick writes it back. UploadBanner also uses
        /// it as the directory for file-based uploads.
        /// </summary>
        private static string m_imagePath = "";
        /// <summary>
        /// Non-null only while Edit's dialog is open; the editor event handlers return early when
        /// it is null.
        /// </summary>
        private DoubleTreeEditorDialog m_editDlg = null;
        /// <summary>
        /// Queue of banner IDs still to upload, with the head being the transfer in progress. It
        /// also serves as the lock object for the upload chain.
        /// </summary>
        private List<ushort> m_uploaddBannerIDs = new List<ushort>();
        /// <summary>
        /// One transfer task is reused for every banner in a save; it is null when no upload
        /// sequence is running.
        /// </summary>
        private HttpNetworkDataTransferTask m_uploadTask = null;


        #region CreateNodeTreeLeft/Right
        /// <summary>
        /// Left-tree node for a file on disk: both its ID and its text are the file name. Its
        /// NodeInfo has IsSet false, so a left node never counts as an allocated slot.
        /// </summary>
        private CNode CreateNodeTreeLeft(Banner banner)
        {
            CNode node = new CNode(banner.FileName, banner.FileName, null);
            node.ToolTipTextHeader = banner.FileName;
            node.ToolTipBodyImage = banner.Image;
            node.Tag = new NodeInfo(false, banner);

            return node;
        }
        //-------------------------------------------------------------------------
        private CNode CreateNodeTreeRight(string id, bool isSet, Banner banner)
        {
            // The right-tree node ID is the slot number as a string. Image index 1 (check mark)
            // marks a set slot and 0 an empty one, matching the order given to SetImages in Edit.
            // A tooltip appears only when there is an image to show.
            CNode node = new CNode(id.ToString(), id, null);
            node.ImageIndex = isSet ? 1 : 0;

            if (banner != null && banner.Image != null)
            {
                node.ToolTipTextHeader = ("ID " + id);
                node.ToolTipBodyImage = banner.Image;
            }
            node.Tag = new NodeInfo(isSet, banner);

            return node;
        }
        #endregion CreateNodeTreeLeft/Right
        //-------------------------------------------------------------------------
        #region LoadImages
        private void LoadImages(string path, DynTreeControl tree)
        {
            // Lists only *.jpg files directly in the folder. Each banner keeps the original bitmap
            // plus a copy resized with the 800 by 800 bounds for the tooltip. Unreadable files are
            // skipped, and other errors, such as a missing folder, are swallowed.
            List<Banner> banners = new List<Banner>();

            try
            {
                var dirInfo = new DirectoryInfo(path);
                var fileInfo = dirInfo.GetFiles("*.jpg");

                foreach (var info in fileInfo)
                {
                    try
                    {
                        Bitmap orgImage;
                        try
                        {
                            // The Bitmap constructor throws for a file it cannot decode, so only
                            // that file is skipped.
                            orgImage = new Bitmap(info.FullName);
                        }
                        catch
                        {
                            continue;
                        }
                        Bitmap image = CMImageConverter.Resize(orgImage, 800, 800);

                        banners.Add(new Banner(image, orgImage, info.Name));
                    }
                    catch { }
                }
            }
            catch { }


            // The tree is replaced only when at least one image loaded; picking a folder without
            // readable JPEGs keeps the previous list.
            if (banners.Count > 0)
            {
                // Clear existing nodes and reload the new ones.
                tree.RemoveNodes();

                List<CNode> nodes = new List<CNode>();
                foreach (Banner b in banners)
                {
                    nodes.Add(CreateNodeTreeLeft(b));
                }
                tree.AddNodes(nodes, true);
            }
        }
        #endregion LoadImages
        //-------------------------------------------------------------------------
        private void ShowBanner(ushort id)
        {
            // Needs the thumbnail image to exist, but displays a copy of the full-size image
            // resized to 1200 by 1200 bounds. The viewer window is modeless.
            Banner banner = m_valueCollection.GetBanner(id);
            if (banner == null || banner.Image == null)
            {
                return;
            }

            Bitmap image = CMImageConverter.Resize(new Bitmap(banner.ImageFullSize), 1200, 1200);

            ImageViewer viewer = new ImageViewer(image);
            viewer.Text = tr("Banner") + " " + id.ToString();
            viewer.Show();
        }
        //-------------------------------------------------------------------------
        #region OnValueChanged
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Events raised while InitGUI is still building controls are ignored until
            // m_guiInitialized is set at its end.
            if (!m_guiInitialized)
            {
                return;
            }
            base.OnValueChanged(iDynControl);

            CmTarget target = ControlManagerTools.Parse(iDynControl);
            string cmd = target.Name;

            #region Edit
            if (cmd == "Edit")
            {
                // Pressing the Edit control is a command, not a value; clearing the flag keeps it
                // from being recorded as a change before the editor opens.
                iDynControl.IsValueChanged = false;
                Edit();
            }
            #endregion Edit
        }
        #endregion OnValueChanged
        //-------------------------------------------------------------------------
        #region GetClassInfo
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        //-------------------------------------------------------------------------
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmBannerBanners();
        }
        //-------------------------------------------------------------------------
        public static IDynControl CreateDynControlParams()
        {
            // Dummy interface, call constructor w/o params
            return new CmBannerBanners();
        }
        //-------------------------------------------------------------------------
        public static ClassInfo GetClassInfo()
        {
            // Lazily registers the control under "cmbannerbanners"; desktop and web creation both
            // use the same factory.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmbannerbanners");
                m_classInfo.SetProperties(BritetecDynLayout.DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #endregion GetClassInfo
        //-------------------------------------------------------------------------
        #region LoadValues
        public override void LoadValues()
        {
            // Requests the banner ID list with index 0. The reply arrives through the base class
            // and leads to OnValuesLoaded.
            List<KeyValuePair<OpCode, ushort>> pairs = new List<KeyValuePair<OpCode, ushort>>();
            pairs.Add(new KeyValuePair<OpCode, ushort>(OpCode.COLLECTMGMT_RES_NBLIST_S, 0));

            // Loads NBIDList
            LoadValues(pairs);
        }
        #endregion LoadValues
        //-------------------------------------------------------------------------
        #region SaveValues
        public override void SaveValues()
        {
            // With no banners there is nothing to upload, so the ID list is written at once; for
            // example, after all slots are cleared a zero-length list is written.
            if (m_valueCollection.Banners.Count == 0)
            {
                SaveValuesRcpp();
            }
            else
            {
                UploadBanners();
            }
        }
        //-------------------------------------------------------------------------
        private void UploadBanners()
        {
            // Only banners with a file name or raw bytes are queued. Banners with neither are not
            // uploaded, but they stay in the ID list that SaveValuesRcpp writes.
            m_uploaddBannerIDs.Clear();
            foreach (var pair in m_valueCollection.Banners)
            {
                if (string.IsNullOrEmpty(pair.Value.FileName) && pair.Value.ImageRaw == null)
                {
                    continue;
                }
                m_uploaddBannerIDs.Add(pair.Key);
            }

            if (m_uploaddBannerIDs.Count > 0)
            {
                // The handler attached here is detached again in ClearUploadTask when the sequence
                // ends or fails.
                NetworkDataTransferOptions options = new NetworkDataTransferOptions(NetworkDataTransferOptions.ModeEn.Upload);
                m_uploadTask = new HttpNetworkDataTransferTask(options, m_device, "banner", false);
                m_uploadTask.operationFinished += UploadTask_operationFinished;
            }

            // Starts the chain with the first queued ID; the completion handler uploads the rest.
            // With an empty queue, the ID list is written directly.
            if (m_uploaddBannerIDs.Count > 0)
            {
                UploadBanner(m_uploaddBannerIDs.First());
            }
            else
            {
                SaveValuesRcpp();
            }
        }
        //-------------------------------------------------------------------------
        private void UploadBanner(ushort id)
        {
            // If the ID is no longer in the collection, no transfer is started.
            Banner banner;
            if (!m_valueCollection.Banners.TryGetValue(id, out banner))
            {
                return;
            }

            m_uploadTask.TransferOptions.Mode = NetworkDataTransferOptions.ModeEn.Upload;

            m_uploadTask.TransferOptions.MimeInfo = new MimeInfo();
            m_uploadTask.TransferOptions.MimeInfo.AddContentDisposition("name", "file");
            // The upload name comes from the slot ID with two digits: slot 3 becomes
            // "Banner03.jpg" and slot 10 becomes "Banner10.jpg".
            m_uploadTask.TransferOptions.MimeInfo.AddContentDisposition("filename", string.Format("Banner{0:d2}.jpg", id));
            m_uploadTask.TransferOptions.MimeInfo.AddContentType("application/octet-stream");


            // A file name takes priority: the file is read from the current m_imagePath. Otherwise
            // the raw bytes held in memory are sent.
            if (!string.IsNullOrEmpty(banner.FileName))
            {
                m_uploadTask.TransferOptions.UploadFile = new TargetFile(banner.FileName, m_imagePath);
            }
            else
            {
                m_uploadTask.TransferOptions.UploadContent = banner.ImageRaw;
            }

            m_uploadTask.Start();
        }
        //-------------------------------------------------------------------------
        private void UploadTask_operationFinished(string urlID, NetworkDataTransferDialog.StateEn state, object Tag, string errorMessage, MemoryStream stream)
        {
            // This may run outside the UI thread, so the work is marshalled through Info.Sync. The
            // freeze state is checked both before and after marshalling because it can change in
            // between.
            if (State == ControlState.Freeze)
            {
                return;
            }

            Action loadCompleteAction = () =>
            {
                if (State == ControlState.Freeze)
                {
                    return;
                }

                switch (state)
                {
                    case NetworkDataTransferDialog.StateEn.Done:
                        {
                            // On success the finished head of the queue is removed and the next ID
                            // is uploaded. The break leaves the switch from inside the lock. For a
                            // queue [2, 5], the first Done removes 2 and uploads 5; the second
                            // removes 5, finds the queue empty, clears the task and writes the ID
                            // list.
                            lock (m_uploaddBannerIDs)
                            {
                                m_uploaddBannerIDs.RemoveAt(0);
                                if (m_uploaddBannerIDs.Count > 0)
                                {
                                    UploadBanner(m_uploaddBannerIDs.First());
                                    break;
                                }

                                ClearUploadTask();
                                SaveValuesRcpp();
                            }
                        }
                        break;
                    case NetworkDataTransferDialog.StateEn.FileNotFound:
                    // A failure stops the whole sequence: the queue and the task are dropped, an
                    // error is shown, and the ID list is not written.
                    case NetworkDataTransferDialog.StateEn.Fail:
                        {
                            lock (m_uploaddBannerIDs)
                            {
                                ClearUploadTask();
                            }
                            string message = 
                                tr("Error upload banner");
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                message += "\r\n" + errorMessage;
                            }
                            AddErrorMessage(message);
                        }
                        break;
                }
            };

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(loadCompleteAction, null);
            }
            else
            {
                loadCompleteAction();
            }
        }
        //-------------------------------------------------------------------------
        private void ClearUploadTask()
        {
            // Empties the queue and detaches the handler, so the dropped task no longer drives
            // this control.
            lock (m_uploaddBannerIDs)
            {
                m_uploaddBannerIDs.Clear();
                if (m_uploadTask != null)
                {
                    m_uploadTask.operationFinished -= UploadTask_operationFinished;
                    m_uploadTask = null;
                }
            }
        }
        //-------------------------------------------------------------------------
        private void SaveValuesRcpp()
        {
            m_reloadResourceView = true;

            // Two bytes per banner ID, written in the order Banners enumerates; IDs 1 and 4 give a
            // 4-byte array. The byte order is decided by ConvertArray.FromUInt16.
            List<RWValueContainer> pairs = new List<RWValueContainer>();

            // Write NBIDList
            byte[] nbidList = new byte[m_valueCollection.Banners.Count * 2];
            int offset = 0;
            foreach (var pair in m_valueCollection.Banners)
            {
                ConvertArray.FromUInt16(ref nbidList, offset, pair.Key);
                offset += 2;
            }

            pairs.Add(new RWValueContainer(OpCode.COLLECTMGMT_RW_NBIDLIST_S, 0, nbidList, RcppDataType.None));


            SaveValues(pairs);
        }
        #endregion SaveValues
        //-------------------------------------------------------------------------
        #region InitGUI
        protected override void InitGUI()
        {
            // Without a device, the GUI is not built and m_guiInitialized stays false, so
            // OnValueChanged keeps ignoring events.
            if (m_device == null)
            {
                return;
            }

            SuspendLayout();
            // InitGUI runs again after each download and each edit. Detaching click handlers first
            // keeps them from piling up; they are reattached below only for boxes that get an
            // image.
            foreach (var pair in m_registeredControlsByKey)
            {
                if (!pair.Key.Contains(".BannerImage"))
                {
                    continue;
                }
                DynPictureBox picBox = pair.Value as DynPictureBox;
                if (picBox == null)
                {
                    continue;
                }

                picBox.clicked -= OnBannerImageClicked;
            }

            // The value map is reset and then set to one entry per current banner ID. The slave
            // controls looked up below are addressed by those IDs through ComposeTarget.
            ValueMapCreator vmc = new ValueMapCreator();
            foreach (var pair in m_valueCollection.Banners)
            {
                vmc.Add(pair.Key.ToString());
            }

            SetValmapControls("");
            SetValmapControls(vmc.Create(1));

            foreach (var pair in m_valueCollection.Banners)
            {
                {
                    GetSlave(ControlManagerTools.ComposeTarget((int)pair.Key, "ID")).ValueString = pair.Key.ToString();
                }
                {
                    var ctrl = GetSlave(ControlManagerTools.ComposeTarget((int)pair.Key, "BannerImage"));
                    if (ctrl is DynPictureBox)
                    {
                        DynPictureBox picBox = (DynPictureBox)ctrl;
                        if (pair.Value != null && pair.Value.Image != null)
                        {
                            // The thumbnail is resized with 100 by 100 bounds, and the picture box
                            // takes the bitmap's resulting size.
                            Bitmap bitmap = CMImageConverter.Resize(new Bitmap(pair.Value.Image), 100, 100);
                            picBox.DControl.Width = bitmap.Width;
                            picBox.DControl.Height = bitmap.Height;
                            picBox.DControl.Image = bitmap;
                            picBox.clicked += OnBannerImageClicked;
                        }
                    }
                }
            }
            ResumeLayout();

            m_guiInitialized = true;
        }
        //-------------------------------------------------------------------------
        #region Edit
        private void Edit()
        {
            #region Initialize image path
            // The folder is read from the application config only while the shared path is still
            // empty.
            if (string.IsNullOrEmpty(m_imagePath))
            {
                m_imagePath = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Paths/CmBanner", "");
            }
            #endregion Initialize image path

            #region Buttons
            InitialParams initialParamsButtons = new InitialParams(
                ControlCapabilitiesEn.CreateErrorLabel | ControlCapabilitiesEn.CreateButtons, null);
            initialParamsButtons.Buttons = new List<DlgButton>();
            // This is the only extra button. Editor_buttonClick does not check the button ID, so
            // any button event opens the folder chooser.
            initialParamsButtons.Buttons.Add(new DlgButton(tr("Image path..."), IconManager.GetImageFromIxdalinFont("\xE17D")));
            #endregion Buttons

            #region Create dialog
            m_editDlg = new DoubleTreeEditorDialog(
                initialParamsButtons,
                new InitialParams(ControlCapabilitiesEn.CreateLabel, null));
            m_editDlg.Width = 1050;
            m_editDlg.Text = tr("Edit banners");
            m_editDlg.Editor.SplitContainer.SplitterDistance = 750;

            m_editDlg.Editor.LabelLeft.Text = tr("Available banners");
            m_editDlg.Editor.LabelRight.Text = tr("Allocated banners");

            m_editDlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
            m_editDlg.Editor.treeKeyUp += Editor_treeKeyUp;
            m_editDlg.Editor.buttonClick += Editor_buttonClick;

            // OK stays disabled until a drop or a key release in either tree enables it.
            m_editDlg.ButtonOK.Enabled = false;

            #region Left tree
            m_editDlg.Editor.TreeControlLeft.TreeView.MultiSelect = true;
            m_editDlg.Editor.TreeControlLeft.AllowDrop = true;
            // Items are dragged from the left tree but never dropped into it, since
            // NoDropToOwnTree is set there. The right tree lacks that flag, so banners can be
            // moved between its own slots.
            m_editDlg.Editor.TreeControlLeft.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            m_editDlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlLeft.ToolTipEnabled = true;

            List<KeyValuePair<string, int>> columnHeadsLeft = new List<KeyValuePair<string, int>>();
            columnHeadsLeft.Add(new KeyValuePair<string, int>(tr("Name"), 700));

            m_editDlg.Editor.TreeControlLeft.AddColumnHeads(columnHeadsLeft);

            LoadImages(m_imagePath, m_editDlg.Editor.TreeControlLeft);
            #endregion Left tree

            #region Right tree

            m_editDlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
            m_editDlg.Editor.TreeControlRight.AllowDrop = true;
            m_editDlg.Editor.TreeControlRight.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlRight.ToolTipEnabled = true;

            List<KeyValuePair<string, int>> columnHeadsRight = new List<KeyValuePair<string, int>>();
            columnHeadsRight.Add(new KeyValuePair<string, int>(tr("ID"), 200));

            m_editDlg.Editor.TreeControlRight.AddColumnHeads(columnHeadsRight);
            #endregion Right tree


            // Index 0 is an empty slot and index 1 an allocated one, as used by
            // CreateNodeTreeRight.
            m_editDlg.Editor.TreeControlRight.SetImages(new string[] { "None_17x16", "Check_green" });


            #endregion Create dialog

            #region Nodes right - Banners
            List<CNode> nodesRight = new List<CNode>();

            // Exactly ten slots, 1 to 10, are shown, and each is marked set when the collection
            // has a banner for that ID. Banners with IDs outside this range do not appear and are
            // lost when OK rebuilds the collection.
            for (ushort i = 1; i <= 10; i++)
            {
                Banner banner = m_valueCollection.GetBanner(i);
                nodesRight.Add(CreateNodeTreeRight(i.ToString(), banner != null, banner));
            }

            m_editDlg.Editor.TreeControlRight.AddNodes(nodesRight, true);
            #endregion Nodes right - Banners

            // The right nodes are read before the dialog is disposed. m_editDlg is set to null so
            // late editor events are ignored.
            DialogResult result = m_editDlg.ShowDialog();
            List<CNode> addedNodes = null;
            if (result == DialogResult.OK)
            {
                addedNodes = m_editDlg.Editor.TreeControlRight.GetNodes();
            }
            m_editDlg.Dispose();
            m_editDlg = null;
            if (addedNodes == null)
            {
                return;
            }

            // The collection is fully replaced by the set right nodes, converted from their
            // decimal IDs; for example node "7" becomes key 7. The SortedList makes them go in by
            // ascending ID, and its Add would throw on a duplicate, but slot IDs are distinct.
            m_valueCollection.Banners.Clear();
            SortedList<ushort, Banner> banners = new SortedList<ushort, Banner>();
            foreach (CNode node in addedNodes)
            {
                NodeInfo info = (NodeInfo)node.Tag;
                if (!info.IsSet)
                {
                    continue;
                }

                banners.Add(GuardedConvert.ToUInt16(node.ID, 10), info.Banner);
            }

            foreach (var pair in banners)
            {
                m_valueCollection.Banners.Add(pair.Key, pair.Value);
            }

            // Refreshes the thumbnails first, then marks the control changed so that SaveValues
            // will run.
            InitGUI();
            SetValueChanged();
        }
        //-------------------------------------------------------------------------
        private List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            // Any drop enables OK. Source nodes are assigned to consecutive slots starting at the
            // drop target: dropping three files on slot 4 fills 4, 5 and 6. Once the slot number
            // has no node, for example 11, the remaining sources are ignored. With no destination
            // node, destID stays -1 and every source is ignored.
            if (m_editDlg == null)
            {
                return null;
            }

            m_editDlg.ButtonOK.Enabled = true;

            List<DragDropHandleNodesResult> results = new List<DragDropHandleNodesResult>();


            int destID = -1;

            if (e.DestinationNode != null)
            {
                destID = GuardedConvert.ToUInt16(e.DestinationNode.ID, 10);
            }

            foreach (CNode sourceNode in e.SourceNodes)
            {
                DragDropHandleNodesResult result = new DragDropHandleNodesResult(sourceNode);
                results.Add(result);

                NodeInfo sInfo = (NodeInfo)sourceNode.Tag;

                #region target tree right
                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    NodeInfo dInfo = null;

                    if (e.DestinationNode != null)
                    {
                        dInfo = (NodeInfo)e.DestinationNode.Tag;
                    }

                    #region ID not valid
                    if (destID < 0)
                    {
                        result.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                    }
                    #endregion ID not valid
                    else
                    {
                        CNode exstNodeDest = e.DestinationTree.GetNode(destID.ToString());
                        if (exstNodeDest == null)
                        {
                            result.Result = DragDropHandleNodesResult.ResultEn.Ignore;
                        }
                        else
                        {
                            // The target slot is replaced with a set node carrying the source's
                            // banner. A source from the right tree has its slot reset to empty, so
                            // the banner moves. A source from the left tree is kept, so one file
                            // can fill several slots.
                            result.NewDestinationNode = CreateNodeTreeRight(destID.ToString(), sInfo.Banner != null, sInfo.Banner);
                            result.ReplaceDestinationNode = exstNodeDest;

                            // Source schon vorhanden (von Right-Tree).
                            if (e.SourceTree.Name == "TreeControlRight")
                            {
                                // Source exists.
                                ushort srcID = GuardedConvert.ToUInt16(sourceNode.ID, 10);
                                result.NewSourceNode = CreateNodeTreeRight(srcID.ToString(), false, null);
                                result.ReplaceSourceNode = sourceNode;
                            }
                            // Source wird von lefTree gezogen.
                            else
                            {
                                result.RemoveSourceNode = false;
                            }

                            destID++;
                        }
                    }
                }
                #endregion target tree right
                else
                {
                    // A drop into the left tree can only come from the right tree, and it
                    // unassigns the slot by resetting it to an empty node with the same ID.
                    ushort srcID = GuardedConvert.ToUInt16(sourceNode.ID, 10);
                    result.NewSourceNode = CreateNodeTreeRight(srcID.ToString(), false, null);
                    result.ReplaceSourceNode = sourceNode;
                }
            }

            return results;
        }
        //-------------------------------------------------------------------------
        private void Editor_treeKeyUp(DoubleTreeEditor editor, DynTreeControl tree, KeyEventArgs e)
        {
            // Any key release enables OK, but only Delete in the right tree acts: it resets each
            // selected slot to empty while keeping its ID.
            if (m_editDlg == null)
            {
                return;
            }

            m_editDlg.ButtonOK.Enabled = true;

            if (e.KeyCode != Keys.Delete)
            {
                return;
            }
            if (tree.Name != "TreeControlRight")
            {
                return;
            }

            // Reset all selected right nodes to "none".
            List<CNode> nodes = tree.GetSelectedNodes();
            foreach (CNode node in nodes)
            {
                CNode newNode = CreateNodeTreeRight(node.ID, false, null);
                tree.ReplaceNode(node, newNode);
            }

        }
        //-------------------------------------------------------------------------
        private void Editor_buttonClick(DoubleTreeEditor editor, DynTreeControl tree, string buttonID)
        {
            // Starts at the stored folder or the drive root. On OK the folder is saved to the
            // application config and the list is reloaded into the tree that raised the event.
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = tr("Select directory:");
            if (!string.IsNullOrEmpty(m_imagePath))
            {
                folderDlg.SelectedPath = m_imagePath;
            }
            else
            {
                folderDlg.SelectedPath = "c:\\";
            }
            DialogResult result = folderDlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                m_imagePath = folderDlg.SelectedPath;
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Paths/CmBanner", m_imagePath);
                LoadImages(m_imagePath, tree);
            }
        }
        #endregion Edit
        //-------------------------------------------------------------------------
        protected override void OnValuesLoaded()
        {
            // The banner images are fetched only after the ID list has loaded; when they arrive,
            // OnBannersDownloaded rebuilds the GUI.
            base.OnValuesLoaded();

            // Trigger downloading...
            DownloadBanners();
        }
        //-------------------------------------------------------------------------
        protected override void OnBannersDownloaded()
        {
            InitGUI();
        }
        //-------------------------------------------------------------------------
        private void OnBannerImageClicked(IDynControl control, Keys keys)
        {
            // The control ID must have exactly two parts separated by '/'. The first part is
            // parsed as the decimal banner ID, so a first part "3" shows banner 3, and any other
            // shape is ignored.
            string[] ids = control.Info.ControlID.Split('/');
            if (ids.Length != 2)
            {
                return;
            }

            ShowBanner(GuardedConvert.ToUInt16(ids[0], 10));
        }
        #endregion InitGUI

        #region NodeInfo
        /// <summary>
        /// Tag stored on every node in both trees. IsSet marks an allocated slot and is the only
        /// thing Edit uses to decide what to keep. Banner is null for empty slots.
        /// </summary>
        public class NodeInfo
        {
            public NodeInfo(bool isSet, Banner banner)
            {
                IsSet = isSet;
                Banner = banner;
            }

            public bool IsSet;
            public Banner Banner;
        }
        #endregion NodeInfo
    }
}
