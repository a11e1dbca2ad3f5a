/*
 * Displays the progress of a basic iSCSI storage setup. OnLoad starts the setup by handing this
 * form to IIscsiConfig.DoSetup, and the setup reports back through the public methods. AddTreeNode
 * adds one row per step. SetProgressInfo changes a row's status text, AddOutput appends detail
 * lines, SetStatusLabelText fills the status box and SetStatus finishes the run. Except for
 * AddTreeNode, these methods do nothing before the window handle exists, and when called off the
 * UI thread they queue their work there with BeginInvoke. The single button acts as Abort, which
 * raises AbortSetup, until SetStatus(Finished) turns it into Close.
 */
using Britetec.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;
using ButtonX = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
using TreeNode = Britetec.Forms.TreeNode;

namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// Shows the progress of the basic storage configuration.
    /// </summary>
    /// application window for basic storage configuration
    public class StorageResourceBaseConfigOutput : System.Windows.Forms.Form
    {
        private IIscsiConfig m_conf;
        private short m_raidType;
        private int m_lunCountOrSize;
        private int m_targetSpareDisks;
        private StorageValidation m_validator;
        /// <summary>
        /// Sent with SB_BOTTOM in AddOutputSync so the newest detail line stays in view.
        /// </summary>
        private const int WM_VSCROLL = 0x115; // 277  Vertical scroll
        private const int SB_BOTTOM = 7; // Scrolls to the bottom

        /// <summary>
        /// Signature for subscribers to the 'Abort' event.
        /// </summary>
        public delegate void AbortSetupEvent();

        /// <summary>
        /// Informs subscribers if the 'Abort' button has been pressed.
        /// </summary>
        public event AbortSetupEvent AbortSetup;

        /// <summary>
        /// Platform independent value for status of setup stepts.
        /// </summary>
        public enum Status : int { working = 0, finished = 1, pending = 2, error = 3 }

        /// <summary>
        /// Index for the progress column.
        /// </summary>
        public const int PROGRESSCOL = 2;

        /// <summary>
        /// Translated status and caption texts.
        /// </summary>
        public string m_text_working;
        public string m_text_finished;
        public string m_text_pending;
        public string m_text_error;
        public string m_text_headLine;
        public string m_text_abort;
        public string m_text_close;

        /// <summary>
        /// Alters the headline, which needs an ip address.
        /// </summary>
        public string IP
        {
            set
            {
                // The title is rebuilt from m_text_headLine on every set, so setting the IP twice
                // does not stack two addresses.
                this.Text = m_text_headLine + " " + value;
            }
        }

        /// <summary>
        /// The class name is the translation context, so every text of this form is looked up under
        /// the same key.
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("StorageResourceBaseConfigOutput", text);
        }

        /// <summary>
        /// The arguments are only stored here and passed unchanged to DoSetup in OnLoad; nothing is
        /// validated.
        /// </summary>
        public StorageResourceBaseConfigOutput(IIscsiConfig conf, int lunCountOrSize, short raidType, int targetSpareDisks, StorageValidation validator)
        {
            //store the info
            m_conf = conf;
            m_lunCountOrSize = lunCountOrSize;
            m_raidType = raidType;
            m_targetSpareDisks = targetSpareDisks;
            m_validator = validator;

            //fill the status texts, so they're language dependent
            m_text_working = tr("Working");
            m_text_finished = tr("Finished");
            m_text_pending = tr("Pending");
            m_text_error = tr("Error");
            m_text_headLine = tr("Basic Configuration for iSCSI System");
            m_text_abort = tr("Abort");
            m_text_close = tr("Close");

            // Must be filled before InitializeComponent, because the tree view's constructor
            // receives these three column titles.
            m_tvHeader = new string[3];
            m_tvHeader[0] = tr("Step");
            m_tvHeader[1] = tr("Action");
            m_tvHeader[2] = tr("Status");

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.Icon = IconManager.CmIcon;
            this.BackColor = ColorScheme.DialogBackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = m_text_headLine;
            // The designer sets "Close", but the run starts in Abort mode; the click handler
            // decides what to do by comparing this text, so the text is the button's state.
            m_buttonCloseAbort.Text = m_text_abort;
            m_treeViewSteps.UseWindowsLookXP();

            m_treeViewSteps.View.LineHeight = 16;

            // m_tvNodes maps each step number to its row for SetProgressInfoSync; m_tvStatusText
            // maps Status as int to translated text, so an int status outside the four Status
            // values looks up null.
            m_tvNodes = new Hashtable();
            m_tvStatusText = new Hashtable();
            m_tvStatusText.Add((int)Status.error, m_text_error);
            m_tvStatusText.Add((int)Status.finished, m_text_finished);
            m_tvStatusText.Add((int)Status.pending, m_text_pending);
            m_tvStatusText.Add((int)Status.working, m_text_working);

            // Step text starts at 0, the action at 40, and the status column 100 pixels before the
            // right edge of the tree's width as it is at construction time.
            m_treeViewSteps.View.ColumnTabs[0] = 0;
            m_treeViewSteps.View.ColumnTabs[1] = 40;
            m_treeViewSteps.View.ColumnTabs[2] = m_treeViewSteps.Width - 100;
        }

        protected override void OnLoad(EventArgs e)
        {
            // The setup receives this form as its output target, so the callbacks below can only
            // reach a form that is loading or loaded.
            base.OnLoad(e);
            //after window is displayed start the setup.
            m_conf.DoSetup(m_lunCountOrSize, this, m_raidType, m_targetSpareDisks, m_validator);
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

        /// <summary>
        /// Used only to scroll the details box to its end.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_buttonCloseAbort = new ButtonX();
            m_statusLabel = new System.Windows.Forms.TextBox();
            m_tabControl = new System.Windows.Forms.TabControl();
            m_tabPageStatus = new System.Windows.Forms.TabPage();
            m_tabPageDetails = new System.Windows.Forms.TabPage();
            m_outputRichTextBox = new System.Windows.Forms.RichTextBox();
            m_treeViewSteps = new Britetec.Forms.MultiColumnTreeView(m_tvHeader);
            m_tabControl.SuspendLayout();
            m_tabPageDetails.SuspendLayout();
            SuspendLayout();
            // 
            // m_buttonCloseAbort
            // 
            m_buttonCloseAbort.FlatStyle = System.Windows.Forms.FlatStyle.System;
            m_buttonCloseAbort.Location = new System.Drawing.Point(624, 344);
            m_buttonCloseAbort.Name = "m_buttonCloseAbort";
            m_buttonCloseAbort.Size = new System.Drawing.Size(75, 23);
            m_buttonCloseAbort.TabIndex = 1;
            m_buttonCloseAbort.Text = "Close";
            m_buttonCloseAbort.Click += new System.EventHandler(this.m_buttonCloseAbort_Click);
            // 
            // m_statusLabel
            // 
            m_statusLabel.BackColor = System.Drawing.SystemColors.Control;
            m_statusLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_statusLabel.Location = new System.Drawing.Point(12, 344);
            m_statusLabel.Multiline = true;
            m_statusLabel.Name = "m_statusLabel";
            m_statusLabel.ReadOnly = true;
            m_statusLabel.Size = new System.Drawing.Size(m_buttonCloseAbort.Location.X - m_statusLabel.Location.X - 4, 39);
            m_statusLabel.TabIndex = 2;
            // 
            // m_tabControl
            // 
            m_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            m_tabControl.Controls.Add(m_tabPageStatus);
            m_tabControl.Controls.Add(m_tabPageDetails);
            m_tabControl.Location = new System.Drawing.Point(12, 12);
            m_tabControl.Name = "m_tabControl";
            m_tabControl.SelectedIndex = 0;
            m_tabControl.Size = new System.Drawing.Size(687, 326);
            m_tabControl.TabIndex = 3;
            // 
            // m_tabPageStatus
            // 
            m_tabPageStatus.Location = new System.Drawing.Point(4, 22);
            m_tabPageStatus.Name = "m_tabPageStatus";
            m_tabPageStatus.Padding = new System.Windows.Forms.Padding(3);
            m_tabPageStatus.Size = new System.Drawing.Size(679, 300);
            m_tabPageStatus.TabIndex = 0;
            m_tabPageStatus.Text = "Status";
            m_tabPageStatus.UseVisualStyleBackColor = true;
            // 
            // m_tabPageDetails
            // 
            m_tabPageDetails.Controls.Add(m_outputRichTextBox);
            m_tabPageDetails.Location = new System.Drawing.Point(4, 22);
            m_tabPageDetails.Name = "m_tabPageDetails";
            m_tabPageDetails.Padding = new System.Windows.Forms.Padding(3);
            m_tabPageDetails.Size = new System.Drawing.Size(679, 300);
            m_tabPageDetails.TabIndex = 1;
            m_tabPageDetails.Text = "Details";
            m_tabPageDetails.UseVisualStyleBackColor = true;
            // 
            // m_outputRichTextBox
            // 
            m_outputRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_outputRichTextBox.Location = new System.Drawing.Point(3, 3);
            m_outputRichTextBox.Name = "m_outputRichTextBox";
            m_outputRichTextBox.ReadOnly = true;
            m_outputRichTextBox.Size = new System.Drawing.Size(673, 294);
            m_outputRichTextBox.TabIndex = 0;
            m_outputRichTextBox.Text = "";
            // 
            // m_treeViewSteps
            // 
            m_treeViewSteps.ColIsIpAddress = null;
            m_treeViewSteps.Dock = System.Windows.Forms.DockStyle.Fill;
            m_treeViewSteps.Location = new System.Drawing.Point(0, 0);
            m_treeViewSteps.Name = "m_treeViewSteps";
            m_treeViewSteps.Size = new System.Drawing.Size(684, 302);
            m_treeViewSteps.TabIndex = 0;
            m_tabPageStatus.Controls.Add(m_treeViewSteps);
            // 
            // StorageResourceBaseConfigOutput
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(704, 382);
            ControlBox = false;
            Controls.Add(m_tabControl);
            Controls.Add(m_buttonCloseAbort);
            Controls.Add(m_statusLabel);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StorageResourceBaseConfigOutput";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            m_tabControl.ResumeLayout(false);
            m_tabPageDetails.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        /// <summary>
        /// Hashtable.Add throws ArgumentException when the same step number is registered twice,
        /// and in that case the node is not added to the tree.
        /// </summary>
        public void AddTreeNode(int WorkingStep, TreeNode node)
        {
            m_tvNodes.Add(WorkingStep, node);
            m_treeViewSteps.Nodes.Add(node);
        }

        /// <summary>
        /// Reads the tree's own node collection rather than m_tvNodes, so the argument is passed to
        /// Nodes.Item instead of being used as the key from AddTreeNode.
        /// </summary>
        public TreeNode getTreeNode(int WorkingStep)
        {
            return m_treeViewSteps.Nodes.Item(WorkingStep);
        }

        public void AddOutput(string line)
        {
            // Without a handle BeginInvoke cannot post, so early lines are dropped. BeginInvoke
            // does not wait, so the caller continues at once and the lines are applied on the UI
            // thread in the order they were posted.
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(new AddOutputDelegate(AddOutputSync), new object[] { line });
            else
                AddOutputSync(line);
        }

        private void AddOutputSync(string line)
        {
            // Every line is preceded by a newline, so the box begins with an empty line.
            m_outputRichTextBox.AppendText("\n" + line);
            SendMessage(m_outputRichTextBox.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero);
        }

        private delegate void AddOutputDelegate(string line);

        public void SetStatus(StatusType status)
        {
            // Same handle check and thread hand-off as AddOutput.
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(new SetStatusDelegate(SetStatusSync), new object[] { status });
            else
                SetStatusSync(status);
        }

        private void SetStatusSync(StatusType status)
        {
            // Only Finished has an effect. It switches the button to Close and enables it again,
            // because pressing Abort disabled it.
            if (status == StatusType.Finished)
            {
                m_buttonCloseAbort.Text = m_text_close;
                m_buttonCloseAbort.Enabled = true;
                m_buttonCloseAbort.Invalidate();
            }
        }

        private delegate void SetStatusDelegate(StatusType status);

        /// <summary>
        /// Sets the status text of the given step.
        /// </summary>
        public void SetProgressInfo(int step, int status)
        {
            // Same handle check and thread hand-off as AddOutput.
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(new SetProgressInfoDelegate(SetProgressInfoSync), new object[] { step, status });
            else
                SetProgressInfoSync(step, status);
        }

        private void SetProgressInfoSync(int step, int status)
        {
            // The step must have been registered with AddTreeNode, since the cast result is used
            // directly. Once a row shows the error text it is frozen: for example, Error followed
            // by Finished on step 3 leaves "Error".
            string oldStatus = ((TreeNode)(m_tvNodes[step])).GetText(StorageResourceBaseConfigOutput.PROGRESSCOL);
            if (oldStatus != m_text_error)
            {
                TreeNode tNode = ((TreeNode)(m_tvNodes[step]));
                // Removes a control held in the status column slot (index 2, PROGRESSCOL),
                // detaching it from its parent first, so the plain status text is shown instead.
                if (tNode.Controls != null && tNode.Controls.Length > 2 && tNode.Controls[2] != null)
                {
                    tNode.Controls[2].Parent = null;
                    tNode.Controls[2] = null;
                }
                tNode.SetText(StorageResourceBaseConfigOutput.PROGRESSCOL, (string)(m_tvStatusText[status]));
                // Forces the tree to redraw so the new text shows at once.
                m_treeViewSteps.Refresh();
            }
        }

        private delegate void SetProgressInfoDelegate(int step, int status);

        public void SetStatusLabelText(string text)
        {
            // Same handle check and thread hand-off as AddOutput.
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(new SetStatusLabelTextDelegate(SetStatusLabelTextSync), new object[] { text });
            else
                SetStatusLabelTextSync(text);
        }

        private void SetStatusLabelTextSync(string text)
        {
            m_statusLabel.Text = text;
        }

        private delegate void SetStatusLabelTextDelegate(string text);

        #region events
        private void m_buttonCloseAbort_Click(object sender, System.EventArgs e)
        {
            // In Abort mode the subscribers are told and the button is disabled, so it cannot be
            // pressed again until SetStatus(Finished) re-enables it as Close.
            if (m_buttonCloseAbort.Text == m_text_abort)
            {
                if (AbortSetup != null)
                    AbortSetup();
                m_buttonCloseAbort.Enabled = false;
            }
            else if (m_buttonCloseAbort.Text == m_text_close)
            {
                Close();
                Dispose();
            }
        }
        #endregion
        #region members

        private string[] m_tvHeader;
        /// <summary>
        /// Key int step number, value TreeNode; filled only by AddTreeNode.
        /// </summary>
        private Hashtable m_tvNodes;
        private Hashtable m_tvStatusText;

        /// <summary>
        /// Used to abort the setup or close the window.
        /// </summary>
        private ButtonX m_buttonCloseAbort;

        /// <summary>
        /// Displays the device configuration's current state.
        /// </summary>
        private System.Windows.Forms.TextBox m_statusLabel;

        public Britetec.Forms.MultiColumnTreeView m_treeViewSteps;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_tabPageStatus;
        private System.Windows.Forms.TabPage m_tabPageDetails;
        private System.Windows.Forms.RichTextBox m_outputRichTextBox;
        #endregion
    }
}
