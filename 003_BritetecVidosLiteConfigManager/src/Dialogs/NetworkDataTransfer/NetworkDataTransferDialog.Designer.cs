namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    partial class NetworkDataTransferDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_buttonStart = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_panelListView = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // m_buttonStart
            // 
            this.m_buttonStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonStart.Location = new System.Drawing.Point(723, 317);
            this.m_buttonStart.Name = "m_buttonStart";
            this.m_buttonStart.Size = new System.Drawing.Size(75, 23);
            this.m_buttonStart.TabIndex = 0;
            this.m_buttonStart.Text = "Start";
            this.m_buttonStart.UseVisualStyleBackColor = true;
            this.m_buttonStart.Click += new System.EventHandler(this.m_buttonStart_Click);
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClose.Location = new System.Drawing.Point(804, 317);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 1;
            this.m_buttonClose.Text = "Close";
            this.m_buttonClose.UseVisualStyleBackColor = true;
            this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
            // 
            // m_panelListView
            // 
            this.m_panelListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelListView.Location = new System.Drawing.Point(12, 12);
            this.m_panelListView.Name = "m_panelListView";
            this.m_panelListView.Size = new System.Drawing.Size(867, 286);
            this.m_panelListView.TabIndex = 2;
            // 
            // NetworkDataTransferDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(891, 352);
            this.Controls.Add(this.m_panelListView);
            this.Controls.Add(this.m_buttonClose);
            this.Controls.Add(this.m_buttonStart);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetworkDataTransferDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "NetworkDataTransferDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NetworkDataTransferDialog_FormClosing);
            this.Load += new System.EventHandler(this.NetworkDataTransferDialog_Load);
            this.ResumeLayout(false);
        }

        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonStart;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonClose;
        private System.Windows.Forms.Panel m_panelListView;
    }
}
