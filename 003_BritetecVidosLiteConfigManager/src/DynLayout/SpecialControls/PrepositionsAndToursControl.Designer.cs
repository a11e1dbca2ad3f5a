using System.ComponentModel;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
    partial class PrepositionsAndToursControl {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrepositionsAndToursControl));
            this.m_checkBoxIncludeInStandardTour = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_toolStripPrepositions = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonAddPreset = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonDeletePreset = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonOverwritePreset = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonShowPreset = new System.Windows.Forms.ToolStripButton();
            this.m_listBoxPrepositions = new System.Windows.Forms.ListBox();
            this.m_labelPrepositions = new System.Windows.Forms.Label();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_listBoxCustomTour = new System.Windows.Forms.ListBox();
            this.m_labelCustomTour = new System.Windows.Forms.Label();
            this.m_buttonUpload = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_flowLayoutPanelCustomTourRight = new System.Windows.Forms.FlowLayoutPanel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonTop = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonDown = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonRemove = new System.Windows.Forms.ToolStripButton();
            this.m_buttonMoveRight = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_checkBoxWhiteLight = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_checkBoxIrLight = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.m_toolStripPrepositions.SuspendLayout();
            this.m_flowLayoutPanelCustomTourRight.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_checkBoxIncludeInStandardTour
            // 
            this.m_checkBoxIncludeInStandardTour.AutoSize = true;
            this.m_checkBoxIncludeInStandardTour.Location = new System.Drawing.Point(3, 3);
            this.m_checkBoxIncludeInStandardTour.Name = "m_checkBoxIncludeInStandardTour";
            this.m_checkBoxIncludeInStandardTour.Size = new System.Drawing.Size(210, 17);
            this.m_checkBoxIncludeInStandardTour.TabIndex = 1;
            this.m_checkBoxIncludeInStandardTour.Text = "Include in standard tour (marked with *)";
            this.m_checkBoxIncludeInStandardTour.UseVisualStyleBackColor = true;
            this.m_checkBoxIncludeInStandardTour.CheckedChanged += new System.EventHandler(this.m_checkBoxIncludeInStandardTour_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.m_toolStripPrepositions);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(6, 266);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(123, 28);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // m_toolStripPrepositions
            // 
            this.m_toolStripPrepositions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonAddPreset,
            this.m_toolStripButtonDeletePreset,
            this.m_toolStripButtonOverwritePreset,
            this.m_toolStripButtonShowPreset});
            this.m_toolStripPrepositions.Location = new System.Drawing.Point(0, 0);
            this.m_toolStripPrepositions.Name = "m_toolStripPrepositions";
            this.m_toolStripPrepositions.Size = new System.Drawing.Size(104, 25);
            this.m_toolStripPrepositions.TabIndex = 0;
            // 
            // m_toolStripButtonAddPreset
            // 
            this.m_toolStripButtonAddPreset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonAddPreset.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonAddPreset.Image")));
            this.m_toolStripButtonAddPreset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonAddPreset.Name = "m_toolStripButtonAddPreset";
            this.m_toolStripButtonAddPreset.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonAddPreset.Text = "Add Preset";
            this.m_toolStripButtonAddPreset.Click += new System.EventHandler(this.m_toolStripButtonAddPreset_Click);
            // 
            // m_toolStripButtonDeletePreset
            // 
            this.m_toolStripButtonDeletePreset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonDeletePreset.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonDeletePreset.Image")));
            this.m_toolStripButtonDeletePreset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonDeletePreset.Name = "m_toolStripButtonDeletePreset";
            this.m_toolStripButtonDeletePreset.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonDeletePreset.Text = "Delete Preset";
            this.m_toolStripButtonDeletePreset.Click += new System.EventHandler(this.m_toolStripButtonDeletePreset_Click);
            // 
            // m_toolStripButtonOverwritePreset
            // 
            this.m_toolStripButtonOverwritePreset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonOverwritePreset.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonOverwritePreset.Image")));
            this.m_toolStripButtonOverwritePreset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonOverwritePreset.Name = "m_toolStripButtonOverwritePreset";
            this.m_toolStripButtonOverwritePreset.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonOverwritePreset.Text = "Overwrite Preset";
            this.m_toolStripButtonOverwritePreset.Click += new System.EventHandler(this.m_toolStripButtonOverwritePreset_Click);
            // 
            // m_toolStripButtonShowPreset
            // 
            this.m_toolStripButtonShowPreset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonShowPreset.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonShowPreset.Image")));
            this.m_toolStripButtonShowPreset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonShowPreset.Name = "m_toolStripButtonShowPreset";
            this.m_toolStripButtonShowPreset.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonShowPreset.Text = "Show Preset";
            this.m_toolStripButtonShowPreset.Click += new System.EventHandler(this.m_toolStripButtonShowPreset_Click);
            // 
            // m_listBoxPrepositions
            // 
            this.m_listBoxPrepositions.FormattingEnabled = true;
            this.m_listBoxPrepositions.Location = new System.Drawing.Point(6, 21);
            this.m_listBoxPrepositions.Name = "m_listBoxPrepositions";
            this.m_listBoxPrepositions.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_listBoxPrepositions.Size = new System.Drawing.Size(175, 238);
            this.m_listBoxPrepositions.TabIndex = 0;
            this.m_listBoxPrepositions.SelectedIndexChanged += new System.EventHandler(this.m_listBoxPrepositions_SelectedIndexChanged);
            this.m_listBoxPrepositions.DoubleClick += new System.EventHandler(this.m_listBoxPrepositions_DoubleClick);
            // 
            // m_labelPrepositions
            // 
            this.m_labelPrepositions.AutoSize = true;
            this.m_labelPrepositions.Location = new System.Drawing.Point(3, 3);
            this.m_labelPrepositions.Name = "m_labelPrepositions";
            this.m_labelPrepositions.Size = new System.Drawing.Size(43, 13);
            this.m_labelPrepositions.TabIndex = 0;
            this.m_labelPrepositions.Text = "Scenes";
            // 
            // m_progressBar
            // 
            this.m_progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_progressBar.Location = new System.Drawing.Point(6, 376);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(420, 23);
            this.m_progressBar.TabIndex = 3;
            this.m_progressBar.Visible = false;
            // 
            // m_listBoxCustomTour
            // 
            this.m_listBoxCustomTour.FormattingEnabled = true;
            this.m_listBoxCustomTour.Location = new System.Drawing.Point(225, 21);
            this.m_listBoxCustomTour.Name = "m_listBoxCustomTour";
            this.m_listBoxCustomTour.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_listBoxCustomTour.Size = new System.Drawing.Size(175, 238);
            this.m_listBoxCustomTour.TabIndex = 4;
            this.m_listBoxCustomTour.Visible = false;
            this.m_listBoxCustomTour.SelectedIndexChanged += new System.EventHandler(this.m_listBoxCustomTour_SelectedIndexChanged);
            // 
            // m_labelCustomTour
            // 
            this.m_labelCustomTour.AutoSize = true;
            this.m_labelCustomTour.Location = new System.Drawing.Point(222, 3);
            this.m_labelCustomTour.Name = "m_labelCustomTour";
            this.m_labelCustomTour.Size = new System.Drawing.Size(63, 13);
            this.m_labelCustomTour.TabIndex = 5;
            this.m_labelCustomTour.Text = "Custom tour";
            this.m_labelCustomTour.Visible = false;
            // 
            // m_buttonUpload
            // 
            this.m_buttonUpload.Location = new System.Drawing.Point(225, 268);
            this.m_buttonUpload.Name = "m_buttonUpload";
            this.m_buttonUpload.Size = new System.Drawing.Size(175, 23);
            this.m_buttonUpload.TabIndex = 6;
            this.m_buttonUpload.Text = "Upload";
            this.m_buttonUpload.UseVisualStyleBackColor = true;
            this.m_buttonUpload.Visible = false;
            this.m_buttonUpload.Click += new System.EventHandler(this.m_buttonUpload_Click);
            // 
            // m_flowLayoutPanelCustomTourRight
            // 
            this.m_flowLayoutPanelCustomTourRight.Controls.Add(this.toolStrip1);
            this.m_flowLayoutPanelCustomTourRight.Location = new System.Drawing.Point(406, 96);
            this.m_flowLayoutPanelCustomTourRight.Name = "m_flowLayoutPanelCustomTourRight";
            this.m_flowLayoutPanelCustomTourRight.Size = new System.Drawing.Size(34, 100);
            this.m_flowLayoutPanelCustomTourRight.TabIndex = 7;
            this.m_flowLayoutPanelCustomTourRight.Visible = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonTop,
            this.m_toolStripButtonDown,
            this.m_toolStripButtonRemove});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(24, 80);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // m_toolStripButtonTop
            // 
            this.m_toolStripButtonTop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonTop.Enabled = false;
            this.m_toolStripButtonTop.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonTop.Image")));
            this.m_toolStripButtonTop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonTop.Name = "m_toolStripButtonTop";
            this.m_toolStripButtonTop.Size = new System.Drawing.Size(21, 20);
            this.m_toolStripButtonTop.ToolTipText = "Up";
            this.m_toolStripButtonTop.Click += new System.EventHandler(this.m_toolStripButtonTop_Click);
            // 
            // m_toolStripButtonDown
            // 
            this.m_toolStripButtonDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonDown.Enabled = false;
            this.m_toolStripButtonDown.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonDown.Image")));
            this.m_toolStripButtonDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonDown.Name = "m_toolStripButtonDown";
            this.m_toolStripButtonDown.Size = new System.Drawing.Size(21, 20);
            this.m_toolStripButtonDown.Text = "toolStripButton2";
            this.m_toolStripButtonDown.ToolTipText = "Down";
            this.m_toolStripButtonDown.Click += new System.EventHandler(this.m_toolStripButtonDown_Click);
            // 
            // m_toolStripButtonRemove
            // 
            this.m_toolStripButtonRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonRemove.Enabled = false;
            this.m_toolStripButtonRemove.Image = ((System.Drawing.Image)(resources.GetObject("m_toolStripButtonRemove.Image")));
            this.m_toolStripButtonRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonRemove.Name = "m_toolStripButtonRemove";
            this.m_toolStripButtonRemove.Size = new System.Drawing.Size(21, 20);
            this.m_toolStripButtonRemove.Text = "toolStripButton3";
            this.m_toolStripButtonRemove.ToolTipText = "Delete";
            this.m_toolStripButtonRemove.Click += new System.EventHandler(this.m_toolStripButtonRemove_Click);
            // 
            // m_buttonMoveRight
            // 
            this.m_buttonMoveRight.FlatAppearance.BorderSize = 0;
            this.m_buttonMoveRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_buttonMoveRight.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonMoveRight.Image")));
            this.m_buttonMoveRight.Location = new System.Drawing.Point(187, 125);
            this.m_buttonMoveRight.Name = "m_buttonMoveRight";
            this.m_buttonMoveRight.Size = new System.Drawing.Size(29, 23);
            this.m_buttonMoveRight.TabIndex = 8;
            this.m_buttonMoveRight.UseVisualStyleBackColor = true;
            this.m_buttonMoveRight.Visible = false;
            this.m_buttonMoveRight.Click += new System.EventHandler(this.m_buttonMoveRight_Click);
            // 
            // m_checkBoxWhiteLight
            // 
            this.m_checkBoxWhiteLight.AutoSize = true;
            this.m_checkBoxWhiteLight.Location = new System.Drawing.Point(3, 26);
            this.m_checkBoxWhiteLight.Name = "m_checkBoxWhiteLight";
            this.m_checkBoxWhiteLight.Size = new System.Drawing.Size(152, 17);
            this.m_checkBoxWhiteLight.TabIndex = 9;
            this.m_checkBoxWhiteLight.Text = "White light (marked with #)";
            this.m_checkBoxWhiteLight.UseVisualStyleBackColor = true;
            this.m_checkBoxWhiteLight.Visible = false;
            this.m_checkBoxWhiteLight.CheckedChanged += new System.EventHandler(this.m_checkBoxWhiteLight_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_checkBoxIncludeInStandardTour, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_checkBoxWhiteLight, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_checkBoxIrLight, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 300);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(216, 69);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // m_checkBoxIrLight
            // 
            this.m_checkBoxIrLight.AutoSize = true;
            this.m_checkBoxIrLight.Location = new System.Drawing.Point(3, 49);
            this.m_checkBoxIrLight.Name = "m_checkBoxIrLight";
            this.m_checkBoxIrLight.Size = new System.Drawing.Size(135, 17);
            this.m_checkBoxIrLight.TabIndex = 10;
            this.m_checkBoxIrLight.Text = "IR light (marked with #)";
            this.m_checkBoxIrLight.UseVisualStyleBackColor = true;
            this.m_checkBoxIrLight.Visible = false;
            this.m_checkBoxIrLight.CheckedChanged += new System.EventHandler(this.m_checkBoxIrLight_CheckedChanged);
            // 
            // PrepositionsAndToursControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.m_buttonMoveRight);
            this.Controls.Add(this.m_flowLayoutPanelCustomTourRight);
            this.Controls.Add(this.m_buttonUpload);
            this.Controls.Add(this.m_labelCustomTour);
            this.Controls.Add(this.m_listBoxCustomTour);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.m_labelPrepositions);
            this.Controls.Add(this.m_listBoxPrepositions);
            this.Name = "PrepositionsAndToursControl";
            this.Size = new System.Drawing.Size(435, 407);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.m_toolStripPrepositions.ResumeLayout(false);
            this.m_toolStripPrepositions.PerformLayout();
            this.m_flowLayoutPanelCustomTourRight.ResumeLayout(false);
            this.m_flowLayoutPanelCustomTourRight.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ListBox m_listBoxPrepositions;
        private Label m_labelPrepositions;
        private FlowLayoutPanel flowLayoutPanel1;
        private ToolStrip m_toolStripPrepositions;
        private ToolStripButton m_toolStripButtonAddPreset;
        private ToolStripButton m_toolStripButtonDeletePreset;
        private ToolStripButton m_toolStripButtonOverwritePreset;
        private ToolStripButton m_toolStripButtonShowPreset;
        private CheckBox m_checkBoxIncludeInStandardTour;
        private ProgressBar m_progressBar;
        private ListBox m_listBoxCustomTour;
        private Label m_labelCustomTour;
        private Design.IxdalinStyle2018.Button m_buttonUpload;
        private FlowLayoutPanel m_flowLayoutPanelCustomTourRight;
        private ToolStrip toolStrip1;
        private ToolStripButton m_toolStripButtonTop;
        private ToolStripButton m_toolStripButtonDown;
        private ToolStripButton m_toolStripButtonRemove;
        private Design.IxdalinStyle2018.Button m_buttonMoveRight;
        private CheckBox m_checkBoxWhiteLight;
        private TableLayoutPanel tableLayoutPanel1;
        private CheckBox m_checkBoxIrLight;
    }
}
