/*
 * Declares the dialog's layout and disposal. A tree view fills the top and resizes with the form,
 * OK and Cancel sit bottom-right, and a "Format before use" checkbox sits bottom-left. The Format
 * property reads and writes that checkbox directly.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    partial class IscsiLunSelector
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
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.OK = new Design.IxdalinStyle2018.Button();
            this.Cancel = new Design.IxdalinStyle2018.Button();
            this.FormatCheckbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // m_treeView
            //
            this.m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_treeView.Location = new System.Drawing.Point(0, 0);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new System.Drawing.Size(484, 416);
            this.m_treeView.TabIndex = 0;
            //
            // OK
            //
            this.OK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OK.Location = new System.Drawing.Point(248, 422);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(109, 29);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            //
            // Cancel
            //
            this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Cancel.Location = new System.Drawing.Point(363, 422);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(109, 29);
            this.Cancel.TabIndex = 2;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            //
            // FormatCheckbox
            //
            this.FormatCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.FormatCheckbox.AutoSize = true;
            this.FormatCheckbox.Location = new System.Drawing.Point(12, 429);
            this.FormatCheckbox.Name = "FormatCheckbox";
            this.FormatCheckbox.Size = new System.Drawing.Size(111, 17);
            this.FormatCheckbox.TabIndex = 3;
            this.FormatCheckbox.Text = "Format before use";
            this.FormatCheckbox.UseVisualStyleBackColor = true;
            //
            // IscsiLunSelector
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 462);
            this.Controls.Add(this.FormatCheckbox);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.m_treeView);
            this.Name = "IscsiLunSelector";
            this.Text = "IscsiLunSelector";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        private System.Windows.Forms.TreeView m_treeView;
        private Design.IxdalinStyle2018.Button OK;
        private Design.IxdalinStyle2018.Button Cancel;
        private System.Windows.Forms.CheckBox FormatCheckbox;
        /// <summary>
        /// There is no backing field: the value is the checkbox's Checked state, so setting it
        /// before the dialog is shown pre-ticks the box, and reading it afterwards returns what the
        /// user left there.
        /// </summary>
        public bool Format
        {
            get
            {
                return this.FormatCheckbox.Checked;
            }
            set
            {
                this.FormatCheckbox.Checked = value;
            }
        }
    }
}
