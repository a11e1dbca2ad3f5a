/*
 * Shows a dialog that lists firmware modules in a five-column tree, with a check box at the start
 * of each row for choosing which modules to upload. The caller fills rows with Add and adjusts
 * them with SetEnabled and SetCheckState. After the dialog returns OK, the caller reads each
 * choice back with GetCheckState. Every lookup matches rows by the integer id given to Add. The
 * upload button first runs CheckFileDependencies, which warns when a selected module depends on
 * one that is not selected. The dialog closes with OK only once every such warning is accepted.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;

namespace Britetec.VidosLite.ConfigManager.FirmwareUpload
{
    public class FirmwareUploadComponentDialog : Form
    {
        private System.Windows.Forms.Label m_labelSubComponents;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonUploadFirmware;
        Britetec.Forms.MultiColumnTreeView m_treeView;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Translates under the context name FirmwareUploadComponentDialog; the constructor passes
        /// every visible string through it, replacing the designer's English defaults.
        /// </summary>
        private static string tr(string text)
            {
                return Translator.Translate("FirmwareUploadComponentDialog", text);
            }

        public FirmwareUploadComponentDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            Icon = IconManager.CmIcon;

            BackColor = ColorScheme.DialogBackgroundColor;

            Text = tr("Firmware Upload");

            m_labelSubComponents.Text = tr("Sub components");
            m_buttonUploadFirmware.Text = tr("Upload Firmware");
            m_buttonCancel.Text = tr("Cancel");

            string[] header = new string[]
            {
                tr("Upload"),
                tr("Module"),
                tr("Module ID"),
                tr("Device version"),
                tr("File version")
            };
            // The tree is built here, after InitializeComponent, so its size can use the designer
            // layout. With the Cancel button at y 302 and the tree placed at y 40, the height is
            // 302 - 40 - REM_0_5, leaving that gap above the buttons.
            m_treeView = new Britetec.Forms.MultiColumnTreeView(header);
            m_treeView.UseWindowsLookXP();
            m_treeView.Location = new System.Drawing.Point(8, 40);
            m_treeView.View.LineHeight = 20;
            m_treeView.Size = new System.Drawing.Size(this.Width - 30, m_buttonCancel.Top - m_treeView.Top - WinUtil.REM_0_5);
            m_treeView.View.TabIndex = 0;
            m_treeView.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            // The columns start at 0, 100, 200, 300 and 400, so each of the first four is 100
            // wide.
            m_treeView.View.ColumnTabs = new int[5];
            m_treeView.View.ColumnTabs[0] = 0;
            m_treeView.View.ColumnTabs[1] = 100;
            m_treeView.View.ColumnTabs[2] = m_treeView.View.ColumnTabs[1] + 100;
            m_treeView.View.ColumnTabs[3] = m_treeView.View.ColumnTabs[2] + 100;
            m_treeView.View.ColumnTabs[4] = m_treeView.View.ColumnTabs[3] + 100;
            m_treeView.View.AdvancedSorting = true;
            m_treeView.View.ColumnDataType = new DataType[5];
            m_treeView.View.ColumnDataType[0] = DataType.String;
            m_treeView.View.ColumnDataType[1] = DataType.String;
            m_treeView.View.ColumnDataType[2] = DataType.String;
            m_treeView.View.ColumnDataType[3] = DataType.String;
            m_treeView.View.ColumnDataType[4] = DataType.String;
            Controls.Add(m_treeView);

            // The result stays Cancel unless the upload button replaces it, so closing the dialog
            // any other way reports Cancel.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FirmwareUploadComponentDialog));
            this.m_labelSubComponents = new System.Windows.Forms.Label();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonUploadFirmware = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            // 
            // m_labelSubComponents
            // 
            this.m_labelSubComponents.Location = new System.Drawing.Point(8, 16);
            this.m_labelSubComponents.Name = "m_labelSubComponents";
            this.m_labelSubComponents.Size = new System.Drawing.Size(152, 23);
            this.m_labelSubComponents.TabIndex = 1;
            this.m_labelSubComponents.Text = "Sub components";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.Location = new System.Drawing.Point(466, 302);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.TabIndex = 3;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
            // 
            // m_buttonUploadFirmware
            // 
            this.m_buttonUploadFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonUploadFirmware.Location = new System.Drawing.Point(330, 302);
            this.m_buttonUploadFirmware.Name = "m_buttonUploadFirmware";
            this.m_buttonUploadFirmware.Size = new System.Drawing.Size(128, 23);
            this.m_buttonUploadFirmware.TabIndex = 2;
            this.m_buttonUploadFirmware.Text = "Upload firmware";
            this.m_buttonUploadFirmware.Click += new System.EventHandler(this.m_buttonUploadFirmware_Click);
            // 
            // FirmwareUploadComponentDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(554, 336);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonUploadFirmware);
            this.Controls.Add(this.m_labelSubComponents);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUploadComponentDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Firmware upload";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// One tree row; ID is the key that every lookup in the dialog compares against.
        /// </summary>
        private class ModuleNode : Britetec.Forms.TreeNode
        {
            private int m_id;
            public int ID
            {
                get
                {
                    return m_id;
                }
            }

            private string m_module = "";
            public string ModuleName
            {
                get
                {
                    return m_module;
                }
            }

            private System.Windows.Forms.CheckBox m_checkBox;
            public System.Windows.Forms.CheckBox CheckBox
            {
                get
                {
                    return m_checkBox;
                }
            }

            public ModuleNode(Britetec.Forms.MultiColumnTreeView treeView,
                              int   id,
                              string module,
                              string moduleId,
                              string devVersion,
                              string fileVersion) : base()
            {
                m_id = id;
                m_module = module;
                // The five tab-separated parts fill the five columns. Column 0 holds only the
                // placeholder "x", since the Controls array below puts the check box in that
                // column.
                this.Text = "x\t" + module + "\t" + moduleId + "\t" + devVersion + "\t" + fileVersion;
                //
                // Add a check box to the text box
                //
                m_checkBox = new System.Windows.Forms.CheckBox();
                // The check box is one tree row tall, so it lines up with the row's text.
                m_checkBox.Height = treeView.View.LineHeight;
                m_checkBox.Width = 50;
                m_checkBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
                m_checkBox.Anchor = System.Windows.Forms.AnchorStyles.Top|
                                  System.Windows.Forms.AnchorStyles.Left|
                                  System.Windows.Forms.AnchorStyles.Right;
                // One slot per column: the check box goes in column 0, and the other four columns
                // get no control.
                this.Controls = new System.Windows.Forms.Control[]
                {
                    m_checkBox, null, null, null, null
                };
            }
        }

        /// <summary>
        /// Appends a row without checking the id. With duplicate ids, SetEnabled, SetCheckState,
        /// GetCheckState and GetModuleName reach only the first such row.
        /// </summary>
        public void Add(int id,
                        string module,
                        string moduleId,
                        string devVersion,
                        string fileVersion)
        {
            m_treeView.Nodes.Add(new ModuleNode(m_treeView, id, module, moduleId, devVersion, fileVersion));
        }

        /// <summary>
        /// Changes only the first row with this id and does nothing if no row has it.
        /// </summary>
        public void SetEnabled(int id, bool _enabled)
        {
            System.Collections.IEnumerator e = m_treeView.Nodes.GetEnumerator();
            while (e.MoveNext())
            {
                var node = e.Current as ModuleNode;
                if (node != null && node.ID == id)
                {
                    node.CheckBox.Enabled = _enabled;
                    break;
                }
            }
        }

        public void SetCheckState(int id, CheckState state)
        {
            System.Collections.IEnumerator e = m_treeView.Nodes.GetEnumerator();
            while (e.MoveNext())
            {
                var node = e.Current as ModuleNode;
                if (node != null && node.ID == id)
                {
                    node.CheckBox.CheckState = state;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns Indeterminate when no row has the id, which cannot be told apart from a row that
        /// really is in that state.
        /// </summary>
        public CheckState GetCheckState(int id)
        {
            System.Collections.IEnumerator e = m_treeView.Nodes.GetEnumerator();
            while (e.MoveNext())
            {
                var node = e.Current as ModuleNode;
                if (node != null && node.ID == id)
                {
                    return node.CheckBox.CheckState;
                }
            }
            return CheckState.Indeterminate;
        }

        /// <summary>
        /// Returns an empty string when no row has this id; CheckFileDependencies then substitutes
        /// a translated generic name.
        /// </summary>
        private string GetModuleName(int deviceType)
        {
            for (int i = 0; i < m_treeView.Nodes.Count; i++)
            {
                var node = m_treeView.Nodes.Item(i) as ModuleNode;
                if (node != null && node.ID == deviceType)
                {
                    return node.ModuleName;
                }
            }
            return "";
        }

        /// <summary>
        /// The warning names the selected module first and the one it would erase second; only a
        /// Yes answer lets the upload go on.
        /// </summary>
        private DialogResult ShowMessage(string id1, string id2)
        {
            DialogResult result = Dialogs.TopMostMessageBox.Show(
            String.Format(tr("The update of '{0}' will also erase '{1}' image."), id1, id2) + "\n" +
            tr("Do you want to continue?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return result;
        }

        /// <summary>
        /// Visits every row whose check box is not Unchecked, so Indeterminate counts as selected.
        /// A selected UPLOAD_TARGET_FACTORY_DEFAULT row needs the UPLOAD_TARGET_LINUX_COMMON row
        /// selected, and a selected UPLOAD_TARGET_ARM_PLATFORM_CONVERGENT_FOR_ADDITIONAL_AOS row
        /// needs the UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA row selected. A No answer returns false
        /// at once, while Yes moves on to the remaining rows.
        /// </summary>
        private bool CheckFileDependencies()
        {
            System.Collections.IEnumerator e = m_treeView.Nodes.GetEnumerator();
            while (e.MoveNext())
            {
                var node = e.Current as ModuleNode;
                if (node != null && node.CheckBox.CheckState != CheckState.Unchecked)
                {
                    if (node.ID == (int)UploadTarget.UPLOAD_TARGET_FACTORY_DEFAULT)
                    {
                        if (!IsChecked((int)UploadTarget.UPLOAD_TARGET_LINUX_COMMON))
                        {
                            // A missing partner row is never selected, so the warning still
                            // appears, naming "system controller" instead.
                            var id = GetModuleName((int)UploadTarget.UPLOAD_TARGET_LINUX_COMMON);
                            if (id.Length == 0)
                                id = tr("system controller");
                            if (ShowMessage(node.ModuleName, id) == DialogResult.No)
                                return false;
                        }
                    }
                    else if (node.ID == (int)UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_CONVERGENT_FOR_ADDITIONAL_AOS)
                    {
                        if (!IsChecked((int)UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA))
                        {
                            var id = GetModuleName((int)UploadTarget.UPLOAD_TARGET_ARM_PLATFORM_AMBARELLA);
                            if (id.Length == 0)
                                id = tr("VCA controller");
                            if (ShowMessage(node.ModuleName, id) == DialogResult.No)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the other lookups, this checks every row with the id rather than only the first,
        /// and it is true if any of them is not Unchecked.
        /// </summary>
        private bool IsChecked(int deviceType)
        {
            for (int i = 0; i < m_treeView.Nodes.Count; i++)
            {
                var node = m_treeView.Nodes.Item(i) as ModuleNode;
                if (node != null && node.CheckBox.CheckState != CheckState.Unchecked && node.ID == deviceType)
                {
                    return true;
                }
            }
            return false;
        }

        private void m_buttonUploadFirmware_Click(object sender, System.EventArgs e)
        {
            // A refused warning leaves the dialog open with its selections, so the user can change
            // them and press upload again.
            if (!CheckFileDependencies())
                return;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void m_buttonCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

    }
}
