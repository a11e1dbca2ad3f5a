/*
 * A dialog that reads Project Assistant project files (*.bpassist) and imports the devices they
 * list into a configuration group chosen in the combo box. Browse adds one root tree node per
 * selected file. The first Import click, while the button reads "Decrypt", decrypts every file and
 * adds its devices as child nodes. The second click creates or moves the devices through
 * Step1_AddToDb, then runs ValidateImport and DeviceManager.LoadInitialValues, then CheckSeal. The
 * steps share m_projects, m_projectNodes and the cancellation source ts, and the button captions
 * act as the mode switch. Devices can be dragged between projects only after decryption and before
 * the import starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.CmAddDeviceToSystem;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    public class ProjectAssistantImport : IxdalinForm
    {
        /// <summary>
        /// OnCancel compares the cancel button's caption with these two strings, so the caption
        /// must be set from exactly these fields for the button to cancel or close.
        /// </summary>
        private static string cancelText = tr("Cancel");
        private static string closeText = tr("Close");

        /// <summary>
        /// Column captions and widths, in display order; other code reads the "Status" column by
        /// index 4, so inserting a header before it shifts that index.
        /// </summary>
        private static List<KeyValuePair<string, int>> treeHeaders = new List<KeyValuePair<string, int>>()
        {
            new KeyValuePair<string, int>("IP address", 18),
            new KeyValuePair<string, int>("Camera name", 20),
            new KeyValuePair<string, int>("MAC address", 15),
            new KeyValuePair<string, int>("Sealing", 20),
            new KeyValuePair<string, int>("Status", 20),
        };

#pragma warning disable IDE1006 // Naming Styles
        private static string OperationCanceled = tr("Operation canceled.");
        private static string CanNotCreate = tr("Can not create.");
        private static string Creating = tr("Creating...");
        private static string BrowseText = tr("Browse...");
        private static string DecryptText = tr("Decrypt");
        private static string ImportText = tr("Import");
        private static string Error = tr("Error");
        private static string TargetGroup = tr("Import to group:");
        private static string CreateSnapshot = tr("Create configuration backup after import");
        private static string CheckingSeal = tr("Checking seal...");
        private static string InvalidGroup = tr("Invalid group");
        private static string DiffrentMac = tr("Different MAC address");
        private static string Unreachable = tr("Unreachable");
        private static string NotAuth = tr("Not authenticated");
        private static string Finished = tr("Import finished");
        private static string RememberPassword = tr("Remember password");
        private static string InvalidPassword = tr("Invalid password");
        /// <summary>
        /// {0} is the file path and {1} the importer's error text; the result is shown in the
        /// failure message box.
        /// </summary>
        private static string FileImportErrorMessage = tr("File") + " {0}\n{1}";
        private static string ImportNotSuccessful = tr("Import not successful");
        private static string KeepProjectGroups = tr("Keep project file groups after import");
        private static string Done = tr("Import successful");
        /// <summary>
        /// {0} is the file path and {1} the error; ParseProjects writes the result into the project
        /// node's first cell.
        /// </summary>
        private static string OtherError = "[{0}] {1}";
        private static string MoveQuestion = tr("Move device to folder {0} ?");
        private static string CreatedText = tr("Created");
        private static string MovedText = tr("Moved to target group");
        private static string InvalidIP = tr("Invalid IP Address");
        private static string ConfiguredOverDHCP_macMissing = tr("Configured to use DHCP, insufficient data to resolve.");
        private static string ConfiguredOverDHCP_offline = tr("Configured to use DHCP, but currently unavailable.");
        private static string ConfiguredOverDHCP_scanoff = tr("Can't resolve due to disabled network scan.");
        private static string Exists = tr("Already exists");
        /// <summary>
        /// The file path is put in brackets in front of the translated text, so the root node still
        /// shows which file failed.
        /// </summary>
        private static string ProjectFileNotFound = "[{0}] " + tr("Project file not found.");
        private static string ProjectOperationCanelled = "[{0}] " + OperationCanceled;
        private static string StatusParsed = tr("Parsed");
        private static string SettingsBackup = tr("Import from Project Assistant application");
        private static string Files = tr("Project Assistant Application project files:");
        private static string PasswordRequired = tr("Password required");
        private static string PasswordForFile = tr("A password is required to decrypt Project Assistant Application file.") + "\n'{0}'";

        /// <summary>
        /// Every caption in the class goes through this helper with the fixed context
        /// "ProjectAssistantImport"; because it is a static method, the static field initializers
        /// above can call it.
        /// </summary>
        static string tr(string text) { return Translator.Translate("ProjectAssistantImport", text); }

        /// <summary>
        /// Only the Enabled and Broken texts contain a {0} placeholder, which is filled with a seal
        /// time; the other texts are used as they stand.
        /// </summary>
        internal static Dictionary<SoftwareSeal.SealStatus, string> SealStates = new Dictionary<SoftwareSeal.SealStatus, string>()
        {
            { SoftwareSeal.SealStatus.Disabled,tr("Disabled")},
            { SoftwareSeal.SealStatus.Enabled, tr("Enabled ({0})") },
            { SoftwareSeal.SealStatus.Broken, tr("Broken ({0})")},
            { SoftwareSeal.SealStatus.Unknown, tr("Not available")},
            { SoftwareSeal.SealStatus.Error, tr("Can't verify")},
            { SoftwareSeal.SealStatus.Reading, tr("Checking seal...")},
            { SoftwareSeal.SealStatus.Writing, tr("Creating...")},
        };

        /// <summary>
        /// Converts the raw seal timestamp with DeviceBackupData.GetSealTime and puts it into the
        /// "Enabled ({0})" text.
        /// </summary>
        internal static string GetValidSealMessage(uint sealDateTime)
        {
            return string.Format(SealStates[SoftwareSeal.SealStatus.Enabled], DeviceBackupData.GetSealTime(sealDateTime).ToString());
        }

        /// <summary>
        /// Relabels the buttons of a YesNoCancel message box: the Yes button reads "Yes for all",
        /// No reads "Yes" and Cancel reads "No". Step1_AddToDb maps the returned values back
        /// through the YesForAll, Yes and No fields.
        /// </summary>
        static Dictionary<DialogResult, String> ButtonsMapping = new Dictionary<DialogResult, string>()
        {
            {DialogResult.Yes,tr("Yes for all")},
            {DialogResult.No,tr("Yes")},
            {DialogResult.Cancel, tr("No")}
        };

#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// A single source created with the dialog; every async step reads its token, and OnCancel
        /// cancels it.
        /// </summary>
        private CancellationTokenSource ts = new CancellationTokenSource();
        /// <summary>
        /// Wraps m_comboBoxGroup and turns the group text chosen there into a ConfigInfo.
        /// </summary>
        private ConfigsList m_configsList;
        //Projects Folder --> TreeView;
        private Dictionary<string, DBControls.DBTreeListViewNode> m_projectNodes = new Dictionary<string, DBControls.DBTreeListViewNode>();

        //Devices
        private List<PaProject> m_projects = new List<PaProject>();
        /// <summary>
        /// Tree whose root nodes are projects (one per file) and whose child nodes are devices; the
        /// handlers below enforce that two-level shape.
        /// </summary>
        private DBControls.DBTreeListView m_tree = new DBControls.DBTreeListView(true, true);
        /// <summary>
        /// Set to true only after decryption and to false when the import starts; it gates
        /// dragging, dropping and renaming projects.
        /// </summary>
        private bool dragDropEnabled;

        /// <summary>
        /// Integer values of the DialogResult returned by the relabeled message box. For example,
        /// the user's "Yes" arrives as DialogResult.No because it sits on the No button.
        /// </summary>
        int YesForAll = (int)DialogResult.Yes;
        int Yes = (int)DialogResult.No;
        int No = (int)DialogResult.Cancel;

        /// <summary>
        /// Builds the dialog with the project area hidden, sets captions from the translated
        /// fields, and sets up the tree's columns, drag-and-drop handlers and cell editing.
        /// </summary>
        public ProjectAssistantImport(Control parent)
        {
            InitializeComponent();
            // Starts compact, showing only the file list and the buttons, until files are
            // decrypted.
            SetProjectsVisible(false);

            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

            IxdalinDialog.SetStartPosition(this);
            TopLevel = true;
            TopMost = true;

            CancelButton = m_cancel;
            m_groupLabel.Text = TargetGroup;
            m_createSnapshot.Text = CreateSnapshot;
            m_browse.Text = BrowseText;
            m_cancel.Text = closeText;
            // The import button starts in decrypt mode; OnImport checks this caption to choose
            // between parsing and importing.
            m_import.Text = DecryptText;
            m_keepProjects.Text = KeepProjectGroups;
            Text = tr("Project Assistant Import");
            m_filesLabel.Text = Files;
            m_cancel.DialogResult = DialogResult.Cancel;

            m_configsList = new ConfigsList(m_comboBoxGroup);

            //TreeComponenets
            m_tree.Dock = DockStyle.Fill;
            m_tree.DragDropEnabled = true;
            m_tree.ImageList = IconList.List;

            // Only the first header gets true for the last AddColumnHead argument.
            var first = true;
            foreach (var head in treeHeaders)
            {
                m_tree.AddColumnHead(head.Key, head.Value, false, first);
                first = false;
            }

            m_tree.BeforeNodeDragStart += TreeView_BeforeNodeDragStart;
            m_tree.BeforeNodeDrop += TreeView_BeforeNodeDrop;
            m_tree.NodeDragFeedback += TreeView_NodeDragFeedback;
            m_tree.AfterNodeDrop += TreeView_AfterNodeDrop;

            // Cell editing is switched on for the whole tree, but TreeView_BeforeCellEdit limits
            // it to project names.
            m_tree.CellEdit = true;
            m_tree.BeforeCellEdit += TreeView_BeforeCellEdit;
            m_tree.AfterCellEditComplete += TreeView_AfterCellEditComplete;

            m_treePanel.Controls.Add(m_tree);
        }

        /// <summary>
        /// Resizes the form for the two layouts. Hidden: the form height is the file list bottom
        /// plus one REM plus the button area. Visible: the label, combo box and tree panel are
        /// stacked under the file list, and the form height becomes three times the file list
        /// bottom plus the button area. At designer scale the file list bottom is 35 + 90 = 125, so
        /// the form is 375 pixels plus the button area.
        /// </summary>
        void SetProjectsVisible(bool visible)
        {
            if (!visible)
            {
                this.MinimumSize = Size = new System.Drawing.Size(MinW, (m_fileList.Bottom + Design.IxdalinStyle2018.WinUtil.REM_1) + (this.Height - m_cancel.Top));
            }
            else
            {
                m_groupLabel.Top = m_fileList.Bottom + WinUtil.REM_0_5;
                m_comboBoxGroup.Top = m_groupLabel.Bottom + WinUtil.REM_0_5;

                // The panel's anchor is cleared while the form height changes, so the resize does
                // not stretch or shift the panel; the anchor is restored afterwards.
                var orgAnchor = m_treePanel.Anchor;
                m_treePanel.Anchor = AnchorStyles.None;
                m_treePanel.Top = m_comboBoxGroup.Bottom + WinUtil.REM_0_5;

                // The button area is the distance from the cancel button's top to the form bottom
                // plus one REM; it is measured before the height changes.
                var buttonarea = Design.IxdalinStyle2018.WinUtil.REM_1 + (this.Height - m_cancel.Top);
                this.Height = m_fileList.Bottom * 3 + buttonarea;

                m_treePanel.Anchor = orgAnchor;

                // Top and height are set again after the anchor is restored, so the panel fills
                // the space between the combo box and the button area.
                m_treePanel.Top = m_comboBoxGroup.Bottom + WinUtil.REM_0_5;
                m_treePanel.Height = this.Height - buttonarea - Design.IxdalinStyle2018.WinUtil.REM_1 - m_treePanel.Top;

                // Locks the minimum height to the expanded layout, so the user cannot shrink the
                // form below it.
                this.MinimumSize = new System.Drawing.Size(MinW, this.Height);
            }

            m_treePanel.Visible = m_tree.Visible = m_comboBoxGroup.Visible = m_createSnapshot.Visible = m_groupLabel.Visible = m_keepProjects.Visible = visible;
        }

        /// <summary>
        /// Keeps the data in step with the tree: the dropped device moves from its old project's
        /// Devices list to the new one, so the import uses the new project's name for the target
        /// group. If no device in the old project owns the node, nothing changes.
        /// </summary>
        private void TreeView_AfterNodeDrop(object sender, DevComponents.AdvTree.TreeDragDropEventArgs e)
        {
            PaProject oldProject = GetProject(e.OldParentNode);
            PaProject newProject = GetProject(e.NewParentNode);

            PaDevice targetDevice = null;

            foreach (var d in oldProject.Devices)
            {
                if (d.TreeNode == e.Node)
                {
                    targetDevice = d;
                    break;
                }
            }

            if (targetDevice == null)
                return;

            oldProject.Devices.Remove(targetDevice);
            newProject.Devices.Add(targetDevice);
        }

        /// <summary>
        /// The cell's parent is the edited node; copying its text into PaProject.Name changes the
        /// group path GetTargetGroup builds when project groups are kept.
        /// </summary>
        private void TreeView_AfterCellEditComplete(object sender, DevComponents.AdvTree.CellEditEventArgs e)
        {
            DBControls.DBTreeListViewNode node = e.Cell.Parent as DBControls.DBTreeListViewNode;
            PaProject project = GetProject(node);
            if (project != null)
                project.Name = node.Text;
        }

        /// <summary>
        /// Matches either the node itself (a project node) or its parent (a device node) against
        /// each project's root node, so it works for both levels; it returns null when nothing
        /// matches.
        /// </summary>
        PaProject GetProject(DevComponents.AdvTree.Node node)
        {
            foreach (var p in m_projects)
            {
                if (p.TreeNode == node || p.TreeNode == node.Parent)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// A cell whose node has no parent belongs to a project root node, so only project names
        /// can be edited, and only while drag-and-drop is enabled.
        /// </summary>
        private void TreeView_BeforeCellEdit(object sender, DevComponents.AdvTree.CellEditEventArgs e)
        {
            //only Project name editable
            e.Cancel = e.Cell.Parent == null || e.Cell.Parent.Parent != null || dragDropEnabled == false;
        }

        /// <summary>
        /// The drop target must be a root (project) node, so devices can never be nested under
        /// other devices.
        /// </summary>
        private void TreeView_NodeDragFeedback(object sender, DevComponents.AdvTree.TreeDragFeedbackEventArgs e)
        {
            //only projects can be parents
            e.AllowDrop = e.ParentNode != null && e.ParentNode.Parent == null && dragDropEnabled;
        }

        /// <summary>
        /// Repeats the feedback rule at drop time and cancels any drop that does not land on a
        /// project node.
        /// </summary>
        private void TreeView_BeforeNodeDrop(object sender, DevComponents.AdvTree.TreeDragDropEventArgs e)
        {
            //Only projects or null/root can be new parents (only parent of projects are null)
            if (e.NewParentNode == null || e.NewParentNode.Parent != null || dragDropEnabled == false)
                e.Cancel = true;
        }

        /// <summary>
        /// Root nodes are projects and cannot be dragged; only device nodes with a parent can move.
        /// </summary>
        private void TreeView_BeforeNodeDragStart(object sender, DevComponents.AdvTree.AdvTreeNodeCancelEventArgs e)
        {
            //Only devices can be dragged
            if (e.Node.Parent == null || dragDropEnabled == false)
                e.Cancel = true;
        }

        //Buttons
        private void OnBrowseClick(object sender, EventArgs e)
        {
            // Every Browse resets to the compact layout and clears the tree, projects and node map
            // before the file dialog opens, even if the dialog is then cancelled.
            SetProjectsVisible(false);
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = Files + " (*.bpassist)|*.bpassist";
            fileDialog.FilterIndex = 1;
            fileDialog.Multiselect = true;
            fileDialog.RestoreDirectory = true;

            m_projectNodes.Clear();
            m_tree.ClearTree();
            m_projects.Clear();
            // Back to decrypt mode, so the next Import click parses the newly chosen files.
            m_import.Text = DecryptText;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                if (fileDialog.FileNames.Count() > 0)
                {
                    m_treePanel.Visible = true;
                    // Each selected path becomes a root node keyed by its full path in
                    // m_projectNodes; ParseProjects later goes through these keys.
                    m_fileList.Lines = fileDialog.FileNames;
                    string[] lines = m_fileList.Lines;
                    foreach (var line in lines)
                    {
                        DBControls.DBTreeListViewNode newNode = new DBControls.DBTreeListViewNode(line, line);
                        newNode.ImageIndex = IconList.getFolderIndex();
                        m_tree.AddNode(null, newNode);
                        m_projectNodes.Add(line, newNode);
                    }
                    m_import.Enabled = true;
                }
                else
                {
                    m_import.Enabled = false;
                }
            }
        }

        /// <summary>
        /// While an import runs, the caption is cancelText and the click only cancels the token;
        /// otherwise the caption is closeText and the click closes the dialog.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (m_cancel.Text == cancelText) ts.Cancel();
            if (m_cancel.Text == closeText) Close();
        }

        /// <summary>
        /// A two-phase handler chosen by the button caption: in decrypt mode it parses the files on
        /// the UI thread; otherwise it locks the controls and starts the import chain.
        /// </summary>
        private void OnImport(object sender, EventArgs e)
        {
            if (m_import.Text == DecryptText)
            {
                // ParseProjects posts its tree update with BeginInvoke, so the device nodes appear
                // only after this handler returns, by which time the layout is expanded and
                // dragging is enabled.
                ParseProjects();
                SetProjectsVisible(true);
                dragDropEnabled = true;
            }
            else
            {
                dragDropEnabled = false;

                m_browse.Enabled = false;
                m_comboBoxGroup.Enabled = false;
                m_import.Enabled = false;
                m_cancel.Text = cancelText;

                // Clears the statuses left by a previous run, because ValidateEntries and the
                // later steps skip devices already flagged as Error.
                foreach (var p in m_projects)
                {
                    foreach (var d in p.Devices)
                        d.ClearStatus();
                }

                var ci = m_configsList.GetConfigInfo(m_comboBoxGroup.Text);
                // Called on the UI thread, so it runs synchronously and refreshes the device
                // statuses before Step1_AddToDb reads them.
                ValidateEntries(this, new EventArgs());

                // Step1_AddToDb runs on the UI thread up to its first await, including any move
                // prompts. After all creation tasks finish, ValidateImport builds the list of
                // devices to load, and LoadInitialValues gets CheckSeal as its completion
                // callback.
                Step1_AddToDb(ci).ContinueWith(x => DeviceManager.LoadInitialValues(ValidateImport(ci), Resources.Devices.LoadInitialValuesMode.All, CheckSeal));
            }
        }

        /// <summary>
        /// Sorts each device after loading: Error devices are left alone, unknown or disconnected
        /// devices become "Unreachable", unauthenticated devices become "Not authenticated", and
        /// authenticated devices get a seal check that runs concurrently with the others.
        /// </summary>
        private async void CheckSeal(bool succeeded)
        {
            CancellationToken ct = ts.Token;
            List<Task> sealTasks = new List<Task>();
            List<IDevice> devices = new List<IDevice>();

            foreach (var p in m_projects)
            {
                foreach (var d in p.Devices)
                {
                    // A cancellation marks the device as an Error, so the status block below skips
                    // it.
                    if (ct.IsCancellationRequested)
                    {
                        d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, OperationCanceled);
                    }

                    RcppDevice devDM = DeviceManager.GetDeviceByUrlID(d.IP) as RcppDevice;
                    if (devDM != null)
                    {
                        // Replaces the name from the project file with the name the device manager
                        // reports.
                        d.CellInfo(ViewColumn.Name).Text = devDM.Name;
                    }

                    if (d.StatusFlag != DeviceStatusFlag.Error)
                    {
                        if (devDM == null || devDM.Status == DeviceStatus.Disconnected)
                        {
                            d.SetStatus(DeviceStatusFlag.Warn, CM_DeviceStatusIcon.Offline, Unreachable);
                            d.TreeNode.GetCellInfo(4).Text = Finished;
                        }
                        else if (devDM.Status != DeviceStatus.Authenticated)
                        {
                            d.SetStatus(DeviceStatusFlag.Locked, CM_DeviceStatusIcon.Online, NotAuth);
                            d.TreeNode.GetCellInfo(4).Text = Finished;
                        }
                        else
                        {
                            devices.Add(devDM);
                            d.SetStatus(DeviceStatusFlag.None, CM_DeviceStatusIcon.Online, null);
                            d.TreeNode.GetCellInfo(4).Text = CheckingSeal;

                            sealTasks.Add(CheckSealForDevice(d, devDM));
                        }
                    }
                }
            }

            // If any seal task throws, every device not already in Error gets that exception's
            // message.
            try
            {
                await Task.WhenAll(sealTasks);
            }
            catch (Exception ex)
            {
                foreach (var p in m_projects)
                {
                    foreach (var d in p.Devices)
                    {
                        if (d.StatusFlag != DeviceStatusFlag.Error)
                        {
                            d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Online, ex.Message);
                        }
                    }
                }
            }

            // The UI update is posted only while the form still exists, because this callback can
            // finish after the dialog was closed.
            if (IsHandleCreated && !IsDisposed && !Disposing)
            {
                BeginInvoke(new Action(() =>
                {
                    m_cancel.Text = closeText;

                    // The backup dialog opens only for authenticated devices, and only when the
                    // snapshot box is checked.
                    if (m_createSnapshot.Checked && m_projects.Count > 0 && devices.Count > 0)
                    {
                        new DownloadToRepoDialog(devices, SettingsBackup, false).ShowDialog();
                    }
                }));
            }
        }

        /// <summary>
        /// A seal is checked only when the project file recorded both a nonzero seal date and a
        /// nonzero random value; otherwise the text stays "Not available". The device's live seal
        /// counts as valid only if it is Enabled and its random value equals the project's value.
        /// </summary>
        private async Task CheckSealForDevice(PaDevice dev, RcppDevice devDM)
        {
            CancellationToken ct = ts.Token;
            string status = SealStates[SoftwareSeal.SealStatus.Unknown];
            if (dev.SealDateTime != 0 && dev.SealRandom != 0)
            {
                status = SealStates[SoftwareSeal.SealStatus.Reading];

                SoftwareSeal seal = new SoftwareSeal(devDM);

                try
                {
                    await seal.GetSealStatus(ct);

                    if (seal.Status == SoftwareSeal.SealStatus.Error)
                    {
                        status = SealStates[SoftwareSeal.SealStatus.Error];
                    }
                    else if (seal.Status != SoftwareSeal.SealStatus.Enabled || seal.SealData.SealRandom != dev.SealRandom)
                    {
                        // A broken seal shows the date recorded in the project file, not the date
                        // read from the device.
                        status = string.Format(SealStates[SoftwareSeal.SealStatus.Broken], DeviceBackupData.GetSealTime(dev.SealDateTime));
                    }
                    else
                    {
                        // A valid seal shows the timestamp read from the device.
                        status = GetValidSealMessage(seal.SealData.SealSetTimestamp);
                    }
                }
                catch (Exception ex)
                {
                    // After cancellation the exception's own message is shown; any other failure
                    // is reported as "Not available".
                    if (ct.IsCancellationRequested)
                        status = ex.Message;
                    else
                        status = SealStates[SoftwareSeal.SealStatus.Unknown];
                }
            }

            dev.CellInfo(ViewColumn.Sealing).Text = status;
            // The Sealing column is written in every case, and the Status column ends as either
            // "Operation canceled." or "Import finished".
            dev.CellInfo(ViewColumn.Status).Text = ct.IsCancellationRequested ? OperationCanceled : Finished;
        }

        private void ShowError(string message)
        {
            // Marshals to the UI thread, so the message box can be requested from worker threads.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowError(message)));
            }
            else
            {
                TopMostMessageBox.Show(message, Error);
            }
        }

        /// <summary>
        /// Yields the empty password first, then every password stored in the vault under the
        /// Project Assistant key. The sequence is lazy, so callers materialize it once.
        /// </summary>
        IEnumerable<string> GetPasswords()
        {
            yield return string.Empty;

            foreach (var p in PasswordVault.GetAll(PasswordVault.Keys.ProjectAssistantApp))
                yield return p.Password;
        }

        /// <summary>
        /// Decrypts each file in turn. A missing file gets a "not found" label. After the user
        /// cancels or aborts, the remaining files are labelled cancelled. Otherwise every known
        /// password is tried first, and the user is prompted only if none of them works.
        /// </summary>
        protected void ParseProjects()
        {
            PAImporter importer = new PAImporter();
            m_projects.Clear();

            string password = string.Empty;
            DialogResult retry = DialogResult.None;
            int validCount = 0;
            // A list, so passwords typed for one file are appended and tried automatically for the
            // files after it.
            var passwords = GetPasswords().ToList();

            foreach (var file in m_projectNodes.Keys)
            {
                var node = m_projectNodes[file];
                var ci = node.GetCellInfo(0);
                if (!System.IO.File.Exists(file))
                {
                    ci.Text = string.Format(ProjectFileNotFound, file);
                    continue;
                }

                // retry carries the last dialog result over from earlier files; a Cancel or Abort
                // there stops work on every later file.
                if (retry == DialogResult.Cancel || retry == DialogResult.Abort)
                {
                    ci.Text = string.Format(ProjectOperationCanelled, file);
                    continue;
                }

                XmlDocument xml = null;
                string error = null;
                PAImporter.PAImportResult res = PAImporter.PAImportResult.None;

                // res keeps the result of the last attempt; the loop stops at the first password
                // that yields both Success and an XML document.
                foreach (var pass in passwords)
                {
                    res = importer.Import(file, pass, out xml, out error);
                    if (res == PAImporter.PAImportResult.Success && xml != null)
                    {
                        PaProject project = new PaProject(xml, file, node);
                        ci.Text = project.Name;
                        m_projects.Add(project);
                        validCount++;
                        break;
                    }
                }

                if (res == PAImporter.PAImportResult.Success)
                    continue;

                retry = DialogResult.None;
                bool bretry = true;

                while (bretry)
                {
                    error = string.Empty;
                    // The prompt names the file without its extension and offers a checkbox for
                    // remembering the password.
                    var pwd = new StringInputDialog(string.Empty, string.Format(PasswordForFile, System.IO.Path.GetFileNameWithoutExtension(file)), PasswordRequired, this);
                    pwd.PasswordChar = '*';
                    pwd.CheckBox.Visible = true;
                    pwd.CheckBox.Text = RememberPassword;
                    // Closing the prompt without OK counts as a cancel, which also skips the files
                    // that follow.
                    if (pwd.ShowDialog() != DialogResult.OK)
                    {
                        error = OperationCanceled;
                        retry = DialogResult.Cancel;
                        break;
                    }

                    password = pwd.Value;
                    passwords.Add(password);

                    if (pwd.CheckBox.Checked)
                    {
                        // The password is stored as soon as the box is checked, before the import
                        // has shown whether it works.
                        PasswordVault.Append(PasswordVault.Keys.ProjectAssistantApp, new NetworkCredential(string.Empty, password));
                    }

                    res = importer.Import(file, password, out xml, out error);

                    // "!string.IsNullOrEmpty(error) == false" is true when error is null or empty,
                    // so here success also requires that the importer reported no error text.
                    if (res == PAImporter.PAImportResult.Success && !string.IsNullOrEmpty(error) == false && xml != null)
                    {
                        PaProject project = new PaProject(xml, file, node);
                        ci.Text = project.Name;
                        m_projects.Add(project);
                        retry = DialogResult.OK;
                        validCount++;
                        bretry = false;
                        continue;
                    }
                    else
                    {
                        // A decryption error shows "Invalid password"; any other failure shows the
                        // file path and the error. Retry loops back to the prompt, Abort also
                        // stops later files, and Ignore ends the loop for this file only.
                        retry = TopMostMessageBox.Show(res == PAImporter.PAImportResult.DecryptionError ? InvalidPassword : string.Format(FileImportErrorMessage, file, error), ImportNotSuccessful, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning);
                        if (retry != DialogResult.Retry)
                            bretry = false;

                        continue;
                    }
                }

                // Whatever error remains (including the cancel text) is written into the project
                // node in place of its name.
                if (string.IsNullOrEmpty(error) == false)
                {
                    ci.Text = string.Format(OtherError, file, error);
                    continue;
                }
            }

            // Posted to the message queue, so the tree update runs after the current UI event. The
            // button switches to "Import" only if at least one file was decrypted.
            BeginInvoke(new Action(() =>
            {
                AddDeviceNodes();
                if (validCount > 0)
                    m_import.Text = ImportText;
            }));
        }

        /// <summary>
        /// Attaches each parsed device node under its project node, runs validation so the statuses
        /// show, then enables import and expands the tree.
        /// </summary>
        protected void AddDeviceNodes()
        {
            foreach (PaProject p in m_projects)
            {
                foreach (PaDevice d in p.Devices)
                {
                    m_tree.AddNode(p.TreeNode, d.TreeNode);
                }
            }
            ValidateEntries(this, new EventArgs());
            m_import.Enabled = true;
            m_tree.ExpandAll();
        }

        /// <summary>
        /// Builds the group path in the target configuration. For example, path "Site&gt;Floor1"
        /// with "keep project groups" checked and project "Lobby" gives "Site&gt;Floor1&gt;Lobby",
        /// which is then converted by ConfigsList.GetDbFormat.
        /// </summary>
        string GetTargetGroup(ConfigInfo ci, string projectName)
        {
            string path = ci.Path;
            if (m_keepProjects.Checked)
            {
                path += ">" + projectName;
            }
            return ConfigsList.GetDbFormat(path);
        }

        /// <summary>
        /// Runs when the group selection changes, after parsing and before import. It re-checks
        /// every device that is not already in Error against the chosen group and the device
        /// manager.
        /// </summary>
        private void ValidateEntries(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ValidateEntries(sender, e)));
                return;
            }

            ConfigsList.SetListStyle(m_comboBoxGroup);

            if (m_configsList == null)
                return;

            var ci = m_configsList.GetConfigInfo(m_comboBoxGroup.Text);

            foreach (PaProject p in m_projects)
            {
                foreach (PaDevice d in p.Devices)
                {
                    // An Error set earlier survives re-validation; OnImport clears statuses before
                    // it calls this method.
                    if (d.StatusFlag == DeviceStatusFlag.Error)
                        continue;

                    d.StatusFlag = DeviceStatusFlag.None;
                    d.CellInfo(ViewColumn.Status).Text = string.Empty;

                    // A DHCP device can only be resolved through its MAC address in the device
                    // manager. When a match is found, the device's IP is replaced with the URL ID
                    // found there.
                    if (d.OverDHCP)
                    {
                        if (string.IsNullOrEmpty(d.MAC))
                        {
                            d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, ConfiguredOverDHCP_macMissing);
                            continue;
                        }

                        var ddata = DeviceManager.GetDeviceByMacAddress(d.MAC);

                        if (ddata == null)
                        {
                            // When no device matches, the message says whether the cause is the
                            // disabled continuous network scan or the device simply being offline.
                            if (Settings.Settings.ContinuousNetworkScan == false)
                            {
                                d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, ConfiguredOverDHCP_scanoff);
                                continue;
                            }

                            d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, ConfiguredOverDHCP_offline);
                            continue;
                        }
                        else
                        {
                            d.IP = ddata.URL.ID;
                        }
                    }

                    // An empty IP flags an Error, but the lookups below still run with the empty
                    // value.
                    if (string.IsNullOrEmpty(d.IP))
                    {
                        d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, InvalidIP);
                    }

                    // A device already in the target configuration only gets "Already exists" as
                    // status text; its flag is unchanged, so Step1_AddToDb still handles it.
                    var existing = ci.SystemConfig.GetDeviceByUrlID(d.IP);
                    if (existing != null)
                    {
                        d.CellInfo(ViewColumn.Status).Text = Exists;
                    }

                    var devData = DeviceManager.GetDeviceByUrlID(d.IP);
                    if (devData != null)
                    {
                        d.CellInfo(ViewColumn.Name).Text = devData.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through each device not in Error. If it already exists in the target configuration,
        /// it is left alone when its group matches, or moved after a prompt when the group differs.
        /// If it does not exist, a CreateDevice task is started. All creations run concurrently and
        /// are awaited together.
        /// </summary>
        protected async Task Step1_AddToDb(ConfigInfo ci)
        {
            CancellationToken ct = ts.Token;

            bool yesForAll = false;

            List<Task> cretaeTasks = new List<Task>();

            foreach (PaProject p in m_projects)
            {
                foreach (PaDevice d in p.Devices)
                {
                    // After cancellation each remaining device is marked as an Error and then
                    // skipped by the check below.
                    if (ct.IsCancellationRequested)
                    {
                        d.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, OperationCanceled);
                    }

                    if (d.StatusFlag == DeviceStatusFlag.Error)
                        continue;

                    var existing = ci.SystemConfig.GetDeviceByUrlID(d.IP);
                    if (existing != null)
                    {
                        var targetGroup = GetTargetGroup(ci, p.Name);

                        //Attention! compare only original group, trimming not toke into account
                        if (existing.Group == targetGroup)
                        {
                            d.SetStatus(DeviceStatusFlag.Warn, CM_DeviceStatusIcon.Offline, Exists);
                        }
                        else
                        {
                            // Once "Yes for all" is chosen, the rest of the loop moves devices
                            // without asking.
                            DialogResult dlgResult = DialogResult.None;
                            if (yesForAll)
                            {
                                dlgResult = DialogResult.Yes;
                            }
                            else
                            {
                                using (new CustomDialogButtons(this, ButtonsMapping))
                                {
                                    dlgResult = TopMostMessageBox.Show(string.Format(SCUtil.s_alreadyInDatabase, d.IP, ci.SystemConfig.ID) + "\n" + string.Format(MoveQuestion, targetGroup.Replace("|", " > ")), SCUtil.s_warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                                }
                                if ((int)dlgResult == YesForAll)
                                {
                                    dlgResult = DialogResult.Yes;
                                    yesForAll = true;
                                }
                                else if ((int)dlgResult == Yes)
                                {
                                    dlgResult = DialogResult.Yes;
                                }
                                else if ((int)dlgResult == No)
                                {
                                    dlgResult = DialogResult.No;
                                }
                            }

                            // Every answer except the mapped "No" moves the device to the target
                            // group and calls Sync on it.
                            if (dlgResult != DialogResult.No)
                            {
                                existing.Group = targetGroup;
                                existing.Sync();
                                d.SetStatus(DeviceStatusFlag.Warn, CM_DeviceStatusIcon.Offline, MovedText);
                            }
                        }
                    }
                    else
                    {
                        d.SetStatus(DeviceStatusFlag.None, CM_DeviceStatusIcon.Offline, null);
                        d.TreeNode.GetCellInfo(4).Text = Creating;
                        cretaeTasks.Add(CreateDevice(d, ci, p.Name, ct));
                    }
                }
            }

            // Failures are swallowed here because CreateDevice already writes a status for each
            // device.
            try
            {
                await Task.WhenAll(cretaeTasks);
            }
            catch (Exception)
            {
                // nothing to do
            }
        }

        /// <summary>
        /// Runs after creation. It checks that each device now exists in the configuration,
        /// collects the device-manager devices to load, and flags a wrong group as an Error or a
        /// differing MAC as a Warn.
        /// </summary>
        private List<IDevice> ValidateImport(ConfigInfo ci)
        {
            CancellationToken ct = ts.Token;
            List<IDevice> devs = new List<IDevice>(); ;

            foreach (PaProject p in m_projects)
            {
                foreach (PaDevice d in p.Devices)
                {
                    CM_DeviceStatusIcon device_status = CM_DeviceStatusIcon.Offline;

                    if (ct.IsCancellationRequested)
                    {
                        d.SetStatus(DeviceStatusFlag.Error, device_status, OperationCanceled);
                    }

                    if (d.StatusFlag == DeviceStatusFlag.Error)
                        continue;

                    var existing = ci.SystemConfig.GetDeviceByUrlID(d.IP);
                    if (existing == null)
                    {
                        // A device that should have been created or moved but is missing from the
                        // configuration ends as an Error.
                        d.SetStatus(DeviceStatusFlag.Error, device_status, tr("Not created"));
                        continue;
                    }

                    var devData = DeviceManager.GetDeviceByUrlID(d.IP);
                    var rcppDev = devData as RcppDevice;
                    if (devData != null)
                    {
                        if (devData.StatusAvailable)
                            device_status = CM_DeviceStatusIcon.Online;

                        // The device is added to the load list before the group check, so a device
                        // with an invalid group is still loaded.
                        devs.Add(devData);
                    }

                    //Attention! compare only original group, trimming not toke into account
                    if (existing.Group != GetTargetGroup(ci, p.Name))
                    {
                        d.SetStatus(DeviceStatusFlag.Error, device_status, InvalidGroup);
                        continue;
                    }

                    // MACs are compared on letters and digits only, ignoring case. For example,
                    // "00:1A-2b" and "001a2B" both reduce to the same six characters and count as
                    // equal.
                    string exstMac = new string(existing.MAC.Where(c => char.IsLetterOrDigit(c)).ToArray());
                    string newMac = new string(d.MAC.Where(c => char.IsLetterOrDigit(c)).ToArray());

                    if (exstMac.Equals(newMac, StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        d.SetStatus(DeviceStatusFlag.Warn, device_status, DiffrentMac);
                    }
                }
            }

            return devs;
        }

        /// <summary>
        /// Creates device and inits its data in db respectively in system
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ci"></param>
        /// <param name="projectName"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task<PaDevice> CreateDevice(PaDevice device, ConfigInfo ci, string projectName, CancellationToken ct)
        {
            // Step1_AddToDb passes ts.Token as ct, so token and ct come from the same source;
            // token is read only to choose the status text after a failure.
            CancellationToken token = ts.Token;
            // Starts at zero with a maximum of one, so it works as a one-shot signal that the
            // creator's finished callback releases.
            SemaphoreSlim sem = new SemaphoreSlim(0, 1);
            string catalogPath = ci.Path;
            // The CSV-style device carries the IP, the target group path and the password from the
            // project file.
            CsvDevice csvDev = CsvDevice.Create(device.IP, GetTargetGroup(ci, projectName), device.Password);

            csvDev.InitDeviceCreator(true, ci.SystemConfig.ID);
            SetDeviceCreator(csvDev.DeviceCreator, ci);

            // The handler is declared before it is assigned, so the lambda can unsubscribe itself.
            CsvDevice.DeviceCreatorFinished a = null;
            a = (success) =>
            {
                if (success)
                {
                    device.SetStatus(DeviceStatusFlag.None, CM_DeviceStatusIcon.Offline, CreatedText);
                }
                else
                {
                    device.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, CanNotCreate);
                }

                csvDev.deviceCreatorFinished -= a;

                //Release
                if (sem.CurrentCount == 0)
                    sem.Release();
            };

            csvDev.deviceCreatorFinished += a;
            csvDev.DeviceCreator.Start();

            try
            {
                // Waits until the creator reports back or the token is cancelled; cancellation
                // throws and is handled in the catch block.
                await sem.WaitAsync(ct);
            }
            catch
            {
                string status = CanNotCreate;
                if (token.IsCancellationRequested)
                    status = OperationCanceled;

                // Unsubscribes, so a late callback cannot overwrite the failure status written
                // next.
                csvDev.deviceCreatorFinished -= a;
                device.SetStatus(DeviceStatusFlag.Error, CM_DeviceStatusIcon.Offline, status);
            }

            return device;
        }

        /// <summary>
        /// Designer-sized pixels scaled by the form's auto-scale factor and WinScale, then
        /// truncated. For example, a width of 910 with a combined factor of 1.25 gives 1137.5,
        /// stored as 1137.
        /// </summary>
        int MinH { get { return (int)(290.0f * AutoScaleFactor.Height * Design.IxdalinStyle2018.Scale.WinScale); } }
        int MinW { get { return (int)(910.0f * AutoScaleFactor.Width * Design.IxdalinStyle2018.Scale.WinScale); } }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label m_filesLabel;
        private TextBox m_fileList;
        private Design.IxdalinStyle2018.Button m_browse;
        private Design.IxdalinStyle2018.Button m_cancel;
        private Design.IxdalinStyle2018.Button m_import;
        private Label m_groupLabel;
        private ComboBox m_comboBoxGroup;
        /// <summary>
        /// Holds m_tree, which the constructor docks into it; its visibility follows
        /// SetProjectsVisible.
        /// </summary>
        private Panel m_treePanel;
        private CheckBox m_createSnapshot;
        private CheckBox m_keepProjects;

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container; controls added to the form are disposed by the base
            // class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_filesLabel = new System.Windows.Forms.Label();
            this.m_fileList = new System.Windows.Forms.TextBox();
            this.m_browse = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_cancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_import = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_groupLabel = new System.Windows.Forms.Label();
            this.m_comboBoxGroup = new System.Windows.Forms.ComboBox();
            this.m_treePanel = new System.Windows.Forms.Panel();
            this.m_createSnapshot = new System.Windows.Forms.CheckBox();
            this.m_keepProjects = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_filesLabel
            // 
            this.m_filesLabel.AutoSize = true;
            this.m_filesLabel.Location = new System.Drawing.Point(13, 13);
            this.m_filesLabel.Name = "m_filesLabel";
            this.m_filesLabel.Size = new System.Drawing.Size(165, 13);
            this.m_filesLabel.TabIndex = 0;
            this.m_filesLabel.Text = "Project Assistant app project files:";
            // 
            // m_fileList
            // 
            this.m_fileList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_fileList.Location = new System.Drawing.Point(13, 35);
            this.m_fileList.Multiline = true;
            this.m_fileList.Name = "m_fileList";
            this.m_fileList.ReadOnly = true;
            this.m_fileList.Size = new System.Drawing.Size(679, 90);
            this.m_fileList.TabIndex = 1;
            // 
            // m_browse
            // 
            this.m_browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_browse.Location = new System.Drawing.Point(698, 35);
            this.m_browse.Name = "m_browse";
            this.m_browse.Size = new System.Drawing.Size(150, 23);
            this.m_browse.TabIndex = 2;
            this.m_browse.Text = "Browse...";
            this.m_browse.UseVisualStyleBackColor = true;
            this.m_browse.Click += new System.EventHandler(this.OnBrowseClick);
            // 
            // m_cancel
            // 
            this.m_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancel.Location = new System.Drawing.Point(698, 256);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(150, 23);
            this.m_cancel.TabIndex = 4;
            this.m_cancel.Text = "Close";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new System.EventHandler(this.OnCancel);
            // 
            // m_import
            // 
            this.m_import.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_import.Enabled = false;
            this.m_import.Location = new System.Drawing.Point(542, 256);
            this.m_import.Name = "m_import";
            this.m_import.Size = new System.Drawing.Size(150, 23);
            this.m_import.TabIndex = 5;
            this.m_import.Text = "Import";
            this.m_import.UseVisualStyleBackColor = true;
            this.m_import.Click += new System.EventHandler(this.OnImport);
            // 
            // m_groupLabel
            // 
            this.m_groupLabel.AutoSize = true;
            this.m_groupLabel.Location = new System.Drawing.Point(13, 136);
            this.m_groupLabel.Name = "m_groupLabel";
            this.m_groupLabel.Size = new System.Drawing.Size(39, 13);
            this.m_groupLabel.TabIndex = 7;
            this.m_groupLabel.Text = "Group:";
            // 
            // m_comboBoxGroup
            // 
            this.m_comboBoxGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboBoxGroup.FormattingEnabled = true;
            this.m_comboBoxGroup.Location = new System.Drawing.Point(13, 159);
            this.m_comboBoxGroup.Name = "m_comboBoxGroup";
            this.m_comboBoxGroup.Size = new System.Drawing.Size(679, 21);
            this.m_comboBoxGroup.Sorted = true;
            this.m_comboBoxGroup.TabIndex = 8;
            this.m_comboBoxGroup.SelectedIndexChanged += new System.EventHandler(this.ValidateEntries);
            // 
            // m_treePanel
            // 
            this.m_treePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_treePanel.Location = new System.Drawing.Point(13, 196);
            this.m_treePanel.Name = "m_treePanel";
            this.m_treePanel.Size = new System.Drawing.Size(835, 42);
            this.m_treePanel.TabIndex = 9;
            this.m_treePanel.Visible = false;
            // 
            // m_createSnapshot
            // 
            this.m_createSnapshot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_createSnapshot.AutoSize = true;
            this.m_createSnapshot.Location = new System.Drawing.Point(13, 243);
            this.m_createSnapshot.Name = "m_createSnapshot";
            this.m_createSnapshot.Size = new System.Drawing.Size(103, 17);
            this.m_createSnapshot.TabIndex = 10;
            this.m_createSnapshot.Text = "Create snapshot";
            this.m_createSnapshot.UseVisualStyleBackColor = true;
            // 
            // m_keepProjects
            // 
            this.m_keepProjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_keepProjects.AutoSize = true;
            this.m_keepProjects.Checked = true;
            this.m_keepProjects.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_keepProjects.Location = new System.Drawing.Point(12, 262);
            this.m_keepProjects.Name = "m_keepProjects";
            this.m_keepProjects.Size = new System.Drawing.Size(192, 17);
            this.m_keepProjects.TabIndex = 11;
            this.m_keepProjects.Text = "Keep project file groups after import";
            this.m_keepProjects.UseVisualStyleBackColor = true;
            // 
            // ProjectAssistantImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(857, 286);
            this.Controls.Add(this.m_keepProjects);
            this.Controls.Add(this.m_createSnapshot);
            this.Controls.Add(this.m_treePanel);
            this.Controls.Add(this.m_comboBoxGroup);
            this.Controls.Add(this.m_groupLabel);
            this.Controls.Add(this.m_import);
            this.Controls.Add(this.m_cancel);
            this.Controls.Add(this.m_browse);
            this.Controls.Add(this.m_fileList);
            this.Controls.Add(this.m_filesLabel);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(2000, 2000);
            this.MinimizeBox = false;
            this.Name = "ProjectAssistantImport";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Project Assistant Import";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
