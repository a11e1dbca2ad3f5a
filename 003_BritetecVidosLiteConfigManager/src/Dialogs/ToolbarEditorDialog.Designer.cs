namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    partial class ToolbarEditorDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolbarEditorDialog));
            this.m_labelAvailableActions = new System.Windows.Forms.Label();
            this.m_listViewAvailableActions = new System.Windows.Forms.ListView();
            this.m_listViewAvailableActionsColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_labelShowedActions = new System.Windows.Forms.Label();
            this.m_listViewShowedActions = new System.Windows.Forms.ListView();
            this.m_listViewShowedActionsColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_buttonUp = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonLeft = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonDown = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonRight = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonDefault = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.SuspendLayout();
            // 
            // m_labelAvailableActions
            // 
            this.m_labelAvailableActions.AutoSize = true;
            this.m_labelAvailableActions.Location = new System.Drawing.Point(12, 9);
            this.m_labelAvailableActions.Name = "m_labelAvailableActions";
            this.m_labelAvailableActions.Size = new System.Drawing.Size(87, 13);
            this.m_labelAvailableActions.TabIndex = 0;
            this.m_labelAvailableActions.Text = "Available actions";
            // 
            // m_listViewAvailableActions
            // 
            this.m_listViewAvailableActions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_listViewAvailableActionsColumnHeader});
            this.m_listViewAvailableActions.FullRowSelect = true;
            this.m_listViewAvailableActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_listViewAvailableActions.HideSelection = false;
            this.m_listViewAvailableActions.Location = new System.Drawing.Point(15, 25);
            this.m_listViewAvailableActions.MultiSelect = false;
            this.m_listViewAvailableActions.Name = "m_listViewAvailableActions";
            this.m_listViewAvailableActions.Size = new System.Drawing.Size(230, 206);
            this.m_listViewAvailableActions.TabIndex = 0;
            this.m_listViewAvailableActions.UseCompatibleStateImageBehavior = false;
            this.m_listViewAvailableActions.View = System.Windows.Forms.View.Details;
            // 
            // m_listViewAvailableActionsColumnHeader
            // 
            this.m_listViewAvailableActionsColumnHeader.Text = "";
            this.m_listViewAvailableActionsColumnHeader.Width = 300;
            // 
            // m_labelShowedActions
            // 
            this.m_labelShowedActions.AutoSize = true;
            this.m_labelShowedActions.Location = new System.Drawing.Point(327, 9);
            this.m_labelShowedActions.Name = "m_labelShowedActions";
            this.m_labelShowedActions.Size = new System.Drawing.Size(83, 13);
            this.m_labelShowedActions.TabIndex = 2;
            this.m_labelShowedActions.Text = "Showed actions";
            // 
            // m_listViewShowedActions
            // 
            this.m_listViewShowedActions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_listViewShowedActionsColumnHeader});
            this.m_listViewShowedActions.FullRowSelect = true;
            this.m_listViewShowedActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_listViewShowedActions.HideSelection = false;
            this.m_listViewShowedActions.Location = new System.Drawing.Point(330, 25);
            this.m_listViewShowedActions.MultiSelect = false;
            this.m_listViewShowedActions.Name = "m_listViewShowedActions";
            this.m_listViewShowedActions.Size = new System.Drawing.Size(230, 206);
            this.m_listViewShowedActions.TabIndex = 5;
            this.m_listViewShowedActions.UseCompatibleStateImageBehavior = false;
            this.m_listViewShowedActions.View = System.Windows.Forms.View.Details;
            // 
            // m_listViewShowedActionsColumnHeader
            // 
            this.m_listViewShowedActionsColumnHeader.Text = "";
            this.m_listViewShowedActionsColumnHeader.Width = 300;
            // 
            // m_buttonUp
            // 
            this.m_buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonUp.Image")));
            this.m_buttonUp.Location = new System.Drawing.Point(275, 75);
            this.m_buttonUp.Name = "m_buttonUp";
            this.m_buttonUp.Size = new System.Drawing.Size(25, 25);
            this.m_buttonUp.TabIndex = 1;
            this.m_buttonUp.UseVisualStyleBackColor = true;
            this.m_buttonUp.Click += new System.EventHandler(this.m_buttonUp_Click);
            // 
            // m_buttonLeft
            // 
            this.m_buttonLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonLeft.Image")));
            this.m_buttonLeft.Location = new System.Drawing.Point(250, 99);
            this.m_buttonLeft.Name = "m_buttonLeft";
            this.m_buttonLeft.Size = new System.Drawing.Size(25, 25);
            this.m_buttonLeft.TabIndex = 4;
            this.m_buttonLeft.UseVisualStyleBackColor = true;
            this.m_buttonLeft.Click += new System.EventHandler(this.m_buttonLeft_Click);
            // 
            // m_buttonDown
            // 
            this.m_buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonDown.Image")));
            this.m_buttonDown.Location = new System.Drawing.Point(275, 123);
            this.m_buttonDown.Name = "m_buttonDown";
            this.m_buttonDown.Size = new System.Drawing.Size(25, 25);
            this.m_buttonDown.TabIndex = 3;
            this.m_buttonDown.UseVisualStyleBackColor = true;
            this.m_buttonDown.Click += new System.EventHandler(this.m_buttonDown_Click);
            // 
            // m_buttonRight
            // 
            this.m_buttonRight.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonRight.Image")));
            this.m_buttonRight.Location = new System.Drawing.Point(300, 99);
            this.m_buttonRight.Name = "m_buttonRight";
            this.m_buttonRight.Size = new System.Drawing.Size(25, 25);
            this.m_buttonRight.TabIndex = 2;
            this.m_buttonRight.UseVisualStyleBackColor = true;
            this.m_buttonRight.Click += new System.EventHandler(this.m_buttonRight_Click);
            // 
            // m_buttonDefault
            // 
            this.m_buttonDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_buttonDefault.Location = new System.Drawing.Point(15, 244);
            this.m_buttonDefault.Name = "m_buttonDefault";
            this.m_buttonDefault.Size = new System.Drawing.Size(75, 23);
            this.m_buttonDefault.TabIndex = 6;
            this.m_buttonDefault.Text = "Default";
            this.m_buttonDefault.UseVisualStyleBackColor = true;
            this.m_buttonDefault.Click += new System.EventHandler(this.m_buttonDefault_Click);
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonOK.Enabled = false;
            this.m_buttonOK.Location = new System.Drawing.Point(323, 244);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 7;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.m_buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_buttonCancel.Location = new System.Drawing.Point(485, 244);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 9;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ToolbarEditorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new System.Drawing.Size(570, 279);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_buttonDefault);
            this.Controls.Add(this.m_buttonRight);
            this.Controls.Add(this.m_buttonDown);
            this.Controls.Add(this.m_buttonLeft);
            this.Controls.Add(this.m_buttonUp);
            this.Controls.Add(this.m_listViewShowedActions);
            this.Controls.Add(this.m_labelShowedActions);
            this.Controls.Add(this.m_listViewAvailableActions);
            this.Controls.Add(this.m_labelAvailableActions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ToolbarEditorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Toolbar Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_labelAvailableActions;
        private System.Windows.Forms.ListView m_listViewAvailableActions;
        private System.Windows.Forms.Label m_labelShowedActions;
        private System.Windows.Forms.ListView m_listViewShowedActions;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonUp;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonLeft;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonDown;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonRight;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonDefault;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
    }
}
