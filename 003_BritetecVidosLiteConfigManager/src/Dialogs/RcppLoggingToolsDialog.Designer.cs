namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    partial class RcppLoggingToolsDialog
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
            this.m_buttonShowDeviceInfo = new System.Windows.Forms.Button();
            this.m_buttonSelectFile = new System.Windows.Forms.Button();
            this.m_labelLogFile = new System.Windows.Forms.Label();
            this.m_buttonShowDeviceValues = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_buttonShowDeviceInfo
            // 
            this.m_buttonShowDeviceInfo.Location = new System.Drawing.Point(12, 62);
            this.m_buttonShowDeviceInfo.Name = "m_buttonShowDeviceInfo";
            this.m_buttonShowDeviceInfo.Size = new System.Drawing.Size(183, 23);
            this.m_buttonShowDeviceInfo.TabIndex = 0;
            this.m_buttonShowDeviceInfo.Text = "Show device info...";
            this.m_buttonShowDeviceInfo.UseVisualStyleBackColor = true;
            this.m_buttonShowDeviceInfo.Click += new System.EventHandler(this.m_buttonShowDeviceInfo_Click);
            // 
            // m_buttonSelectFile
            // 
            this.m_buttonSelectFile.Location = new System.Drawing.Point(12, 22);
            this.m_buttonSelectFile.Name = "m_buttonSelectFile";
            this.m_buttonSelectFile.Size = new System.Drawing.Size(102, 23);
            this.m_buttonSelectFile.TabIndex = 1;
            this.m_buttonSelectFile.Text = "Select file...";
            this.m_buttonSelectFile.UseVisualStyleBackColor = true;
            this.m_buttonSelectFile.Click += new System.EventHandler(this.m_buttonSelectFile_Click);
            // 
            // m_labelLogFile
            // 
            this.m_labelLogFile.AutoSize = true;
            this.m_labelLogFile.Location = new System.Drawing.Point(133, 27);
            this.m_labelLogFile.Name = "m_labelLogFile";
            this.m_labelLogFile.Size = new System.Drawing.Size(0, 13);
            this.m_labelLogFile.TabIndex = 2;
            // 
            // m_buttonShowDeviceValues
            // 
            this.m_buttonShowDeviceValues.Location = new System.Drawing.Point(201, 62);
            this.m_buttonShowDeviceValues.Name = "m_buttonShowDeviceValues";
            this.m_buttonShowDeviceValues.Size = new System.Drawing.Size(179, 23);
            this.m_buttonShowDeviceValues.TabIndex = 3;
            this.m_buttonShowDeviceValues.Text = "Show device values...";
            this.m_buttonShowDeviceValues.UseVisualStyleBackColor = true;
            this.m_buttonShowDeviceValues.Click += new System.EventHandler(this.m_buttonShowDeviceValues_Click);
            // 
            // RcppLoggingToolsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(712, 102);
            this.Controls.Add(this.m_buttonShowDeviceValues);
            this.Controls.Add(this.m_labelLogFile);
            this.Controls.Add(this.m_buttonSelectFile);
            this.Controls.Add(this.m_buttonShowDeviceInfo);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RcppLoggingToolsDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Rcpp Logging Tools";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button m_buttonShowDeviceInfo;
        private System.Windows.Forms.Button m_buttonSelectFile;
        private System.Windows.Forms.Label m_labelLogFile;
        private System.Windows.Forms.Button m_buttonShowDeviceValues;
    }
}
