using System.Drawing;


namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    partial class DAPermissionChecker
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Komponenten-Designer-generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DAPermissionChecker
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MaximumSize = new System.Drawing.Size(21, 21);
            this.MinimumSize = new System.Drawing.Size(21, 21);
            this.Size = new System.Drawing.Size(21, 21);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(DAPermissionChecker_MouseDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
