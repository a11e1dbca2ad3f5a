namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    partial class RemoteControlDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteControlDialog));
            this.m_numericUpDownPort = new System.Windows.Forms.NumericUpDown();
            this.m_labelPort = new System.Windows.Forms.Label();
            this.m_labelAddress = new System.Windows.Forms.Label();
            this.m_textBoxAddress = new System.Windows.Forms.TextBox();
            this.m_textBoxCmd = new System.Windows.Forms.TextBox();
            this.m_labelCmd = new System.Windows.Forms.Label();
            this.m_buttonClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonConnect = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonSend = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_labelStatus = new System.Windows.Forms.Label();
            this.m_richTextBoxServerResponse = new System.Windows.Forms.RichTextBox();
            this.m_buttonClear = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPort)).BeginInit();
            this.SuspendLayout();
            // 
            // m_numericUpDownPort
            // 
            this.m_numericUpDownPort.Location = new System.Drawing.Point(269, 12);
            this.m_numericUpDownPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.m_numericUpDownPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_numericUpDownPort.Name = "m_numericUpDownPort";
            this.m_numericUpDownPort.Size = new System.Drawing.Size(88, 20);
            this.m_numericUpDownPort.TabIndex = 1;
            this.m_numericUpDownPort.Value = new decimal(new int[] { 5012, 0, 0, 0 });
            // 
            // m_labelPort
            // 
            this.m_labelPort.AutoSize = true;
            this.m_labelPort.Location = new System.Drawing.Point(220, 15);
            this.m_labelPort.Name = "m_labelPort";
            this.m_labelPort.Size = new System.Drawing.Size(29, 13);
            this.m_labelPort.TabIndex = 2;
            this.m_labelPort.Text = "Port:";
            // 
            // m_labelAddress
            // 
            this.m_labelAddress.AutoSize = true;
            this.m_labelAddress.Location = new System.Drawing.Point(12, 18);
            this.m_labelAddress.Name = "m_labelAddress";
            this.m_labelAddress.Size = new System.Drawing.Size(48, 13);
            this.m_labelAddress.TabIndex = 4;
            this.m_labelAddress.Text = "Address:";
            // 
            // m_textBoxAddress
            // 
            this.m_textBoxAddress.Location = new System.Drawing.Point(80, 15);
            this.m_textBoxAddress.Name = "m_textBoxAddress";
            this.m_textBoxAddress.Size = new System.Drawing.Size(100, 20);
            this.m_textBoxAddress.TabIndex = 0;
            this.m_textBoxAddress.Text = "127.0.0.1";
            // 
            // m_textBoxCmd
            // 
            this.m_textBoxCmd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxCmd.Location = new System.Drawing.Point(80, 351);
            this.m_textBoxCmd.Name = "m_textBoxCmd";
            this.m_textBoxCmd.Size = new System.Drawing.Size(889, 20);
            this.m_textBoxCmd.TabIndex = 3;
            // 
            // m_labelCmd
            // 
            this.m_labelCmd.AutoSize = true;
            this.m_labelCmd.Location = new System.Drawing.Point(12, 156);
            this.m_labelCmd.Name = "m_labelCmd";
            this.m_labelCmd.Size = new System.Drawing.Size(57, 13);
            this.m_labelCmd.TabIndex = 7;
            this.m_labelCmd.Text = "Command:";
            // 
            // m_buttonClose
            // 
            this.m_buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonClose.Location = new System.Drawing.Point(894, 391);
            this.m_buttonClose.Name = "m_buttonClose";
            this.m_buttonClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonClose.TabIndex = 5;
            this.m_buttonClose.Text = "Close";
            this.m_buttonClose.UseVisualStyleBackColor = true;
            this.m_buttonClose.Click += new System.EventHandler(this.m_buttonClose_Click);
            // 
            // m_buttonConnect
            // 
            this.m_buttonConnect.Location = new System.Drawing.Point(403, 10);
            this.m_buttonConnect.Name = "m_buttonConnect";
            this.m_buttonConnect.Size = new System.Drawing.Size(75, 23);
            this.m_buttonConnect.TabIndex = 2;
            this.m_buttonConnect.Text = "Connect";
            this.m_buttonConnect.UseVisualStyleBackColor = true;
            this.m_buttonConnect.Click += new System.EventHandler(this.m_buttonConnect_Click);
            // 
            // m_buttonSend
            // 
            this.m_buttonSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonSend.Location = new System.Drawing.Point(813, 391);
            this.m_buttonSend.Name = "m_buttonSend";
            this.m_buttonSend.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSend.TabIndex = 4;
            this.m_buttonSend.Text = "Send";
            this.m_buttonSend.UseVisualStyleBackColor = true;
            this.m_buttonSend.Click += new System.EventHandler(this.m_buttonSend_Click);
            // 
            // m_labelStatus
            // 
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_labelStatus.Location = new System.Drawing.Point(77, 380);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(433, 34);
            this.m_labelStatus.TabIndex = 11;
            this.m_labelStatus.Text = "Offline";
            // 
            // m_richTextBoxServerResponse
            // 
            this.m_richTextBoxServerResponse.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.m_richTextBoxServerResponse.BackColor = System.Drawing.Color.White;
            this.m_richTextBoxServerResponse.Location = new System.Drawing.Point(80, 51);
            this.m_richTextBoxServerResponse.Name = "m_richTextBoxServerResponse";
            this.m_richTextBoxServerResponse.ReadOnly = true;
            this.m_richTextBoxServerResponse.Size = new System.Drawing.Size(889, 294);
            this.m_richTextBoxServerResponse.TabIndex = 12;
            this.m_richTextBoxServerResponse.Text = "";
            // 
            // m_buttonClear
            // 
            this.m_buttonClear.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonClear.Image")));
            this.m_buttonClear.Location = new System.Drawing.Point(46, 51);
            this.m_buttonClear.Name = "m_buttonClear";
            this.m_buttonClear.Size = new System.Drawing.Size(23, 23);
            this.m_buttonClear.TabIndex = 13;
            this.m_buttonClear.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.m_buttonClear.UseVisualStyleBackColor = true;
            this.m_buttonClear.Click += new System.EventHandler(this.m_buttonClear_Click);
            // 
            // RemoteControlDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(981, 423);
            this.Controls.Add(this.m_buttonClear);
            this.Controls.Add(this.m_richTextBoxServerResponse);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_buttonSend);
            this.Controls.Add(this.m_buttonConnect);
            this.Controls.Add(this.m_buttonClose);
            this.Controls.Add(this.m_labelCmd);
            this.Controls.Add(this.m_textBoxCmd);
            this.Controls.Add(this.m_textBoxAddress);
            this.Controls.Add(this.m_labelAddress);
            this.Controls.Add(this.m_numericUpDownPort);
            this.Controls.Add(this.m_labelPort);
            this.Name = "RemoteControlDialog";
            this.Text = "Remote Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RemoteControlDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.NumericUpDown m_numericUpDownPort;
        private System.Windows.Forms.Label m_labelPort;
        private System.Windows.Forms.Label m_labelAddress;
        private System.Windows.Forms.TextBox m_textBoxAddress;
        private System.Windows.Forms.TextBox m_textBoxCmd;
        private System.Windows.Forms.Label m_labelCmd;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonClose;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonConnect;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonSend;
        private System.Windows.Forms.Label m_labelStatus;
        private System.Windows.Forms.RichTextBox m_richTextBoxServerResponse;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonClear;
    }
}
