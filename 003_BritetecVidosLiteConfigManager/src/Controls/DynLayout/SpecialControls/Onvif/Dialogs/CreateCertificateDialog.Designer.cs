namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Onvif.Dialogs
{
    partial class CreateCertificateDialog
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

        #region Windows Form Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateCertificateDialog));
            this.Type = new System.Windows.Forms.ComboBox();
            this.Subject = new System.Windows.Forms.GroupBox();
            this.SubjectSN = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.SubjectC = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.SubjectS = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.SubjectL = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SubjectO = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SubjectOU = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SubjectCN = new System.Windows.Forms.TextBox();
            this.labelCN = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.To = new System.Windows.Forms.DateTimePicker();
            this.From = new System.Windows.Forms.DateTimePicker();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.OK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.Cancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.KeySelect = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.Subject.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Type
            // 
            this.Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Type.FormattingEnabled = true;
            this.Type.Items.AddRange(new object[] {
            resources.GetString("Type.Items"),
            resources.GetString("Type.Items1")});
            resources.ApplyResources(this.Type, "Type");
            this.Type.Name = "Type";
            // 
            // Subject
            // 
            this.Subject.Controls.Add(this.SubjectSN);
            this.Subject.Controls.Add(this.label6);
            this.Subject.Controls.Add(this.SubjectC);
            this.Subject.Controls.Add(this.label7);
            this.Subject.Controls.Add(this.SubjectS);
            this.Subject.Controls.Add(this.label8);
            this.Subject.Controls.Add(this.SubjectL);
            this.Subject.Controls.Add(this.label3);
            this.Subject.Controls.Add(this.SubjectO);
            this.Subject.Controls.Add(this.label4);
            this.Subject.Controls.Add(this.SubjectOU);
            this.Subject.Controls.Add(this.label2);
            this.Subject.Controls.Add(this.SubjectCN);
            this.Subject.Controls.Add(this.labelCN);
            resources.ApplyResources(this.Subject, "Subject");
            this.Subject.Name = "Subject";
            this.Subject.TabStop = false;
            // 
            // SubjectSN
            // 
            resources.ApplyResources(this.SubjectSN, "SubjectSN");
            this.SubjectSN.Name = "SubjectSN";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // SubjectC
            // 
            resources.ApplyResources(this.SubjectC, "SubjectC");
            this.SubjectC.Name = "SubjectC";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // SubjectS
            // 
            resources.ApplyResources(this.SubjectS, "SubjectS");
            this.SubjectS.Name = "SubjectS";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // SubjectL
            // 
            resources.ApplyResources(this.SubjectL, "SubjectL");
            this.SubjectL.Name = "SubjectL";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // SubjectO
            // 
            resources.ApplyResources(this.SubjectO, "SubjectO");
            this.SubjectO.Name = "SubjectO";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // SubjectOU
            // 
            resources.ApplyResources(this.SubjectOU, "SubjectOU");
            this.SubjectOU.Name = "SubjectOU";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // SubjectCN
            // 
            resources.ApplyResources(this.SubjectCN, "SubjectCN");
            this.SubjectCN.Name = "SubjectCN";
            // 
            // labelCN
            // 
            resources.ApplyResources(this.labelCN, "labelCN");
            this.labelCN.Name = "labelCN";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.To);
            this.groupBox1.Controls.Add(this.From);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label14);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // To
            // 
            resources.ApplyResources(this.To, "To");
            this.To.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.To.Name = "To";
            // 
            // From
            // 
            resources.ApplyResources(this.From, "From");
            this.From.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.From.Name = "From";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // OK
            // 
            this.OK.AdjustSize = false;
            resources.ApplyResources(this.OK, "OK");
            this.OK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.OK.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(86)))), ((int)(((byte)(145)))));
            this.OK.Name = "OK";
            this.OK.ReadOnly = false;
            this.OK.UseVisualStyleBackColor = false;
            // 
            // Cancel
            // 
            this.Cancel.AdjustSize = false;
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(86)))), ((int)(((byte)(145)))));
            this.Cancel.Name = "Cancel";
            this.Cancel.ReadOnly = false;
            this.Cancel.UseVisualStyleBackColor = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.KeySelect);
            this.groupBox2.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // KeySelect
            // 
            this.KeySelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.KeySelect.FormattingEnabled = true;
            resources.ApplyResources(this.KeySelect, "KeySelect");
            this.KeySelect.Name = "KeySelect";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // CreateCertificateDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Subject);
            this.Controls.Add(this.Type);
            this.Name = "CreateCertificateDialog";
            this.Subject.ResumeLayout(false);
            this.Subject.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion


        private System.Windows.Forms.GroupBox Subject;
        public System.Windows.Forms.TextBox SubjectCN;
        private System.Windows.Forms.Label labelCN;
        public System.Windows.Forms.TextBox SubjectL;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.TextBox SubjectO;
        private System.Windows.Forms.Label label4;
        public System.Windows.Forms.TextBox SubjectOU;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.TextBox SubjectSN;
        private System.Windows.Forms.Label label6;
        public System.Windows.Forms.TextBox SubjectC;
        private System.Windows.Forms.Label label7;
        public System.Windows.Forms.TextBox SubjectS;
        private System.Windows.Forms.Label label8;

        private System.Windows.Forms.GroupBox groupBox1;
        public System.Windows.Forms.DateTimePicker To;
        public System.Windows.Forms.DateTimePicker From;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        public System.Windows.Forms.ComboBox Type;

        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button OK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button Cancel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label5;
        public System.Windows.Forms.ComboBox KeySelect;
    }
}
