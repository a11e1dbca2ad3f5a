namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    partial class SCEditor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            m_treeViewNS = null;
            m_treeViewSys = null;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SCEditor));
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_labelNonAllocatedDevices = new System.Windows.Forms.Label();
            this.m_labelAllocatedDevices = new System.Windows.Forms.Label();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_chkboxVRM = new System.Windows.Forms.CheckBox();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanel.ColumnCount = 2;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tableLayoutPanel.Controls.Add(this.m_labelNonAllocatedDevices, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelAllocatedDevices, 1, 0);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 3;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(960, 550);
            this.m_tableLayoutPanel.TabIndex = 0;
            // 
            // m_labelNonAllocatedDevices
            // 
            this.m_labelNonAllocatedDevices.AutoSize = true;
            this.m_labelNonAllocatedDevices.Location = new System.Drawing.Point(3, 0);
            this.m_labelNonAllocatedDevices.Name = "m_labelNonAllocatedDevices";
            this.m_labelNonAllocatedDevices.Size = new System.Drawing.Size(86, 13);
            this.m_labelNonAllocatedDevices.TabIndex = 0;
            this.m_labelNonAllocatedDevices.Text = "Installed devices";
            // 
            // m_labelAllocatedDevices
            // 
            this.m_labelAllocatedDevices.AutoSize = true;
            this.m_labelAllocatedDevices.Location = new System.Drawing.Point(483, 0);
            this.m_labelAllocatedDevices.Name = "m_labelAllocatedDevices";
            this.m_labelAllocatedDevices.Size = new System.Drawing.Size(91, 13);
            this.m_labelAllocatedDevices.TabIndex = 1;
            this.m_labelAllocatedDevices.Text = "Allocated devices";
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.Location = new System.Drawing.Point(816, 577);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 1;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(897, 577);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 2;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
            // 
            // m_chkboxVRM
            // 
            this.m_chkboxVRM.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_chkboxVRM.AutoSize = true;
            this.m_chkboxVRM.Checked = true;
            this.m_chkboxVRM.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_chkboxVRM.Location = new System.Drawing.Point(615, 581);
            this.m_chkboxVRM.Name = "m_chkboxVRM";
            this.m_chkboxVRM.Size = new System.Drawing.Size(171, 17);
            this.m_chkboxVRM.TabIndex = 6;
            this.m_chkboxVRM.Text = "Recordings managed by VRM ";
            this.m_chkboxVRM.UseVisualStyleBackColor = true;
            // 
            // m_labelStatus
            // 
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelStatus.AutoSize = true;
            this.m_labelStatus.Location = new System.Drawing.Point(9, 577);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(0, 13);
            this.m_labelStatus.TabIndex = 7;
            // 
            // SCEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 612);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_chkboxVRM);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Name = "SCEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Device Allocator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SCEditor_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SCEditor_FormClosed);
            this.Shown += new System.EventHandler(this.SCEditor_Load);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.Label m_labelNonAllocatedDevices;
        private System.Windows.Forms.Label m_labelAllocatedDevices;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private System.Windows.Forms.CheckBox m_chkboxVRM;
        private System.Windows.Forms.Label m_labelStatus;
    }
}
