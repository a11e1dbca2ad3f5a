using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Controls.MediaProfiles
{
    partial class CreateProfileDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelProfileName = new System.Windows.Forms.Label();
            this.m_textBoxProfileName = new System.Windows.Forms.TextBox();
            this.m_labelVideoSourceConfiguration = new System.Windows.Forms.Label();
            this.m_comboBoxVideoSourceConfiguration = new System.Windows.Forms.ComboBox();
            this.m_labelVideoEncoderConfiguration = new System.Windows.Forms.Label();
            this.m_comboBoxVideoEncoderConfiguration = new System.Windows.Forms.ComboBox();
            this.m_buttonNextOK = new Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Design.IxdalinStyle2018.Button();
            this.m_panelStep1 = new System.Windows.Forms.Panel();
            this.m_panelStep2 = new System.Windows.Forms.Panel();
            this.m_panelStep3 = new System.Windows.Forms.Panel();
            this.m_panelStep1.SuspendLayout();
            this.m_panelStep2.SuspendLayout();
            this.m_panelStep3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_labelProfileName
            // 
            this.m_labelProfileName.AutoSize = true;
            this.m_labelProfileName.Location = new System.Drawing.Point(5, 9);
            this.m_labelProfileName.Name = "m_labelProfileName";
            this.m_labelProfileName.Size = new System.Drawing.Size(65, 13);
            this.m_labelProfileName.TabIndex = 0;
            this.m_labelProfileName.Text = "Profile name";
            // 
            // m_textBoxProfileName
            // 
            this.m_textBoxProfileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_textBoxProfileName.Location = new System.Drawing.Point(229, 6);
            this.m_textBoxProfileName.Name = "m_textBoxProfileName";
            this.m_textBoxProfileName.Size = new System.Drawing.Size(293, 20);
            this.m_textBoxProfileName.TabIndex = 0;
            this.m_textBoxProfileName.TextChanged += new System.EventHandler(this.m_textBoxProfileName_TextChanged);
            // 
            // m_labelVideoSourceConfiguration
            // 
            this.m_labelVideoSourceConfiguration.AutoSize = true;
            this.m_labelVideoSourceConfiguration.Location = new System.Drawing.Point(5, 9);
            this.m_labelVideoSourceConfiguration.Name = "m_labelVideoSourceConfiguration";
            this.m_labelVideoSourceConfiguration.Size = new System.Drawing.Size(133, 13);
            this.m_labelVideoSourceConfiguration.TabIndex = 2;
            this.m_labelVideoSourceConfiguration.Text = "Video source configuration";
            // 
            // m_comboBoxVideoSourceConfiguration
            // 
            this.m_comboBoxVideoSourceConfiguration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboBoxVideoSourceConfiguration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxVideoSourceConfiguration.FormattingEnabled = true;
            this.m_comboBoxVideoSourceConfiguration.Location = new System.Drawing.Point(229, 6);
            this.m_comboBoxVideoSourceConfiguration.Name = "m_comboBoxVideoSourceConfiguration";
            this.m_comboBoxVideoSourceConfiguration.Size = new System.Drawing.Size(293, 21);
            this.m_comboBoxVideoSourceConfiguration.TabIndex = 1;
            this.m_comboBoxVideoSourceConfiguration.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxVideoSourceConfiguration_SelectedIndexChanged);
            // 
            // m_labelVideoEncoderConfiguration
            // 
            this.m_labelVideoEncoderConfiguration.AutoSize = true;
            this.m_labelVideoEncoderConfiguration.Location = new System.Drawing.Point(5, 9);
            this.m_labelVideoEncoderConfiguration.Name = "m_labelVideoEncoderConfiguration";
            this.m_labelVideoEncoderConfiguration.Size = new System.Drawing.Size(140, 13);
            this.m_labelVideoEncoderConfiguration.TabIndex = 4;
            this.m_labelVideoEncoderConfiguration.Text = "Video encoder configuration";
            // 
            // m_comboBoxVideoEncoderConfiguration
            // 
            this.m_comboBoxVideoEncoderConfiguration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_comboBoxVideoEncoderConfiguration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxVideoEncoderConfiguration.FormattingEnabled = true;
            this.m_comboBoxVideoEncoderConfiguration.Location = new System.Drawing.Point(229, 6);
            this.m_comboBoxVideoEncoderConfiguration.Name = "m_comboBoxVideoEncoderConfiguration";
            this.m_comboBoxVideoEncoderConfiguration.Size = new System.Drawing.Size(293, 21);
            this.m_comboBoxVideoEncoderConfiguration.TabIndex = 2;
            this.m_comboBoxVideoEncoderConfiguration.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxVideoEncoderConfiguration_SelectedIndexChanged);
            // 
            // m_buttonNextOK
            // 
            this.m_buttonNextOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonNextOK.Enabled = false;
            this.m_buttonNextOK.Location = new System.Drawing.Point(368, 53);
            this.m_buttonNextOK.Name = "m_buttonNextOK";
            this.m_buttonNextOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonNextOK.TabIndex = 3;
            this.m_buttonNextOK.Text = "Next >";
            this.m_buttonNextOK.UseVisualStyleBackColor = true;
            this.m_buttonNextOK.Click += new System.EventHandler(this.m_buttonNextOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(449, 53);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_panelStep1
            // 
            this.m_panelStep1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelStep1.Controls.Add(this.m_textBoxProfileName);
            this.m_panelStep1.Controls.Add(this.m_labelProfileName);
            this.m_panelStep1.Location = new System.Drawing.Point(2, 12);
            this.m_panelStep1.Name = "m_panelStep1";
            this.m_panelStep1.Size = new System.Drawing.Size(532, 33);
            this.m_panelStep1.TabIndex = 8;
            // 
            // m_panelStep2
            // 
            this.m_panelStep2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelStep2.Controls.Add(this.m_labelVideoSourceConfiguration);
            this.m_panelStep2.Controls.Add(this.m_comboBoxVideoSourceConfiguration);
            this.m_panelStep2.Location = new System.Drawing.Point(2, 114);
            this.m_panelStep2.Name = "m_panelStep2";
            this.m_panelStep2.Size = new System.Drawing.Size(532, 33);
            this.m_panelStep2.TabIndex = 9;
            this.m_panelStep2.Visible = false;
            // 
            // m_panelStep3
            // 
            this.m_panelStep3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelStep3.Controls.Add(this.m_comboBoxVideoEncoderConfiguration);
            this.m_panelStep3.Controls.Add(this.m_labelVideoEncoderConfiguration);
            this.m_panelStep3.Location = new System.Drawing.Point(2, 153);
            this.m_panelStep3.Name = "m_panelStep3";
            this.m_panelStep3.Size = new System.Drawing.Size(532, 33);
            this.m_panelStep3.TabIndex = 10;
            // 
            // CreateProfileDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(536, 88);
            this.Controls.Add(this.m_panelStep3);
            this.Controls.Add(this.m_panelStep2);
            this.Controls.Add(this.m_panelStep1);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonNextOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateProfileDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add Profile";
            this.Shown += new System.EventHandler(this.CreateProfileDialog_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CreateProfileDialog_FormClosing);
            this.m_panelStep1.ResumeLayout(false);
            this.m_panelStep1.PerformLayout();
            this.m_panelStep2.ResumeLayout(false);
            this.m_panelStep2.PerformLayout();
            this.m_panelStep3.ResumeLayout(false);
            this.m_panelStep3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_labelProfileName;
        private System.Windows.Forms.TextBox m_textBoxProfileName;
        private System.Windows.Forms.Label m_labelVideoSourceConfiguration;
        private System.Windows.Forms.ComboBox m_comboBoxVideoSourceConfiguration;
        private System.Windows.Forms.Label m_labelVideoEncoderConfiguration;
        private System.Windows.Forms.ComboBox m_comboBoxVideoEncoderConfiguration;
        private Button m_buttonNextOK;
        private Button m_buttonCancel;
        private System.Windows.Forms.Panel m_panelStep1;
        private System.Windows.Forms.Panel m_panelStep2;
        private System.Windows.Forms.Panel m_panelStep3;
    }
}
