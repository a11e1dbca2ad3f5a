/*
 * Builds a vertical stack of DACaption rows, one per permission, each showing the text and color
 * that DAAdditions gives for that permission. Because GetText is used, a DAAdditions instance must
 * have been constructed before SetPermissions is called.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public class DACaptionPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Holds at most four captions. A list with more than four permissions makes SetPermissions
        /// throw IndexOutOfRangeException at the fifth entry.
        /// </summary>
        private DACaption[] m_captions = new DACaption[4];
        private System.ComponentModel.IContainer components;

        #region Public Methods
        public void SetPermissions(List<DAAdditions.PermissionType> permissions)
        {
            // Layout is suspended while the rows are added, so the panel lays out once at
            // ResumeLayout instead of after every Add.
            SuspendLayout();

            for (int i = 0; i < permissions.Count; i++)
            {
                // Each call creates new captions and adds them to Controls without removing any
                // added earlier.
                m_captions[i] = new DACaption();
                // Rows are stacked by caption height. With the designer height of 27, four
                // permissions land at y = 0, 27, 54 and 81.
                m_captions[i].Location = new Point(0, i * m_captions[i].Height);
                m_captions[i].Text = DAAdditions.GetText(permissions[i]);
                m_captions[i].PermissionChecker.BackColor = DAAdditions.GetColor(permissions[i]);
                Controls.Add(m_captions[i]);
            }

            ResumeLayout();
        }

        #endregion Public Methods


        public DACaptionPanel()
        {
            InitializeComponent();
        }


        #region Form Designer Support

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DACaptionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DACaptionPanel";
            this.Size = new System.Drawing.Size(295, 108);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
